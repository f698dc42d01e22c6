using System;

/// <summary>
/// Matches a page that lacks an id or a location: it can be neither kept by id nor fetched again.
/// </summary>
internal class EmptyFieldsValidator : IAccessPolicy
{
  public bool IsAllowed(CatalogClient client)
  {
    return string.IsNullOrEmpty(client.Id) || client.Location == null;
  }
}
