namespace DorteTia.Mobile.Model
{
    /// <summary>
    /// Four states. None is listed first, so it is the default value.
    /// </summary>
    public enum UICommandState
    {
        None,
        Selected,
        Unselected,
        Undefined
    }
}
