/*
 * Image display view model that exposes the data value's string form as Value and notifies
 * bindings whenever the data value updates.
 */
namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    class ImageDisplayVM : WidgetVM, IImageDisplay
    {

        public string Value { get {
                // Read from DataValue on every access, with nothing cached here.
                return DataValue.StringValue;
            } }

        public ImageDisplayVM(Model.InterfaceElement element, Model.Mapper mapper) : base(element, mapper)
        {
        }

        protected override void HandleValueUpdated()
        {
            OnPropertyChanged(nameof(Value));
        }
    }
}
