/*
 * Gives static access to the window, configuration and logging services by resolving them through
 * the common service locator, which reads from the default SimpleIoc container that the static
 * constructor fills.
 */
namespace Cef.MyRecorder.Service
{
    using GalaSoft.MvvmLight.Ioc;

    public static class ServiceLocator
    {
        /// <summary>
        /// The static constructor registers the services before any property first resolves them.
        /// Each interface maps to one shared instance in SimpleIoc.
        /// </summary>
        static ServiceLocator()
        {
            // The property getters below resolve through CommonServiceLocator, so it must point at
            // SimpleIoc.Default first; ViewModelLocator sets this same provider.
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<IWindowService, WindowService>();
            SimpleIoc.Default.Register<IApplicationConfigurationService, ApplicationConfigurationService>();
            SimpleIoc.Default.Register<ILoggingService, LoggingService>();
        }
            
        public static IWindowService WindowService
        {
            get
            {
                // Each read asks the locator again rather than caching, so it returns whatever
                // instance the container holds for the interface.
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<IWindowService>();
            }
        }

        public static IApplicationConfigurationService ApplicationConfigurationService
        {
            get
            {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<IApplicationConfigurationService>();
            }
        }

        public static ILoggingService LoggingService
        {
            get
            {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<ILoggingService>();
            }
        }
    }
}
