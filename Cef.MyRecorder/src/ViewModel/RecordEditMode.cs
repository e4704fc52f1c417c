namespace Cef.MyRecorder.ViewModel
{
    public enum RecordEditMode
    {
        Edit,
        Replay
    }
}
