/*
 * Deserializes a library entry into a LibraryDef with Json.NET and exposes its description as
 * Title, along with its name and API version, as read-only fields.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class DAppLibraryDetail
    {
        public readonly string Title;
        public readonly string Name;
        public readonly string APIVersion;
        public readonly LibraryDef LibraryDef;

        public DAppLibraryDetail(JObject json)
        {
            this.LibraryDef = json.ToObject<LibraryDef>();
            Title = this.LibraryDef.Desc;
            Name = this.LibraryDef.Name;
            this.APIVersion = this.LibraryDef.APIVersion;
        }
    }
}
