namespace Cef.MyRecorder.ViewModel
{
    public enum RecordRecordingMode
    {
        Mouse,
        Image
    }
}
