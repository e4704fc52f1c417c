namespace Cef.MyRecorder.Service
{
    public interface ILoggingService
    {
        void Error(System.Exception ex);

        void Error(string message);

        void Fatal(System.Exception ex);

        void Info(string message);

        void Warn(string message);
    }
}
