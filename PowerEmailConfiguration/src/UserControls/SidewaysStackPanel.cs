/*
 * Lays out its children in a row that runs down the page, each child turned a quarter turn.
 * Measure sums the children's widths into the panel's height and uses the tallest child for its
 * width. Arrange stacks each child at a running vertical offset and gives it a
 * rotate-then-translate render transform.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelriNia.Prirator.CRM.UserControls
{
    /// <summary>
    /// 
    /// SidewaysStackPanel
    /// 
    /// A Stackpanel that shifts objects to the right  
    /// 
    /// </summary>
    public class SidewaysStackPanel : Panel
    {
        public SidewaysStackPanel()
        {
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double maxHeight = 0;
            double totalWidth = 0;
            foreach (UIElement child in this.Children)
            {
                // Children are measured with the available width as their height limit, because
                // after rotation their height spans the panel's width.
                child.Measure(new Size(double.PositiveInfinity, availableSize.Width));
                totalWidth += child.DesiredSize.Width;

                maxHeight = Math.Max(maxHeight, child.DesiredSize.Height) ;
            }

            // Width and height are swapped. For example, children of 50×20 and 30×40 give a
            // desired size of 40 wide by 80 tall.
            return new Size(maxHeight, totalWidth);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double accumulatedWidth = 0;

            foreach (UIElement child in this.Children)
            {
                // With those children, the first is placed at offset 0 and the second at offset
                // 50.
                child.Arrange(
                    new Rect(0, accumulatedWidth, child.DesiredSize.Width, finalSize.Width));

                accumulatedWidth += child.DesiredSize.Width;


                RotateTransform rotateTransform=new RotateTransform();
                rotateTransform.Angle = 90;
                
                TranslateTransform translateTransform=new TranslateTransform();
                // After a 90-degree turn about the child's origin, the translation shifts it right
                // by the panel's width.
                translateTransform.X = finalSize.Width;

                TransformGroup transformGroup=new TransformGroup();
                transformGroup.Children.Add(rotateTransform);
                transformGroup.Children.Add(translateTransform);

                child.RenderTransform = transformGroup;
            }

            return finalSize;
        }
    }
}
