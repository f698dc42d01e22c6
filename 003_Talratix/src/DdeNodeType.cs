namespace Talratix
{
    /// <summary>
    /// Kinds of node in the device-definition editor tree.
    /// </summary>
    internal enum DdeNodeType
    {
        Service,
        Leaf,
        LeafChild,
        CommandResult,
    }
}
