namespace Talratix
{
    /// <summary>
    /// What finished a multi-selection edit in the device-definition editor.
    /// </summary>
    internal enum SelectionAction
    {
        Delete,
        Duplicate,
        Move,
    }
}
