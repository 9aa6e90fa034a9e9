// Stand-in of MahApps.Metro.IconPacks' PackIconBase for building and running the BrasaRio client without
// the vendor's library: an icon control whose Kind picks a path (Data, in path markup on a 24 by 24 grid),
// drawn scaled to the control in its Foreground.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/iconpacks", "iconPacks")]

namespace MahApps.Metro.IconPacks
{
    public abstract class PackIconBase<TKind> : Control where TKind : struct, Enum
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(TKind), typeof(PackIconBase<TKind>),
                new FrameworkPropertyMetadata(default(TKind), FrameworkPropertyMetadataOptions.AffectsRender));

        private readonly IDictionary<TKind, string> paths;

        protected PackIconBase(IDictionary<TKind, string> paths)
        {
            this.paths = paths;
        }

        public TKind Kind
        {
            get => (TKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public string Data => paths.TryGetValue(Kind, out var data) ? data : "";

        protected override Size MeasureOverride(Size constraint) =>
            new Size(Math.Min(16, constraint.Width), Math.Min(16, constraint.Height));

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Data.Length == 0 || ActualWidth <= 0 || ActualHeight <= 0)
                return;

            var scale = Math.Min(ActualWidth, ActualHeight) / 24.0;
            drawingContext.PushTransform(new ScaleTransform(scale, scale));
            drawingContext.DrawGeometry(Foreground, null, Geometry.Parse(Data));
            drawingContext.Pop();
        }
    }
}
