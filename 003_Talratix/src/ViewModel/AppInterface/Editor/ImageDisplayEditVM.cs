/*
 * Edits an image display widget with a 10 by 10 minimum size and no locked aspect ratio, showing
 * no image content while in the editor.
 */
using Talratix.Model;
using Talratix.ViewModel;
using System.Net.Http;
using Nito.AsyncEx;
using System.Runtime.CompilerServices;
using Nito.AsyncEx.Synchronous;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class ImageDisplayEditVM : WidgetEditVM, IImageDisplay
    {
        protected override double MinHeight => 10;
        protected override double MinWidth => 10;
        public override string FriendlyTypeName => WidgetInfo.ImageDisplay.DisplayName;
        public override string Description => WidgetInfo.ImageDisplay.Description;
        /// <summary>
        /// The editor always supplies an empty value, so no image is fetched or shown.
        /// </summary>
        public string Value => string.Empty;

        public ImageDisplayEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc)
            : base(element, action, positionValidationFunc)
        { }
    }
}
