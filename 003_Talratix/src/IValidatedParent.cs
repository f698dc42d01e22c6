namespace Talratix
{
    /// <summary>
    /// Owner of a list (elements, enum values) that is told when the list's validity changes.
    /// </summary>
    internal interface IValidatedParent
    {
        void ChildValidityChanged();
    }
}
