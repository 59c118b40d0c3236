/*
 * Defines the element kinds and how each one keeps its answers as strings. Every answerable kind
 * names its values in a fixed order. GetValues writes them in that order, and SetValues reads them
 * back by index through the base class's RestoreValues. Reset clears the base function state first
 * and then restores the kind's default answers. Checkpoints and multi-options implement
 * IOptionElement, so condition literals can test them.
 */
using System;
using System.Collections.Generic;
using LorraVo.Data.Definition.Condition;

namespace LorraVo.Data.Definition.Element
{
    /// <summary>
    /// An element a condition literal can test: its options are what the literal's option names.
    /// </summary>
    public interface IOptionElement
    {
        string ElementId { get; }

        List<string> Options { get; }
    }

    /// <summary>
    /// A yes/no check. <see cref="SwitchValue"/> makes "no" the passing answer.
    /// </summary>
    public class CheckpointElement : BaseElement, IOptionElement
    {
        /// <summary>
        /// The index order here must match GetValues and SetValues: 0 selection, 1 exception flag,
        /// 2 exception reason, 3 failure comment.
        /// </summary>
        private static readonly string[] Names = { nameof(Selection), nameof(IsException), nameof(ExceptionReason), nameof(FailureComment) };

        public override ElementType Type => ElementType.Checkpoint;

        public List<string> Options { get; } = new List<string> { ConditionLiteral.Ok, ConditionLiteral.NotOk };

        /// <summary>Yes (true), no (false) or not answered (null).</summary>
        public bool? Selection { get; set => this.Set(ref field, value); }

        public bool SwitchValue { get; set => this.Set(ref field, value); }

        public bool IsException { get; set => this.Set(ref field, value); }

        public bool AllowException { get; set => this.Set(ref field, value); }

        /// <summary>
        /// ChecklistStatusHelper leaves checkpoints with this flag out of every count and out of
        /// the overall status.
        /// </summary>
        public bool DontEvaluate { get; set => this.Set(ref field, value); }

        public string ExceptionReason { get; set => this.Set(ref field, value); }

        public string FailureComment { get; set => this.Set(ref field, value); }

        /// <summary>
        /// Selection true with SwitchValue false gives Yes. Selection false with SwitchValue false
        /// gives No, or YesNo when IsException is set. With SwitchValue true the outcome is
        /// reversed, so a selection of false gives Yes.
        /// </summary>
        public CheckpointState Status =>
            this.Selection == null ? CheckpointState.Void
            : this.Selection != this.SwitchValue ? CheckpointState.Yes
            : this.IsException ? CheckpointState.YesNo : CheckpointState.No;

        public override bool IsDefaultState => base.IsDefaultState && this.Selection == null && !this.IsException &&
                                                this.ExceptionReason.IsNullOrEmpty() && this.FailureComment.IsNullOrEmpty();

        internal override string[] ValueNames => Names;

        public override void Reset()
        {
            base.Reset();
            // Passing null makes every value null, so the selection becomes null (Void), the
            // exception flag false, and the reason and comment null.
            this.RestoreValues(null);
        }

        internal override List<string> GetValues()
        {
            // Booleans are written in lowercase, as "true" or "false", and a missing selection
            // stays null; both forms parse back through SetValues.
            return new List<string> { this.Selection?.ToString().ToLowerInvariant(), this.IsException.ToString().ToLowerInvariant(), this.ExceptionReason, this.FailureComment };
        }

        protected override void SetValues(Func<int, string> value)
        {
            // A missing or unparsable value leaves the checkpoint unanswered (Void) rather than
            // throwing.
            this.Selection = bool.TryParse(value(0), out var selection) ? selection : null;
            // Only a value that parses as true sets the flag; null, empty or anything else clears
            // it.
            this.IsException = bool.TryParse(value(1), out var isException) && isException;
            this.ExceptionReason = value(2);
            this.FailureComment = value(3);
        }
    }

    /// <summary>
    /// Text to read; no answer.
    /// </summary>
    public class InformationElement : BaseElement
    {
        public override ElementType Type => ElementType.Information;
    }

    /// <summary>
    /// A free input.
    /// </summary>
    public class DataFieldElement : BaseElement
    {
        private static readonly string[] Names = { nameof(Data) };

        public override ElementType Type => ElementType.DataField;

        public string Data { get; set => this.Set(ref field, value); }

        public string DefaultValue { get; set => this.Set(ref field, value); }

        public bool NoRestraint { get; set => this.Set(ref field, value); }

        /// <summary>
        /// Null and empty count as equal, so Data "" with DefaultValue null is still the default
        /// state.
        /// </summary>
        public override bool IsDefaultState => base.IsDefaultState && (this.Data ?? string.Empty) == (this.DefaultValue ?? string.Empty);

        internal override string[] ValueNames => Names;

        public override void Reset()
        {
            base.Reset();
            // A field with a default value is therefore not counted as void after a reset, because
            // the status summary only counts empty Data.
            this.Data = this.DefaultValue;
        }

        internal override List<string> GetValues()
        {
            return new List<string> { this.Data };
        }

        protected override void SetValues(Func<int, string> value)
        {
            this.Data = value(0);
        }
    }

    /// <summary>
    /// One of several named options.
    /// </summary>
    public class MultiOptionElement : BaseElement, IOptionElement
    {
        private static readonly string[] Names = { nameof(SelectedOption) };

        public override ElementType Type => ElementType.MultiOption;

        public List<string> Options { get; set; } = new List<string>();

        public string DefaultValue { get; set => this.Set(ref field, value); }

        public string SelectedOption { get; set => this.Set(ref field, value); }

        /// <summary>
        /// A plain string comparison is used here, so unlike the data field, a null selection and
        /// an empty default are not equal.
        /// </summary>
        public override bool IsDefaultState => base.IsDefaultState && this.SelectedOption == this.DefaultValue;

        internal override string[] ValueNames => Names;

        public override void Reset()
        {
            base.Reset();
            this.SelectedOption = this.DefaultValue;
        }

        internal override List<string> GetValues()
        {
            return new List<string> { this.SelectedOption };
        }

        protected override void SetValues(Func<int, string> value)
        {
            this.SelectedOption = value(0);
        }
    }
}
