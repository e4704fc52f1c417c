/*
 * Passes the first command-line argument, if any, to MainViewModel as the file to open at startup.
 */
using System.Windows;

namespace JSONEditor {

    public partial class App : Application {

        private void App_Startup(object sender, StartupEventArgs e) {
            if (e.Args.Length != 0) {
                var filePath = e.Args[0];
                MainViewModel.openFileOnStartup = true;
                MainViewModel.openFileOnStartupFilePath = filePath;
            }
        }

    }
}
