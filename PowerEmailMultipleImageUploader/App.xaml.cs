using System.Windows;

namespace PowerEmailMultipleImageUploader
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
            // The host's initParams (quickcreate) are read by MainPage from the application resources.
            foreach (var param in e.InitParams)
            {
                // Each host initParam becomes an application resource under its own key.
                this.Resources.Add(param.Key, param.Value);
            }

            // Created only after the parameters are in Resources, because MainPage reads them from
            // there.
            this.RootVisual = new MainPage();
        }
    }
}
