/*
 * JObject whose equality and hash code compare JSON content instead of reference, so equal
 * documents can serve as dictionary keys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

class SortedJsonObject : JObject
{
    public SortedJsonObject(JObject other) : base(other) { }

    public SortedJsonObject() : base(){}

    public override bool Equals(object obj)
    {
        // Any argument that is not a JObject becomes null and compares unequal.
        return JToken.DeepEquals(this, obj as JObject);
    }

    public override int GetHashCode()
    {
        return (new JTokenEqualityComparer()).GetHashCode(this);
    }

    /// <summary>
    /// Sorts properties of multiple nested JObjects.
    /// </summary>
    /// <param name="json">JObject.</param>
    private void SortProperties(JObject json)
    {
        // Copied to a list first so removal does not disturb the enumeration; only directly nested
        // objects recurse, not those inside arrays.
        var properties = json.Properties().ToList();
        foreach (var property in properties) property.Remove();
        foreach (var property in properties.OrderBy(p => p.Name))
        {
            json.Add(property);
            if (property.Value is JObject) SortProperties(((JObject)property.Value));
        }
    }

    public JObject Normalize()
    {
        return JsonHelpers.SortedCopy(this);
    }
}
