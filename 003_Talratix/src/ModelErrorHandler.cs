namespace Talratix
{
    /// <summary>
    /// DataModelLocal.OnError: raised after an error is added to the local model.
    /// </summary>
    internal delegate void ModelErrorHandler(object sender, ErrorEventArgs e);
}
