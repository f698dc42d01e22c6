namespace Talratix.ViewModel
{
    /// <summary>
    /// The name of a studio app or soft device, shared by the view models of one studio screen so
    /// that a rename made in one is seen by the others.
    /// </summary>
    class StudioNameHolder
    {
        public string Name { get; set; }

        public StudioNameHolder(string name)
        {
            Name = name;
        }
    }
}
