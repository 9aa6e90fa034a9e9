/*
 * Exposes a fader brush and a GIF path as dependency properties for the spinner's markup to bind
 * to; the wrappers only get or set them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrasaRio.Client.Components.Tab
{
    public partial class SpinnerView
    {
        /// <summary>
        /// The fader brush is null until a brush is supplied.
        /// </summary>
        public static readonly DependencyProperty FaderBackgroundProperty = DependencyProperty.Register(
            "FaderBackground", typeof(Brush), typeof(SpinnerView), new PropertyMetadata(default(Brush)));

        public static readonly DependencyProperty GifPathProperty = DependencyProperty.Register(
            "GifPath", typeof(string), typeof(SpinnerView), new PropertyMetadata(default(string)));

        public SpinnerView()
        {
            InitializeComponent();
        }

        public Brush FaderBackground
        {
            get => (Brush)GetValue(FaderBackgroundProperty);
            set => SetValue(FaderBackgroundProperty, value);
        }

        public string GifPath
        {
            get => (string)GetValue(GifPathProperty);
            set => SetValue(GifPathProperty, value);
        }
    }
}
