/*
 * Presents one plugin function parameter in the editor, reading and writing its values directly on
 * the FunctionParameter model. Event subscriptions keep a list parameter's choices in step with
 * the resource files and follow renames of a resource file referenced in Input. A parameter can be
 * linked to a checklist element. ConnectedElement finds that element by the id stored in Input,
 * and setting it changes ParameterType and Input together. Real changes to Input mark the
 * application dirty, and validation of Input is delegated to StringParameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using LorraVo.Data.Definition.Plugin;
using LorraVo.Messaging;
using LorraVo.Plugins.Model.Parameter;
using LorraVo.Presentation.Checklist.ViewModel;
using System.Windows.Input;
using LorraVo.Data.Definition;
using LorraVo.Presentation.Checklist.ViewModel.Items;

namespace LorraVo.Presentation.Screen.Editor.ViewModel
{
    public class FunctionParameterViewModel : NotifyPropertyChangedImpl, IDataErrorInfo
    {
        //membervariables

        private readonly EditorViewModel mEditor;
        /// <summary>
        /// All state lives in this model object. The view model keeps no copies apart from the
        /// cached command.
        /// </summary>
        private readonly FunctionParameter mFunctionParameter;
        private ICommand mUnlink;

        private List<string> mMultiStringStringList;
        private string mError = null;

        public FunctionParameterViewModel(EditorViewModel editor, FunctionParameter parameter)
        {
            mFunctionParameter = parameter;
            this.mEditor = editor;
            // Resource updates are delivered on the UI thread because the handler raises a bound
            // property change. The supporting-file subscription passes no thread option.
            mEditor.Application.EventAggregator.GetEvent<ResourcesUpdateEvent>()
                .Subscribe(ResourcesUpdated, Calsafen.RaySuite.Common.Practises.EventAggregator.ThreadOption.UIThread);
            mEditor.Application.EventAggregator.GetEvent<UpdateSupportingFileEvent>().Subscribe(UpdateSupportingFile);
            // A list parameter starts with the current resource files, not only after the next change of them.
            ResourcesUpdated(new ResourcesUpdatePayLoad(LorraVo.Core.Helpers.FileHelper.GetResourceFiles()));
        }

        /// <summary>
        /// Only a MultiStringParameter uses the resource list; every other parameter type ignores
        /// the payload. The model's list reference is replaced, and the binding is told to re-read
        /// it.
        /// </summary>
        private void ResourcesUpdated(ResourcesUpdatePayLoad payLoad)
        {
            if (FunctionParameter is MultiStringParameter multiStringParameter)
            {
                multiStringParameter.StringList = payLoad.Resources;
                RaisePropertyChanged("MultiStringParameterStringList");
            }
        }

        /// <summary>
        /// The rename is followed only when Input equals the old name exactly, e.g. Input "a.png"
        /// becomes "b.png" when a.png is renamed to b.png. Assigning through Input also marks the
        /// application dirty.
        /// </summary>
        private void UpdateSupportingFile(UpdateSupportingFileArg arg)
        {
            if (arg.FileType == SupportingFileType.Resource && Input == arg.OldFileName)
            {
                Input = arg.UpdtatedFileName;
            }
        }

        //properties
        public ChecklistViewModel CheckList
        {
            get { return this.mEditor.ChecklistViewModel; }
        }

        public FunctionParameter FunctionParameter
        {
            get { return this.mFunctionParameter; }
        }

        /// <summary>
        /// Is null for any parameter that is not a MultiStringParameter, so a bound list shows no
        /// choices.
        /// </summary>
        public List<string> MultiStringParameterStringList
        {
            get
            {
                if (FunctionParameter is MultiStringParameter multiStringParameter)
                {
                    return multiStringParameter.StringList;
                }
                return null;
            }
        }

        public BaseElementViewModel ParentElement
        {
            // Is whatever the editor has selected, or null when the selection is not an element
            // view model.
            get { return this.mEditor.SelectedItem as BaseElementViewModel; }
        }

        public BaseElementViewModel ConnectedElement
        {
            get
            {
                // With type Text, no element is reported even if Input still holds an id. With any
                // other type, the result is null if no element has that id.
                if (FunctionParameter.ParameterType == ParameterType.Text) return null;
                else return mEditor.ChecklistViewModel.AllElementViewModels.Values.FirstOrDefault((c) =>
                    c.ElementId == FunctionParameter.Input);
            }
            set
            {
                // Clearing the link only switches the type to Text and leaves Input as it was.
                // Unlink additionally resets the parameter.
                if (value == null)
                {
                    // If the type is already Text, the setter raises nothing, but ConnectedElement
                    // is still raised below.
                    this.ParameterType = ParameterType.Text;
                }
                else
                {
                    this.ParameterType = ParameterType.ChecklistItem;
                    // The type is switched before Input is written, so the setter's notifications
                    // fire first. Input then raises again and marks the application dirty if the
                    // id changed.
                    this.Input = value.ElementId;
                }
                RaisePropertyChanged("ConnectedElement");
            }
        }

        //commands

        public ICommand Unlink
        {
            get
            {
                // The command is created on first access and cached. Reset works on the model
                // behind the setters' backs, so RaiseAllPropertiesChanged refreshes every binding
                // afterwards.
                return mUnlink ?? (mUnlink = new RelayCommand(param =>
                {
                    this.ParameterType = ParameterType.Text;
                    FunctionParameter.Reset();
                    RaiseAllPropertiesChanged();
                }));
            }
        }

        public ParameterType ParameterType
        {
            get { return this.mFunctionParameter.ParameterType; }
            set
            {
                // A type change does not mark the application dirty; only Input does.
                if (this.mFunctionParameter.ParameterType != value)
                {
                    this.mFunctionParameter.ParameterType = value;
                    RaisePropertyChanged("ParameterType");
                    // Input and ConnectedElement are raised as well because whether
                    // ConnectedElement reports an element depends on the type.
                    RaisePropertyChanged("Input");
                    RaisePropertyChanged("ConnectedElement");
                }
            }
        }

        public string GuiName
        {
            // The display name falls back to Name when GuiName is null or empty.
            get { return !String.IsNullOrEmpty(FunctionParameter.GuiName) ? FunctionParameter.GuiName : FunctionParameter.Name; }
        }

        public string Input
        {
            get
            {
                return this.mFunctionParameter.Input;
            }
            set
            {
                // Setting an equal value raises nothing and leaves the dirty flag untouched.
                if (this.mFunctionParameter.Input != value)
                {
                    this.mFunctionParameter.Input = value;
                    RaisePropertyChanged("Input");
                    mEditor.Application.DirtyFlagChanged();
                }
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Only "Input" on a StringParameter is validated, using the parameter's own indexer. A
        /// null result means no error is shown.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "Input")
                {
                    if (this.FunctionParameter is StringParameter stringParameter)
                    {
                        return stringParameter[columnName];
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        public string Error
        {
            get { return mError; }
            private set { this.mError = value; }
        }
    }
}
