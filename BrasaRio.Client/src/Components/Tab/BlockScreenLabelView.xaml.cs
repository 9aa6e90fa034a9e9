/*
 * Registers the label text, label brush, background colour and background opacity as dependency
 * properties so the label view's markup can bind to them. Each CLR property only reads or writes
 * its registered value through GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrasaRio.Client.Components.Tab
{
    public partial class BlockScreenLabelView
    {
        public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register(
            "LabelText", typeof(string), typeof(BlockScreenLabelView), new PropertyMetadata(default(string)));

        /// <summary>
        /// The default brush is created once at registration and shared by every instance that
        /// never sets LabelColor; its colour is transparent.
        /// </summary>
        public static readonly DependencyProperty LabelColorProperty = DependencyProperty.Register(
            nameof(LabelColor), typeof(SolidColorBrush), typeof(BlockScreenLabelView), new PropertyMetadata(new SolidColorBrush()));

        /// <summary>
        /// The background colour is stored as text, not as a brush, and stays null until set.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
            "BackgroundColor", typeof(string), typeof(BlockScreenLabelView), new PropertyMetadata(default(string)));

        /// <summary>
        /// Opacity is a float defaulting to 0, so a value set from code must be a float because the
        /// property system checks the exact type.
        /// </summary>
        public static readonly DependencyProperty BackgroundOpacityProperty = DependencyProperty.Register(
            "BackgroundOpacity", typeof(float), typeof(BlockScreenLabelView), new PropertyMetadata(default(float)));

        public BlockScreenLabelView()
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
