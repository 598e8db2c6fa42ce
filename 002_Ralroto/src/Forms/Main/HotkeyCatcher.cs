namespace HotkeyCatcher
{
    /// <summary>
    /// The global hot key catcher the main window names (as windows_hot_key_catcher in
    /// MainForm.FillAutomatically.cs). The window calls none of its members.
    /// </summary>
    internal sealed class HotkeyCatcher
    {
    }
}
