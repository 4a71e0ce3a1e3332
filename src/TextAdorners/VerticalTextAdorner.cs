/*
 * Draws faded, non-interactive content over a control, as hint text over an input field. The
 * adorner owns a single ContentPresenter and reports it as its only visual child. It takes the
 * adorned control's rendered size as its own and lays the content out across that area.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace TextAdorners
{
    /// <summary>
    /// 垂直文本
    /// </summary>
    class VerticalTextAdorner : Adorner
    {
        private readonly ContentPresenter contentPresenter;

        public VerticalTextAdorner(UIElement adornedElement, object text) : base(adornedElement)
        {
            // With hit testing off, clicks and typing pass through to the control underneath.
            IsHitTestVisible = false;
          contentPresenter = new ContentPresenter();
            contentPresenter.Content = text;
            contentPresenter.Opacity = 0.7;
            // Shifts the content by the control's left and top margin plus padding, so it lines up
            // with where the control's own text begins.
            contentPresenter.Margin = new Thickness(Control.Margin.Left + Control.Padding.Left,
                                                    Control.Margin.Top + Control.Padding.Top,
                                                    0,
                                                    0);
        }

        private Control Control
        {
            get
            {
                // Throws InvalidCastException if the adorned element is not a Control.
                return (Control)this.AdornedElement;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored because there is only ever one child.
            return contentPresenter;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            contentPresenter.Measure(Control.RenderSize);
            return Control.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
