/*
 * Base class for the editable parameter controls listed inside a command card, plus static helpers
 * used by the recycler adapter that lists them. Subclasses expose the edited value through the
 * abstract Value property. ErrorMessage raises PropertyChanged so that a binding can push
 * validation text into the view. The helpers map a VariableDef to an item view type (Enum when
 * TypeEnum is set, otherwise by VarType) and create the matching number, string or enum view;
 * object parameters are rejected with ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Annotations;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.DeviceDetail.Views
{
    internal abstract class BaseSoftPanelParamView : FrameLayout, INotifyPropertyChanged, IBoundView
    {
        /// <summary>
        /// Subclasses must assign these before SetData is called, because SetTitleAndDescription
        /// writes to them directly.
        /// </summary>
        protected TextView TitleTextView;
        protected TextView DescriptionTextView;

        private object _errorMessage;

        public abstract object Value { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged, named after this property, on every set, even when the same
        /// value is assigned again.
        /// </summary>
        public object ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bindings owned by this view, cleared by SetData, by DisposeAndClearBindings and by the
        /// finalizer.
        /// </summary>
        protected readonly List<Binding> Bindings = new List<Binding>();

        protected BaseSoftPanelParamView(Context context) : base(context)
        {
        }

        protected BaseSoftPanelParamView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Detaches any bindings still held when the view is finalized.
        /// </summary>
        ~BaseSoftPanelParamView()
        {
            BindingHelpers.DetatchAndClear(Bindings);
        }

        /// <summary>
        /// Setup for a reused view: it drops the previous bindings, registers with the host
        /// fragment and applies the title and description. The base version does not read
        /// initialValue; overrides receive it.
        /// </summary>
        public virtual void SetData(VariableDef varDef, bool shouldShowTitleAndDescription, object initialValue, BaseFragment hostFragment)
        {
            BindingHelpers.DetatchAndClear(Bindings);
            hostFragment.AddBoundView(this);
            SetTitleAndDescription(varDef, shouldShowTitleAndDescription);
        }

        /// <summary>
        /// When the title is not to be shown, the description is hidden as well, whatever its text.
        /// </summary>
        protected void SetTitleAndDescription(VariableDef def, bool shouldShowTitle)
        {
            if (shouldShowTitle)
            {
                TitleTextView.SetTextOrHide(def.Name);
                DescriptionTextView.SetTextOrHide(def.Desc);
            }
            else
            {
                TitleTextView.Visibility = ViewStates.Gone;
                DescriptionTextView.Visibility = ViewStates.Gone;
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public static BaseSoftPanelParamView CreateParamView(ViewGroup parent, int viewType)
        {
            BaseSoftPanelParamView paramView;
            // viewType is the int produced by GetParamItemViewType, cast back to the enum; Object
            // or any unknown value throws.
            switch ((ItemVariableType) viewType)
            {
                case ItemVariableType.Number:
                    paramView = new SoftPanelNumberView(parent.Context);
                    break;
                case ItemVariableType.String:
                    paramView = new SoftPanelStringView(parent.Context);
                    break;
                case ItemVariableType.Enum:
                    paramView = new SoftPanelEnumView(parent.Context);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewType), viewType, "Only number, integer, string, and enum are supported in RecyclerViews.");
            }
            // Full width and content height, so the parameter rows stack down the list.
            paramView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            return paramView;
        }

        public static CachingViewHolder CreateParamViewHolder(ViewGroup parent, int viewType)
        {
            return new CachingViewHolder(CreateParamView(parent, viewType));
        }

        /// <summary>
        /// Returns the enum's int value; for example, Enum gives 2, which CreateParamView casts
        /// back to choose the view.
        /// </summary>
        public static int GetParamItemViewType(int position, KeyValuePair<string, VariableDef> itemKeyValuePair)
        {
            var type = GetItemVariableType(itemKeyValuePair.Value);
            if (type == ItemVariableType.Object)
            {
                throw new ArgumentOutOfRangeException(nameof(itemKeyValuePair), type, "Object types not supported in RecyclerViews");
            }
            return (int) type;
        }

        public static ItemVariableType GetItemVariableType(VariableDef def)
        {
            // TypeEnum is checked before Type, so any definition with allowed values, an integer
            // one included, gets the enum view.
            if (def.TypeEnum != null)
            {
                return ItemVariableType.Enum;
            }

            switch (def.Type)
            {
                // Integer and Number both map to the number view.
                case VarType.Integer:
                    return ItemVariableType.Number;
                case VarType.Number:
                    return ItemVariableType.Number;
                case VarType.String:
                    return ItemVariableType.String;
                case VarType.Object:
                    return ItemVariableType.Object;
                default:
                    throw new ArgumentOutOfRangeException(nameof(def), "The type of VariableDef supplied does not correspond to a variable type.");
            }
        }

        /// <summary>
        /// The declaration order sets the ints 0 to 3 that are used as recycler view types, so
        /// reordering the members changes which view each type gets.
        /// </summary>
        public enum ItemVariableType
        {
            Number,
            String,
            Enum,
            Object
        }

        /// <summary>
        /// Does the same cleanup as the start of SetData, without registering again.
        /// </summary>
        public void DisposeAndClearBindings()
        {
            BindingHelpers.DetatchAndClear(Bindings);
        }

        /// <summary>
        /// Identifies the view instance by its hash code.
        /// </summary>
        public int GetUniqueId() => GetHashCode();
    }
}
