/*
 * Closes the configuration dialog with a result taken from its view model: once a data context
 * arrives, changes to ChangesMade are copied into DialogResult.
 */
using Cef.MyRecorder.ViewModel;
using GalaSoft.MvvmLight;
using System.Windows;

namespace Cef.MyRecorder.View
{
    public partial class ApplicationConfigurationWindow
    {
        public ApplicationConfigurationWindow()
        {
            InitializeComponent();

            this.DataContextChanged += ApplicationConfigurationWindow_DataContextChanged;
        }

        private void ApplicationConfigurationWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler removes itself on the first change, so only the first data context gets
            // a listener and a later replacement is not watched.
            this.DataContextChanged -= ApplicationConfigurationWindow_DataContextChanged;

            var vm = DataContext as ApplicationConfigurationViewModel;
            if (vm != null)
            {
                vm.PropertyChanged += (s, a) =>
                {
                    // Assigning DialogResult closes a window shown with ShowDialog.
                    if (a.PropertyName == nameof(vm.ChangesMade))
                        this.DialogResult = vm.ChangesMade;
                };
            }
        }
    }
}
