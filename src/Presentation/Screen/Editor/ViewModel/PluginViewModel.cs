/*
 * Presents a plugin with a collection of function view models and a readable name. The collection
 * starts empty, and this class never adds to it.
 */
using Calsafen.RaySuite.Common.PresentationFramework;
using LorraVo.Data;
using LorraVo.Plugins;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace LorraVo.Presentation.Screen.Editor.ViewModel
{
    public class PluginViewModel : RayViewModel
    {
        private IPlugin _plugin;
        private ObservableCollection<FunctionViewModel> _functions;

        public PluginViewModel(IPlugin plugin)
        {
            this.Plugin = plugin;
            this.Functions = new ObservableCollection<FunctionViewModel>();
        }

        public IPlugin Plugin
        {
            get { return _plugin;}
            private set { _plugin = value;}
        }

        public ObservableCollection<FunctionViewModel> Functions
        {
            get { return _functions; }
            private set { _functions = value; }
        }

        public String DisplayName
        {
            get
            {
                // A missing plugin or an empty name both give an empty string, so bindings never
                // receive null.
                if (this.Plugin == null) return "";

                var name = this.Plugin.Name;
                if (String.IsNullOrEmpty(name))
                    return "";

                // The ".dll" suffix is matched case-insensitively and removed, so "Checks.DLL"
                // becomes "Checks"; other names pass through unchanged.
                if (name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    return name.Substring(0, name.Length - 4);
                }

                return name;
            }
        }

        /// <summary>
        /// Returns the display name, so lists that show an object's text show the plugin's short
        /// name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }

}
