namespace Talratix
{
    /// <summary>
    /// Owner of CloudBrokers (DataBroker): gives them the data model and forgets them on Dispose.
    /// </summary>
    internal interface ICloudBrokerParent
    {
        DataModel Model { get; }
        void DeregisterBroker(CloudBroker broker);
    }
}
