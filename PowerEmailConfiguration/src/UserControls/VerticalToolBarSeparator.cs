using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TelriNia.Prirator.CRM.UserControls
{
    /// <summary>
    /// Represents a vertical line with the ToolBarSeparatorStyle
    /// </summary>
    public class VerticalToolBarSeparator : Control
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public VerticalToolBarSeparator()
        {
            this.DefaultStyleKey = typeof(VerticalToolBarSeparator);
            // With hit testing off, the separator never takes mouse input, so clicks reach
            // elements beneath it.
            this.IsHitTestVisible = false;
        }
    }
}
