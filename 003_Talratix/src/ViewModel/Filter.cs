/*
 * Pairs an id with the name shown for it; both are fixed at construction.
 */
namespace Talratix.ViewModel
{
    internal class Filter
    {
        public string Name { get; }
        public string Id { get; }

        public Filter(string id, string displayName)
        {
            Name = displayName;
            Id = id;
        }
    }
}
