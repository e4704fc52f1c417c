/*
 * Registers the single-instance record view model in MVVM Light's SimpleIoc and exposes it through
 * CommonServiceLocator for binding. Cleanup finds the locator in the application resources under
 * "Locator", cleans up the view model and unregisters it.
 */
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace Cef.MyRecorder.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // This sets the global locator provider, so a locator must be constructed before
            // SingleInstance is read.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<SingleInstanceRecordViewModel>();
        }

        public SingleInstanceRecordViewModel SingleInstance
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SingleInstanceRecordViewModel>();
            }
        }

        public static void Cleanup()
        {
            var rs = System.Windows.Application.Current.Resources;
            // The cast assumes the application resources hold a ViewModelLocator under the
            // "Locator" key.
            var loc = (ViewModelLocator)rs["Locator"];

            loc.SingleInstance.Cleanup();

            SimpleIoc.Default.Unregister<SingleInstanceRecordViewModel>();
        }
    }
}
