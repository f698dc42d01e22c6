namespace Talratix
{
    /// <summary>
    /// Editor toggles kept for the whole app run, so a choice survives closing the editor.
    /// </summary>
    internal static class DdeToggleStore
    {
        public static bool ShowPreviewAdvanced { get; set; }
    }
}
