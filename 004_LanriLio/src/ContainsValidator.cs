using System.Linq;

/// <summary>
/// Matches a page whose id contains white space: SocketServer takes the id of an event request
/// from its request line, where white space separates the parts, so such a page is never found.
/// </summary>
internal class ContainsValidator : IAccessPolicy
{
  public bool IsAllowed(CatalogClient client)
  {
    return client.Id.Any(char.IsWhiteSpace);
  }
}
