/*
 * Wraps a plugin IFunction for binding and passes its Name, Description and IsNative straight
 * through. The function is fixed in the constructor, and no property raises change notifications.
 */
using Calsafen.RaySuite.Common.Practises.Mvvm;
using LorraVo.Plugins.Model;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

namespace LorraVo.Presentation.Screen.Editor.ViewModel
{
    public class FunctionViewModel : NotifyPropertyChangedImpl
    {
        //membervariables

        private IFunction mFunction;

        public FunctionViewModel(IFunction function)
        {
            this.Function = function;
        }

        //properties

        public IFunction Function
        {
            get { return this.mFunction; }
            private set { this.mFunction = value; }
        }

        /// <summary>
        /// Each getter reads the wrapped function at call time rather than a stored copy.
        /// </summary>
        public bool IsNative
        {
            get { return this.Function.IsNative; }
        }

        public string Description
        {
            get { return this.Function.Description; }
        }

        public string Name
        {
            get { return this.Function.Name; }
        }
    }
}
