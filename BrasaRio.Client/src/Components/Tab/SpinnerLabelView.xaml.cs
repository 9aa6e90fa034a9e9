/*
 * Holds a GIF path, label text and label brush as dependency properties for the spinner label's
 * markup to bind to. The wrappers only get or set these values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrasaRio.Client.Components.Tab
{
    public partial class SpinnerLabelView
    {
        /// <summary>
        /// The path is a plain string, null by default; nothing here loads or checks it.
        /// </summary>
        public static readonly DependencyProperty GifPathProperty = DependencyProperty.Register(
            "GifPath", typeof(string), typeof(SpinnerLabelView), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register(
            "LabelText", typeof(string), typeof(SpinnerLabelView), new PropertyMetadata(default(string)));

        /// <summary>
        /// nameof keeps the registered name matched to the property, and the default brush is one
        /// shared transparent instance.
        /// </summary>
        public static readonly DependencyProperty LabelColorProperty = DependencyProperty.Register(
            nameof(LabelColor), typeof(SolidColorBrush), typeof(SpinnerLabelView), new PropertyMetadata(new SolidColorBrush()));

        public SpinnerLabelView()
        {
            InitializeComponent();
        }

        public string GifPath
        {
            get => (string)GetValue(GifPathProperty);
            set => SetValue(GifPathProperty, value);
        }

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        public SolidColorBrush LabelColor
        {
            get => (SolidColorBrush)GetValue(LabelColorProperty);
            set => SetValue(LabelColorProperty, value);
        }
    }
}
