namespace Talratix.SwaggerV2.Model
{
    /// <summary>
    /// Cloud model of a published version; named by Model/AppStatus.cs, which reads no member of it.
    /// </summary>
    internal class Version
    {
    }
}
