namespace Talratix
{
    /// <summary>
    /// Outcome of Validation.ValidateSoftDeviceName: the validity and error text of the joined
    /// name and of its manufacturer and model parts.
    /// </summary>
    internal class SoftDeviceNameResult
    {
        public bool IsNameValid { get; set; } = true;
        public string NameError { get; set; }
        public bool IsManufacturerValid { get; set; } = true;
        public string ManufacturerError { get; set; }
        public bool IsModelValid { get; set; } = true;
        public string ModelError { get; set; }
    }
}
