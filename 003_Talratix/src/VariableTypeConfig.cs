namespace Talratix
{
    /// <summary>
    /// Which editor fields a device-definition variable type shows.
    /// </summary>
    internal class VariableTypeConfig
    {
        public bool showEnum;
        public bool showMinMax;
        public bool showMinMaxLen;
        public bool showUnit;
        public bool showElements;
        public bool showAccess;
    }
}
