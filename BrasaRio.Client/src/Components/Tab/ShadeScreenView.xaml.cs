/*
 * Registers label text, brush, font size, background colour and background opacity as dependency
 * properties so the shade screen's markup can bind to them. Each CLR property only reads or writes
 * its registered value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrasaRio.Client.Components.Tab
{
    public partial class ShadeScreenView
    {
        public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register(
            "LabelText", typeof(string), typeof(ShadeScreenView), new PropertyMetadata(default(string)));

        /// <summary>
        /// This default brush is created once and shared by every instance that leaves LabelColor
        /// unset; its colour is transparent.
        /// </summary>
        public static readonly DependencyProperty LabelColorProperty = DependencyProperty.Register(
            "LabelColor", typeof(SolidColorBrush), typeof(ShadeScreenView), new PropertyMetadata(new SolidColorBrush()));

        /// <summary>
        /// The font size defaults to 0 until it is set.
        /// </summary>
        public static readonly DependencyProperty LabelFontSizeProperty = DependencyProperty.Register(
            "LabelFontSize", typeof(double), typeof(ShadeScreenView), new PropertyMetadata(default(double)));

        /// <summary>
        /// The background colour is kept as a string rather than a brush and defaults to null.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
            "BackgroundColor", typeof(string), typeof(ShadeScreenView), new PropertyMetadata(default(string)));

        /// <summary>
        /// Opacity defaults to 0; values set from code must be floats, since the property system
        /// checks the exact type.
        /// </summary>
        public static readonly DependencyProperty BackgroundOpacityProperty = DependencyProperty.Register(
            "BackgroundOpacity", typeof(float), typeof(ShadeScreenView), new PropertyMetadata(default(float)));

        public ShadeScreenView()
        {
            InitializeComponent();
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

        public double LabelFontSize
        {
            get => (double)GetValue(LabelFontSizeProperty);
            set => SetValue(LabelFontSizeProperty, value);
        }

        public string BackgroundColor
        {
            get => (string)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public float BackgroundOpacity
        {
            get => (float)GetValue(BackgroundOpacityProperty);
            set => SetValue(BackgroundOpacityProperty, value);
        }
    }
}
