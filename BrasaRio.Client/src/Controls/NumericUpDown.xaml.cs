/*
 * A decimal spin box: a text box bound two-way to Value, plus up and down buttons that add or
 * subtract Step. Value is clamped to MinValue..MaxValue both in its CLR setter and in a coerce
 * callback. Changes to Value, MinValue and MaxValue are relayed as plain PropertyChanged events,
 * and Value changes also as ValueChanged. These relays are attached in the constructor, detached
 * on Unloaded and re-attached on Loaded.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BrasaRio.Client.Controls
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown
    {
        /// <summary>
        /// Identifies the Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
                typeof(decimal),
                typeof(NumericUpDown), new PropertyMetadata((decimal)0, null, CoerceValueIntoRange));

        /// <summary>
        /// Delegates are stored once so the same instances can be removed later; RemoveValueChanged
        /// only matches the delegate that was added.
        /// </summary>
        private EventHandler relayPropertyChanged;
        private EventHandler relayValueChanged;
        /// <summary>
        /// True while the descriptor handlers are attached; it stops the constructor and Loaded
        /// from subscribing twice.
        /// </summary>
        private bool relaysAttached;

        /// <summary>
        /// Bindings write through SetValue and skip the CLR setter, so this callback is what clamps
        /// values typed in the text box. Example: Min 0, Max 10, typed 12 gives 10.
        /// </summary>
        private static object CoerceValueIntoRange(DependencyObject d, object baseValue)
        {
            var control = (NumericUpDown)d;
            decimal value = (decimal)baseValue;
            if (value < control.MinValue)
                value = control.MinValue;
            if (value > control.MaxValue)
                value = control.MaxValue;
            return value;
        }

        private void AttachRelays()
        {
            if (this.relaysAttached)
                return;
            // Value is registered twice, so one Value change raises PropertyChanged first and then
            // ValueChanged.
            DependencyPropertyDescriptor.FromProperty(ValueProperty, typeof(NumericUpDown))
                .AddValueChanged(this, this.relayPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(ValueProperty, typeof(NumericUpDown))
                .AddValueChanged(this, this.relayValueChanged);
            DependencyPropertyDescriptor.FromProperty(MinValueProperty, typeof(NumericUpDown))
                .AddValueChanged(this, this.relayPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(MaxValueProperty, typeof(NumericUpDown))
                .AddValueChanged(this, this.relayPropertyChanged);
            this.relaysAttached = true;
        }

        /// <summary>
        /// AddValueChanged keeps a strong reference to the control from a static descriptor, so
        /// detaching on Unloaded lets an unloaded control be collected.
        /// </summary>
        private void DetachRelays()
        {
            if (!this.relaysAttached)
                return;
            DependencyPropertyDescriptor.FromProperty(ValueProperty, typeof(NumericUpDown))
                .RemoveValueChanged(this, this.relayPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(ValueProperty, typeof(NumericUpDown))
                .RemoveValueChanged(this, this.relayValueChanged);
            DependencyPropertyDescriptor.FromProperty(MinValueProperty, typeof(NumericUpDown))
                .RemoveValueChanged(this, this.relayPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(MaxValueProperty, typeof(NumericUpDown))
                .RemoveValueChanged(this, this.relayPropertyChanged);
            this.relaysAttached = false;
        }

        /// <summary>
        /// Identifies the Step dependency property.
        /// </summary>
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step",
                typeof(decimal),
                typeof(NumericUpDown), new PropertyMetadata((decimal)0.1));

        /// <summary>
        /// Identifies the MinValue dependency property.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue",
                typeof(decimal),
                typeof(NumericUpDown), new PropertyMetadata(decimal.MinValue));

        /// <summary>
        /// Identifies the MaxValue dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue",
                typeof(decimal),
                typeof(NumericUpDown), new PropertyMetadata(decimal.MaxValue));

        public NumericUpDown()
        {
            this.InitializeComponent();
            // PropertyChanged as the update trigger pushes each keystroke into Value, where it is
            // coerced at once.
            this.TextBoxMain.SetBinding(TextBox.TextProperty,
                new Binding("Value")
                {
                    ElementName = "NumericUpDownControl",
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

            this.relayPropertyChanged = (sender, args) => this.PropertyChanged?.Invoke(sender, args);
            this.relayValueChanged = (sender, args) => this.ValueChanged?.Invoke(sender, args);
            this.AttachRelays();
            // A control can be unloaded and loaded again, so relays removed on Unloaded are
            // restored here; the flag makes this a no-op right after construction.
            this.Loaded += (sender, args) => this.AttachRelays();
            this.Unloaded += (sender, args) => this.DetachRelays();
        }

        /// <summary>
        /// Событие, возникающее при изменении любого свойства элемента управления.
        /// </summary>
        public event EventHandler PropertyChanged;

        /// <summary>
        /// Событие, возникающее при изменении значения элемента управления.
        /// </summary>
        public event EventHandler ValueChanged;

        public decimal Value
        {
            get
            {
                return (decimal)this.GetValue(ValueProperty);
            }

            // With Min 0 and Max 10, setting 15 stores 10 and setting -3 stores 0.
            set
            {
                if (value < this.MinValue)
                    value = this.MinValue;
                if (value > this.MaxValue)
                    value = this.MaxValue;
                this.SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Typed text that contains any non-digit is rejected by marking the event handled, so a
        /// minus sign or decimal separator cannot be typed; "7" passes and "." is blocked.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text); // regex match will set handled to true only for invalid characters.
        }

        public decimal Step
        {
            get
            {
                return (decimal)this.GetValue(StepProperty);
            }

            set
            {
                this.SetValue(StepProperty, value);
            }
        }

        public decimal MinValue
        {
            get
            {
                return (decimal)this.GetValue(MinValueProperty);
            }

            // MaxValue is raised first so that its own clamp does not pull it back. Example: Min 0
            // and Max 10, then setting Min to 15 makes Max 15 and then Min 15.
            set
            {
                if (value > this.MaxValue)
                    this.MaxValue = value;
                this.SetValue(MinValueProperty, value);
            }
        }

        public decimal MaxValue
        {
            get
            {
                return (decimal)this.GetValue(MaxValueProperty);
            }

            // A maximum below the minimum is raised to it: with Min 5, setting Max 3 stores 5.
            set
            {
                if (value < this.MinValue)
                    value = this.MinValue;
                this.SetValue(MaxValueProperty, value);
            }
        }

        /// <summary>
        /// Goes through the Value setter, so the result is clamped: Value 9.95, Step 0.1 and Max 10
        /// gives 10.
        /// </summary>
        private void CmdUp_Click(object sender, RoutedEventArgs e)
        {
            this.Value += this.Step;
        }

        private void CmdDown_Click(object sender, RoutedEventArgs e)
        {
            this.Value -= this.Step;
        }
    }
}
