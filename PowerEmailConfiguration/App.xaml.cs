/*
 * Starts the configuration application: when the host raises Startup, a new MainPage becomes the
 * root visual.
 */
using System.Windows;

namespace TelriNia.Xrm.PowerPack.PowerEmailConfiguration
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
