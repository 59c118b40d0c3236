/*
 * Shows a string parameter either as plain text or as a reference to a checklist element. When
 * ParameterType is Text, IsStatic is true and nothing is looked up. For any other type, the
 * control fills BaseElement by searching the CheckList groups for an item whose ElementId equals
 * Input. The lookup is repeated when ParameterType, Input or CheckList changes, so these
 * properties may arrive in any order. IsDragging turns true on a preview drag enter and false on
 * drag leave, mouse leave or mouse up, giving the template a read-only flag to react to.
 */
using LorraVo.Data.Definition.Plugin;
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Screen.Editor.ViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Attributes.Presenters
{
    /// <summary>
    /// Interaction logic for StringPresenter.xaml
    /// </summary>
    public partial class StringPresenter : UserControl
    {
        public static readonly DependencyProperty EditorTemplateProperty = DependencyProperty.Register("EditorTemplate", typeof(DataTemplate), typeof(StringPresenter), new PropertyMetadata(null));

        /// <summary>
        /// Registered read-only through its key, so only this control's own handlers can change the
        /// flag; bindings can read it but not write it.
        /// </summary>
        private static readonly DependencyPropertyKey IsDraggingPropertyKey = DependencyProperty.RegisterReadOnly("IsDragging", typeof(bool), typeof(StringPresenter), new PropertyMetadata(false));
        public static readonly DependencyProperty IsDraggingProperty = IsDraggingPropertyKey.DependencyProperty;

        /// <summary>
        /// Binds two-way by default and updates the source on every change instead of on lost
        /// focus, so each keystroke reaches the bound source and, in reference mode, re-runs the
        /// element lookup.
        /// </summary>
        public static readonly DependencyProperty InputProperty = DependencyProperty.Register("Input", typeof(string), typeof(StringPresenter), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, InputProperty_OnChanged) { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        public static readonly DependencyProperty FunctionParameterViewModelProperty = DependencyProperty.Register("FunctionParameterViewModel", typeof(FunctionParameterViewModel), typeof(StringPresenter), new PropertyMetadata(null));

        /// <summary>
        /// Read-only to outside code; it is written only by FindBaseElement and cleared by
        /// ParameterType_OnChanged.
        /// </summary>
        private static readonly DependencyPropertyKey BaseElementPropertyKey = DependencyProperty.RegisterReadOnly("BaseElement", typeof(BaseElementViewModel), typeof(StringPresenter), new PropertyMetadata(null));
        public static readonly DependencyProperty BaseElementProperty = BaseElementPropertyKey.DependencyProperty;

        /// <summary>
        /// The default Text must stay in step with IsStatic defaulting to true, because the
        /// change callback does not run for a default value.
        /// </summary>
        public static readonly DependencyProperty ParameterTypeProperty = DependencyProperty.Register("ParameterType", typeof(ParameterType), typeof(StringPresenter), new PropertyMetadata(ParameterType.Text, ParameterType_OnChanged));
        /// <summary>
        /// Written only from ParameterType_OnChanged, which derives it from the new parameter type.
        /// </summary>
        private static readonly DependencyPropertyKey IsStaticPropertyKey = DependencyProperty.RegisterReadOnly("IsStatic", typeof(bool), typeof(StringPresenter), new PropertyMetadata(true));
        public static readonly DependencyProperty IsStaticProperty = IsStaticPropertyKey.DependencyProperty;
        /// <summary>
        /// A new checklist only triggers a lookup while a reference is still unresolved.
        /// </summary>
        public static readonly DependencyProperty CheckListProperty = DependencyProperty.Register("CheckList", typeof(ChecklistViewModel), typeof(StringPresenter), new PropertyMetadata(null, CheckListProperty_OnChanged));

        public StringPresenter()
        {
            InitializeComponent();
            // Preview events tunnel from the root, so the flag is updated even when a child
            // element handles the drag or mouse event itself.
            this.PreviewDragEnter += this.UserControl_DragEnter;
            this.PreviewDragLeave += this.UserControl_DragLeave;
            this.MouseLeave += this.UserControl_MouseLeave;
            this.PreviewMouseUp += this.UserControl_PreviewMouseUp;
        }

        public DataTemplate EditorTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(EditorTemplateProperty);
            }
            set
            {
                this.SetValue(EditorTemplateProperty, value);
            }
        }

        private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            IsDragging = false;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            IsDragging = false;
        }

        private void UserControl_DragLeave(object sender, DragEventArgs e)
        {
            IsDragging = false;
        }

        public bool IsDragging
        {
            get
            {
                return (bool)this.GetValue(IsDraggingProperty);
            }
            private set
            {
                this.SetValue(IsDraggingPropertyKey, value);
            }
        }

        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            IsDragging = true;
        }

        public string Input
        {
            get
            {
                return (string)this.GetValue(InputProperty);
            }
            set
            {
                this.SetValue(InputProperty, value);
            }
        }

        /// <summary>
        /// In Text mode the input is plain text and BaseElement is left as it is; otherwise every
        /// change looks up the element again.
        /// </summary>
        private static void InputProperty_OnChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var presenter = (StringPresenter)s;
            if (!presenter.IsStatic)
            {
                presenter.FindBaseElement();
            }
        }

        public FunctionParameterViewModel FunctionParameterViewModel
        {
            get
            {
                return (FunctionParameterViewModel)this.GetValue(FunctionParameterViewModelProperty);
            }
            set
            {
                this.SetValue(FunctionParameterViewModelProperty, value);
            }
        }

        public BaseElementViewModel BaseElement
        {
            get
            {
                return (BaseElementViewModel)this.GetValue(BaseElementProperty);
            }
            private set
            {
                this.SetValue(BaseElementPropertyKey, value);
            }
        }

        public ParameterType ParameterType
        {
            get
            {
                return (ParameterType)this.GetValue(ParameterTypeProperty);
            }
            set
            {
                this.SetValue(ParameterTypeProperty, value);
            }
        }

        /// <summary>
        /// BaseElement is cleared first so that switching to Text leaves no stale reference. In
        /// reference mode it is then resolved from the current Input.
        /// </summary>
        private static void ParameterType_OnChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var presenter = (StringPresenter)s;
            // For example, switching from Text to any other type sets IsStatic to false, clears
            // BaseElement, and then resolves the current Input against the checklist.
            presenter.IsStatic = (ParameterType)e.NewValue == ParameterType.Text;
            presenter.BaseElement = null;
            if (!presenter.IsStatic)
            {
                presenter.FindBaseElement();
            }
         
        }

        public bool IsStatic
        {
            get
            {
                return (bool)this.GetValue(IsStaticProperty);
            }
            private set
            {
                this.SetValue(IsStaticPropertyKey, value);
            }
        }

        public ChecklistViewModel CheckList
        {
            get
            {
                return (ChecklistViewModel)this.GetValue(CheckListProperty);
            }
            set
            {
                this.SetValue(CheckListProperty, value);
            }
        }

        private static void CheckListProperty_OnChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var presenter = (StringPresenter)s;
            // Once an element has been resolved, a later CheckList change leaves it untouched;
            // only an unresolved reference is retried against the new list.
            if (presenter.IsStatic || presenter.BaseElement != null)
            {
                return;
            }
            presenter.FindBaseElement();
        }

        /// <summary>
        /// Scans the groups in order and takes the first item in the first group whose ElementId
        /// equals Input by ordinal string comparison. A null Input matches only an item with a null
        /// ElementId. Without a checklist, the current BaseElement is kept.
        /// </summary>
        private void FindBaseElement()
        {
            if (IsStatic || CheckList == null)
            {
                return;
            }
            foreach (var item in CheckList.GroupViewModels)
            {
                var element =item.Items.FirstOrDefault(c => c.ElementId == Input);
                if (element != null)
                {
                    BaseElement = element;
                    return;
                }
            }
            // No group holds a match, so BaseElement becomes null, which marks the Input as an
            // unresolved element id.
            BaseElement = null;
        }
    }
}
