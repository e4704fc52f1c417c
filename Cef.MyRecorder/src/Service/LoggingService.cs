/*
 * Forwards log calls to a single log4net logger, but only when the LoggingEnabled setting reads
 * true. The flag is looked up again through the configuration service on every call instead of
 * being read once.
 */
using System.Reflection;
using log4net;

namespace Cef.MyRecorder.Service
{
    public class LoggingService : ILoggingService
    {
        /// <summary>
        /// The logger is static, so all instances share it, and it is named after this class.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Error(System.Exception ex)
        {
            if (ServiceLocator.ApplicationConfigurationService.GetLoggingEnabled())
            {
                // The exception's full ToString text is logged, which includes its type, message
                // and stack trace.
                logger.Error(ex.ToString());
            }
        }

        public void Error(string message)
        {
            if (ServiceLocator.ApplicationConfigurationService.GetLoggingEnabled())
            {
                logger.Error(message);
            }
        }

        public void Fatal(System.Exception ex)
        {
            if (ServiceLocator.ApplicationConfigurationService.GetLoggingEnabled())
            {
                // Fatal is written at log4net's Error level, the same as Error(Exception).
                logger.Error(ex.ToString());
            }
        }

        public void Info(string message)
        {
            if (ServiceLocator.ApplicationConfigurationService.GetLoggingEnabled())
            {
                logger.Info(message);
            }
        }

        public void Warn(string message)
        {
            if (ServiceLocator.ApplicationConfigurationService.GetLoggingEnabled())
            {
                logger.Warn(message);
            }
        }
    }
}
