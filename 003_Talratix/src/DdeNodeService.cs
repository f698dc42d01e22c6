namespace Talratix
{
    /// <summary>
    /// A service node of the device-definition tree (its id is of type Service); its leaves
    /// report their selection through DdeContext.ServiceLeafSelectionChanged.
    /// </summary>
    internal abstract class DdeNodeService : DdeNode
    {
        protected DdeNodeService(string id) : base(id)
        {
        }
    }
}
