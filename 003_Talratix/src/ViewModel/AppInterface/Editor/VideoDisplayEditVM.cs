/*
 * Edits a video display widget with a 20 by 20 minimum size and no locked aspect ratio, showing no
 * video content while in the editor.
 */
using System;
using Talratix.Model;
using Talratix.ViewModel;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class VideoDisplayEditVM : WidgetEditVM, IVideoDisplay
    {
        protected override double MinHeight => 20;
        protected override double MinWidth => 20;
        public override string FriendlyTypeName => WidgetInfo.VideoDisplay.DisplayName;
        public override string Description => WidgetInfo.VideoDisplay.Description;
        /// <summary>
        /// The editor always reports an empty value, so nothing is played in the preview.
        /// </summary>
        public string Value => String.Empty;
        
        public VideoDisplayEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc)
            : base(element, action, positionValidationFunc)
        { }
    }
}
