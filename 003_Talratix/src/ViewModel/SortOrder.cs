namespace Talratix.ViewModel
{
    /// <summary>
    /// This describes a type of sort order and the field it is applied to,
    /// NOT the direction it is sorted.
    /// 
    /// For example 'Price' and 'Alphabetical'
    /// 
    /// These must be associated with a 'sort direction' (in this codebase,
    /// referred to as 'sort order'), such as ascending or descending utilizes
    /// this property. (See SortableViewModel)
    /// </summary>
    internal class SortOrder
    {
        /// <summary>
        /// Display text; Id is what code compares and sends.
        /// </summary>
        public string Name { get; }
        public string Id { get; }

        public SortOrder(string id, string displayName)
        {
            Name = displayName;
            Id = id;
        }
    }
}
