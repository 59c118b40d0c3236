// Stand-in for the vendor's Calsafen.RaySuite.Common library: the MVVM base class and command that LorraVo uses.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Calsafen.RaySuite.Common.Practises.Mvvm
{
    /// <summary>
    /// Base of view models: raises PropertyChanged by name or by a property expression.
    /// </summary>
    public abstract class NotifyPropertyChangedImpl : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the property that the expression reads, e.g. <c>() => Title</c>.
        /// </summary>
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            this.RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        /// <summary>
        /// Tells bindings that every property may have changed (an empty property name).
        /// </summary>
        public void RaiseAllPropertiesChanged()
        {
            this.RaisePropertyChanged(string.Empty);
        }
    }

    /// <summary>
    /// A command from an execute delegate and an optional can-execute predicate.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;
        private EventHandler canExecuteChanged;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Join and leave the UI's re-query event with each CanExecuteChanged handler; the WPF part
        /// sets them to CommandManager.RequerySuggested, so can-execute is asked again after input.
        /// </summary>
        public static Action<EventHandler> JoinRequery { get; set; }

        public static Action<EventHandler> LeaveRequery { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                this.canExecuteChanged += value;
                JoinRequery?.Invoke(value);
            }
            remove
            {
                this.canExecuteChanged -= value;
                LeaveRequery?.Invoke(value);
            }
        }

        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            this.canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
