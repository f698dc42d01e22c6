/// <summary>
/// Looks up the service's own strings by id. Their text is not part of this source: each id gives a
/// neutral token made from the id, so equal ids give equal strings and different ids differ.
/// </summary>
internal static class ResourceStrings
{
    public static string Lookup(int id) => "#" + id;

    public static string Get(int id) => "#" + id;
}
