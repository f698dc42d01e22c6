/*
 * Shows a read-only variable on a device detail card. The expanded area adds the update time and
 * either the value as text or, for an object variable, a list with one row per field. SetVariable
 * runs the base setup first and then adds its own bindings to the shared Bindings list.
 * BindViewHolder fills each list row from the view model's whole value, so every row picks out its
 * own field and updates when that value changes.
 */
using Android.Content;
using System.Text;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using System.Collections.Generic;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Newtonsoft.Json.Linq;
using System.Linq;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Fragments.DeviceDetail.Views
{
    /// <summary>
    /// Card for variables that can only be read; it never offers editors or buttons.
    /// </summary>
    class RPvarItemView : BasePvarItemView
    {
        /// <summary>
        /// Key under which each recycled row holder keeps its one title-and-value binding, so the
        /// old binding can be found and deleted before a new one is saved.
        /// </summary>
        private const string TitleValueKey = "titleValue";
        private readonly TextView _expandedValue;
        private readonly RecyclerView _expandedRecyclerView;
        private readonly TextView _expandedTimeStamp;
        
        public RPvarItemView(Context context) : base(context)
        {
            // Only the read-only stub is inflated, and this has to happen before the view lookups
            // below that depend on its layout.
            RVariableViewStub.Inflate();
            CommandViewStub.Hide();
            RwVariableViewStub.Hide();
            _expandedTimeStamp = FindViewById<TextView>(Resource.Id.timestamp_text_view); 
            _expandedValue = FindViewById<TextView>(Resource.Id.expanded_value_text_view);
            _expandedRecyclerView = FindViewById<RecyclerView>(Resource.Id.expanded_recyclerview);
            // The field list needs a layout manager before SetVariable sets any adapter; a default
            // LinearLayoutManager stacks the rows vertically.
            _expandedRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
        }

        /// <summary>
        /// The expanded card shows the value as the collapsed card does, or an object's fields one a
        /// line, and the update time.
        /// </summary>
        public override void SetVariable(VariableViewModel pvar, BaseSoftPanelViewModel softPanelViewModel, BaseFragment hostFragment, int position)
        {
            base.SetVariable(pvar, softPanelViewModel, hostFragment, position);
            // Added after the base bindings; the long timestamp is turned into display text each
            // time it changes.
            Bindings.Add(this.SetBinding(() => pvar.Timestamp).WhenSourceChanges(() => _expandedTimeStamp.Text = BindingHelpers.ConvertLongToTime(pvar.Timestamp)));
            // Object definitions get the field list; every other definition shows a single text
            // value.
            if (pvar.VariableDef is ObjectVarDef def)
            {
                _expandedValue.Hide();
                _expandedRecyclerView.Show();
                // The adapter runs over a list copy of the object's element pairs, each a field
                // key and its definition, so each row binds one field.
                _expandedRecyclerView.SetAdapter(def.elements.ToList().GetRecyclerAdapter(BindViewHolder, Resource.Layout.soft_panel_readonly_param_layout));
            }
            else
            {
                _expandedRecyclerView.Hide();
                _expandedValue.Show();
                // The collapsed value's binding was added first, so its text is the new value's.
                Bindings.Add(this.SetBinding(() => pvar.Value).WhenSourceChanges(() => _expandedValue.Text = CollapsedValue.Text));
            }
        }

        /// <summary>
        /// Fills one list row for one field: a title-and-value line bound to the view model's
        /// value, and a description line shown only when the field has one.
        /// </summary>
        void BindViewHolder(GalaSoft.MvvmLight.Helpers.CachingViewHolder holder, KeyValuePair<string, VariableDef> variable, int position)
        {
            var titleAndValue = holder.FindCachedViewById<TextView>(Resource.Id.title_and_value);
            var tooltip = holder.FindCachedViewById<TextView>(Resource.Id.desc);
            // The row reads the whole view model Value rather than the field. When Value is a
            // JObject, the field's key selects its entry; for example, name Temp, entry 21 and
            // unit C give Temp: 21 C.
            var binding = new Binding<object, string>(this.ViewModel, () => this.ViewModel.Value, titleAndValue, () => titleAndValue.Text)
                              .ConvertSourceToTarget(source =>
                              {
                                  if (source is JObject o)
                                  {
                                      var titleValueBuilder = new StringBuilder(o[variable.Key]?.ToString());
                                      if (!string.IsNullOrEmpty(variable.Value.Name))
                                      {
                                          // Space, then colon, then name are each inserted at
                                          // index 0, so they end up in reverse order as "Name:
                                          // value". A missing key gives an empty value part.
                                          titleValueBuilder.Insert(0, ' ');
                                          titleValueBuilder.Insert(0, ':');
                                          titleValueBuilder.Insert(0, variable.Value.Name);
                                      }
                                      if (!string.IsNullOrEmpty(variable.Value.Unit))
                                      {
                                          titleValueBuilder.Append(' ');
                                          titleValueBuilder.Append(variable.Value.Unit);
                                      }
                                      return titleValueBuilder.ToString();
                                  }
                                  else
                                  {
                                      // While the value is not a JObject, the row shows only the
                                      // field name.
                                      return variable.Value.Name;
                                  }
                              });
            // Rows are recycled, so the previous field's binding is deleted before this one is
            // saved under the same key.
            holder.DeleteBinding(TitleValueKey);
            holder.SaveBinding(TitleValueKey, binding);

            tooltip.SetTextOrHide(variable.Value.Desc);
        }
    }
}
