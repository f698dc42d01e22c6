namespace Talratix
{
    /// <summary>
    /// A named item of the device-definition editor whose name the DdeNameValidator checks.
    /// </summary>
    internal interface IDdeNamedItem
    {
        string Name { get; set; }
        bool IsNameValid { get; set; }
        string NameErrorText { get; set; }
        bool NameHasBeenNormalized { get; set; }
        void MarkNameDuplicate();
    }
}
