namespace Talratix.SwaggerV2.Model
{
    /// <summary>
    /// Cloud model of an app definition; named by Model/AppStatus.cs, which reads no member of it.
    /// </summary>
    internal class SdeAppDef
    {
    }
}
