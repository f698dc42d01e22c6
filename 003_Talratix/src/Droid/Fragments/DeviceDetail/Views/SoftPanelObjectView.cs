/*
 * Edits an object-valued parameter as a dictionary from field name to value, shown as a list of
 * child parameter views. The Value setter takes an ObservableDictionary as it is or copies a
 * JObject's properties into a new one. BindParamViewHolder gives each list row a two-way binding
 * between one dictionary entry and the child view's value. It also adds a binding that picks that
 * field's error message.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Model;
using GalaSoft.MvvmLight.Helpers;

using Android.Widget;
using Newtonsoft.Json.Linq;

namespace Talratix.Droid.Fragments.DeviceDetail.Views
{
	class SoftPanelObjectView : BaseSoftPanelParamView
	{
		const string ValueBindingKey = "valueBinding";
		const string ErrorMessageBindingKey = "errorMessageBinding";

		RecyclerView _recyclerView;
		ObservableDictionary<string, object> _value;

		BaseFragment _hostFragment;

		public override object Value
		{
			get => _value;
			// Any other value, null included, is ignored, and the stored dictionary stays
			// unchanged with no notification. JObject entries are stored as the JTokens that
			// GetValue returns.
			set
			{
				var valueDict = value as ObservableDictionary<string, object>;
				if (valueDict == null)
				{
					var jvalueDict = value as JObject;
					if (jvalueDict != null)
					{
						valueDict = new ObservableDictionary<string, object>();
						foreach (var kvp in jvalueDict.Properties())
						{
							valueDict.Add(new KeyValuePair<string, object>(kvp.Name, jvalueDict.GetValue(kvp.Name)));
						}
					}
				}

				if (valueDict != null)
				{
					_value = valueDict;
					OnPropertyChanged("Value");
				}
			}
		}

		public ObservableDictionary<string, object> ValueDict => (Value as ObservableDictionary<string, object>);

		public SoftPanelObjectView(Context context) : base(context)
		{
			Initialize();
		}

		public SoftPanelObjectView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		private void Initialize()
		{
			LayoutInflater.FromContext(Context).Inflate(Resource.Layout.soft_panel_object_view, this, true);
			TitleTextView = FindViewById<TextView>(Resource.Id.soft_panel_view_title_textview);
			DescriptionTextView = FindViewById<TextView>(Resource.Id.soft_panel_view_description_textview);
			_recyclerView = FindViewById<RecyclerView>(Resource.Id.parameters_recycler_view);

			_recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
		}

		/// <summary>
		/// Recycled holders drop their earlier bindings first, so a row does not keep writing to
		/// the key it showed before. Nested object views are rejected with an exception.
		/// </summary>
		private void BindParamViewHolder(GalaSoft.MvvmLight.Helpers.CachingViewHolder viewHolder, KeyValuePair<string, VariableDef> paramKeyValuePair, int position)
		{
			viewHolder.DeleteBinding(ValueBindingKey);
			viewHolder.DeleteBinding(ErrorMessageBindingKey);

			var paramView = viewHolder.ItemView as BaseSoftPanelParamView;
			if (paramView != null && !(paramView is SoftPanelObjectView))
			{
				paramView.SetData(paramKeyValuePair.Value, true, ValueDict?[paramKeyValuePair.Key], _hostFragment);
				// Toward the child, the entry for this key is passed as a string. Back from the
				// child, the new value is written into the dictionary and the same dictionary is
				// returned as Value.
				var binding = new Binding<object, object>(this, () => this.Value, paramView, () => paramView.Value, BindingMode.TwoWay)
				.ConvertSourceToTarget(o => (o as ObservableDictionary<string, object>)?[paramKeyValuePair.Key]?.ToString())
				.ConvertTargetToSource(o => { ValueDict[paramKeyValuePair.Key] = o; return Value; });
				viewHolder.SaveBinding(ValueBindingKey, binding);

				// The error message is expected to be a string dictionary keyed like the values;
				// any other type gives the child a null message.
				binding = new Binding<object, object>(this, () => this.ErrorMessage, paramView, () => paramView.ErrorMessage, BindingMode.Default)
				.ConvertSourceToTarget(source => (source as ObservableDictionary<string, string>)?[paramKeyValuePair.Key]);
				viewHolder.SaveBinding(ErrorMessageBindingKey, binding);
			}
			else
			{
				throw new ArgumentException("RecyclerViews of params do not support types other than number, string, and enum (no objects).");
			}
		}

		/// <summary>
		/// Every defined field gets an empty string, so the result has exactly the keys of the
		/// definition.
		/// </summary>
		private ObservableDictionary<string, object> CreateBlankValueDictionary(Dictionary<string, VariableDef> elements)
		{
			ObservableDictionary<string, object> result = new ObservableDictionary<string, object>();
			foreach (var kvp in elements)
			{
				result.Add(kvp.Key, string.Empty);
			}

			return result;
		}
	}
}
