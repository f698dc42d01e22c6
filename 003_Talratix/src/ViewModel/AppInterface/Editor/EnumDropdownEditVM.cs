/*
 * Previews an enum dropdown widget by listing the action's enum constants in Values and showing
 * the first one as the current Value. It listens to the constants collection and rebuilds the list
 * on every change, so the preview tracks edits to the constraint. When there are no constants, a
 * single localised placeholder is listed and selected instead. Text size is the only text setting
 * stored in the element; the other text members accept writes and discard them.
 */
using System;
using System.Collections.ObjectModel;
using Talratix.Model;
using Talratix.ViewModel;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class EnumDropdownEditVM : WidgetEditVM, IEnumDropdown
    {
        public override string FriendlyTypeName => WidgetInfo.Dropdown.DisplayName;
        public override string Description => WidgetInfo.Dropdown.Description;
        
        /// <summary>
        /// The shown value exists only in the view model and is never written to the element.
        /// </summary>
        public object Value
        {
            get { return value; }
            set
            {
                this.value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
        
        private object value;
        private EnumDropdownElementProperties CastElementProperties
        {
            get { return (EnumDropdownElementProperties) element.ElementProperties; }
        }
        
        public string TextLabel => "";
        public bool ShowText => false;
        public bool ShowTextColor => false;
        public bool ShowTextSize => true;
        public bool ShowTextWeight => false;
        /// <summary>
        /// Text, colour and weight are hidden for dropdowns, so setting them has no effect.
        /// </summary>
        public string Text { get => null; set { } }
        public string TextColor { get => null; set { } }
        public InterfaceElement.TextWeightType TextWeight { get => InterfaceElement.TextWeightType.Regular; set { } }
        public int TextSize { get => CastElementProperties.TextSize; set { CastElementProperties.TextSize = value; OnPropertyChanged(nameof(TextSize));} }
        public bool ShowTextAlignment => false;
        /// <summary>
        /// These alignments are plain view-model state and are not linked to the element.
        /// </summary>
        public InterfaceElement.VertTextAlignment VerticalTextAlignment { get; set; }
        public  InterfaceElement.HorizTextAlignment HorizontalTextAlignment { get; set; }
        
        protected override double MinHeight => 28;
        protected override double MinWidth => 52;

        public ObservableCollection<Object> Values { get; } = new ObservableCollection<object>();

        public EnumDropdownEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc)
            : base(element, action, positionValidationFunc)
        {
            // Any add, remove or reset of the constants rebuilds the list through the handler
            // below.
            Action.ValueConstraint.EnumConstants.CollectionChanged += EnumConstants_CollectionChanged;
            setupValues();
        }

        private void EnumConstants_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The list is cleared first so the rebuild does not append a second copy of every
            // entry.
            Values.Clear();
            setupValues();
        }

        private void setupValues()
        {
            // With no constants, the placeholder is both the only entry and the selected value, so
            // the dropdown still shows text.
            if (Action.ValueConstraint.EnumConstants.Count == 0)
            {
                Values.Add(I18N.String(I18N.LayoutEditorEmptyEnumPlaceholder));
                Value = I18N.String(I18N.LayoutEditorEmptyEnumPlaceholder);;
                return;
            }
            
            foreach (var v in Action.ValueConstraint.EnumConstants)
            {
                Values.Add(v);
            }
            // The first constant is selected after every rebuild, so constants ["Low", "High"]
            // give Value "Low", and any earlier choice is dropped.
            Value = Values[0];
        }

        public void HandleUpdate()
        {
        }

        /// <summary>
        /// Returns the empty-enum placeholder text, not a description of the widget.
        /// </summary>
        public override string ToString()
        {
            return I18N.String(I18N.LayoutEditorEmptyEnumPlaceholder);
        }
    }
}
