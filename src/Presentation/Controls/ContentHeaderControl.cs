/*
 * Defines a templated WPF control that takes its look from a default style keyed to its own type,
 * and exposes a count, a text label and a selection flag as dependency properties for templates
 * and bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Controls
{
    public class ContentHeaderControl : Control
    {
        #region fields

        /// <summary>
        /// Defaults to 0. Bindings and XAML set this through SetValue directly, so logic added to
        /// the CLR wrapper below would be skipped.
        /// </summary>
        public static readonly DependencyProperty CounterProperty =
            DependencyProperty.Register("Counter", typeof(int), typeof(ContentHeaderControl),
            new PropertyMetadata(0));
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(String), typeof(ContentHeaderControl),
            new PropertyMetadata(null));
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(ContentHeaderControl),
            new PropertyMetadata(false));

        #endregion

        #region ctor

        static ContentHeaderControl()
        {
            // With this override, WPF looks up the control's template in theme resources by this
            // type; without it no template is found.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentHeaderControl),
                new FrameworkPropertyMetadata(typeof(ContentHeaderControl)));
        }
        #endregion

        #region properties

        public int Counter
        {
            get { return (int)this.GetValue(CounterProperty); }
            set { this.SetValue(CounterProperty, value); }
        }

        public String Label
        {
            get { return (String)this.GetValue(LabelProperty); }
            set { this.SetValue(LabelProperty, value); }
        }
          
        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        #endregion
    }
}
