using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;

namespace TelriNia.Prirator.CRM.UserControls
{
    /// <summary>
    /// A bar of tools like Outlook's toolbar above the messages
    /// </summary>
    [TemplatePart(Name = "PART_Buttons", Type = typeof(StackPanel))]
    public class ToolBar : ItemsControl
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ToolBar()
        {
            this.DefaultStyleKey = typeof(ToolBar);
        }

        /// <summary>
        /// Each item is wrapped in a ToolBarButton that is handed this toolbar, so items always
        /// render as toolbar buttons rather than as plain content.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ToolBarButton(this);
        }
    }
} 
