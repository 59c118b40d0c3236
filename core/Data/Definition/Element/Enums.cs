using System;

namespace LorraVo.Data.Definition.Element
{
    /// <summary>
    /// Kind of a checklist item; also used as a mask (e.g. the kinds a plug-in function allows).
    /// </summary>
    [Flags]
    public enum ElementType
    {
        Checkpoint = 1,
        Information = 2,
        DataField = 4,
        MultiOption = 8,
        Group = 1024
    }

    /// <summary>
    /// Answer state of a checkpoint.
    /// </summary>
    public enum CheckpointState
    {
        /// <summary>Not answered.</summary>
        Void,
        /// <summary>Answered with the passing answer.</summary>
        Yes,
        /// <summary>Answered with the failing answer.</summary>
        No,
        /// <summary>Answered with the failing answer, marked as an exception.</summary>
        YesNo
    }
}
