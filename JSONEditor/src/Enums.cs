namespace JSONEditor
{
    /// <summary>
    /// The command types a row can be set to. Unknown is a record command the editor has no layout
    /// for; it is kept as its JSON text.
    /// </summary>
    public enum CommandsEnum
    {
        Unknown,
        Open,
        Size,
        Wait,
        Mouse,
        Scroll,
        Click,
        ClickRight,
        ClickType,
        Find,
        Extract,
        Set,
        Type,
        Javascript,
        Screenshot,
        Select,
        Download,
        Upload
    }

    public enum MouseModes
    {
        Move,
        Up,
        Down,
        Over
    }

    public enum ImageModes
    {
        None,
        Click,
        ClickRight,
        TypeAndImage,
        Find,
        Extract,
        Scroll
    }

    public enum SetModes
    {
        DownloadDirectory
    }

    public enum ScreenshotModes
    {
        Full
    }

    /// <summary>
    /// The button a group header row shows: Expand while its members are hidden, Collapse while
    /// they are shown.
    /// </summary>
    public enum RowModes
    {
        Expand,
        Collapse
    }

    /// <summary>
    /// Which editor a Property is shown with.
    /// </summary>
    public enum CheckType
    {
        TextBox,
        IntegerTextBox,
        NumericUpDown,
        Image,
        ExpandButton,
        CollapseButton,
        MouseModesComboBox,
        ScreenshotModesComboBox,
        SetModesComboBox
    }
}
