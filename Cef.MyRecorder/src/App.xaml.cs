using System.Windows;
using Cef.MyRecorder.Service;
using Cef.MyRecorder.View;
using Cef.MyRecorder.ViewModel;
using log4net.Config;

namespace Cef.MyRecorder
{
    public partial class App : Application
    {
        #region Event

        /// <summary>
        /// Creates the folders, configures logging from App.config and starts the browser library
        /// before the first window is shown.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ServiceLocator.ApplicationConfigurationService.CheckAndCreateDirectories();
            log4net.GlobalContext.Properties["UserDocDirectory"] = ServiceLocator.ApplicationConfigurationService.GetUserDocDirectory();
            XmlConfigurator.Configure();
            CefSharp.Cef.Initialize(new CefSharp.CefSettings());

            // With -m, each record is opened in its own window from the multi-instance main window.
            if (System.Array.IndexOf(e.Args, "-m") >= 0)
                new MultiInstanceMainWindow().Show();
            else
                new SingleInstanceRecordWindow().Show();
            RecorderPipeServer.Start(e.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            ViewModelLocator.Cleanup();
            CefSharp.Cef.Shutdown();

            base.OnExit(e);
        }

        #endregion
    }
}
