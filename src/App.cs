namespace SIBridge
{
    using System.Windows;

    public class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
        }

        /// <summary>
        /// Called by SINorthWest.Init through reflection once the page became the root visual.
        /// </summary>
        public void StartApp()
        {
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The page runs the site check and makes itself the root visual when it fails.
            new MainPage();
        }
    }
}
