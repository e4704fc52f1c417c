namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// Windows virtual-key codes of the modifier keys.
    /// </summary>
    public enum KeyCode
    {
        ShiftKey = 16,
        ControlKey = 17,
        Menu = 18
    }
}
