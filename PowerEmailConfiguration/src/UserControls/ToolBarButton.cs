/*
 * A Button that takes its default style from its own type and, when a ToolBar creates it as an
 * item container, keeps a reference to that toolbar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TelriNia.Prirator.CRM.UserControls
{
    public class ToolBarButton : Button
    {
        private ToolBar tb;

        public ToolBarButton()
        {
            this.DefaultStyleKey = typeof(ToolBarButton);
        }

        public ToolBarButton(ToolBar tb)
        {
            this.DefaultStyleKey = typeof(ToolBarButton);
            this.tb = tb;
        }
    }
} 
