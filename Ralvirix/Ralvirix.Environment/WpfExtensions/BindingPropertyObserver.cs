using System.Windows;
using System.Windows.Data;

namespace Ralvirix.Environment.WpfExtensions
{
    /// <summary>
    /// Allows to get notified inside VM about changes of bindings in Views as long as binded to DependencyProperties.
    /// <para>By this, one can avoid using static DependencyProperty on ViewWindow itself to notify about changes to ViewModels</para>
    /// </summary>
    /// <typeparam name="PropertyT"></typeparam>
    public class BindingPropertyObserver<PropertyT>
        : DependencyObject
    {
        public delegate void ValueChangedDlgt(PropertyT oldValue, PropertyT newValue);
        public event ValueChangedDlgt ValueChanged;

        /// <summary>
        /// The default value is default(PropertyT), so the first binding transfer that differs from
        /// it raises ValueChanged with that default as the old value.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(PropertyT), typeof(BindingPropertyObserver<PropertyT>),
            new PropertyMetadata(default(PropertyT), OnValueChanged));

        /// <summary>
        /// The observer holds the binding itself, so the observed source needs no dependency
        /// property of its own.
        /// </summary>
        public BindingPropertyObserver(object pSource, string pPathToTheProperty)
        {
            Binding vBinding = new Binding(pPathToTheProperty);
            vBinding.Source = pSource;
            // OneWay keeps the observer from writing back into the source when Value is set in
            // code.
            vBinding.Mode = BindingMode.OneWay;
            vBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            BindingOperations.SetBinding(this, ValueProperty, vBinding);
        }

        public PropertyT Value
        {
            get => (PropertyT)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Static because dependency property callbacks are registered per type; the instance is
        /// recovered from d.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BindingPropertyObserver<PropertyT>)?.ValueChanged?.Invoke((PropertyT)e.OldValue, (PropertyT)e.NewValue);
        }
    }
}
