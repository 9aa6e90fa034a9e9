/*
 * Draws a rubber-band selection rectangle over the adorned element: a translucent highlight fill
 * with a one-pixel highlight border, drawn only while the adorner is enabled. Setting
 * SelectionArea or toggling IsEnabled redraws it.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    public sealed class SelectionAdorner : Adorner
    {
        private Rect selectionRect;

        public SelectionAdorner(UIElement parent)
            : base(parent)
        {
            // Not hit-testable, so clicks pass through to the element underneath.
            IsHitTestVisible = false;
            IsEnabledChanged += (a, c) => { InvalidateVisual(); };
        }

        public Rect SelectionArea
        {
            get { return selectionRect; }
            set
            {
                selectionRect = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (!IsEnabled)
            {
                return;
            }

            // Guidelines at half-pixel offsets snap the 1-pixel border to device pixels, so it is
            // not blurred across two pixels.
            double[] xvalues = { SelectionArea.Left + 0.5, SelectionArea.Right + 0.5 };
            double[] yvalues = { SelectionArea.Top + 0.5, SelectionArea.Bottom + 0.5 };
            drawingContext.PushGuidelineSet(new GuidelineSet(xvalues, yvalues));
            // The system brush is frozen, so it must be cloned before its opacity can change.
            Brush brush = SystemColors.HighlightBrush.Clone();
            brush.Opacity = 0.4;
            drawingContext.DrawRectangle(brush, new Pen(SystemColors.HighlightBrush, 1), SelectionArea);
        }
    }
}
