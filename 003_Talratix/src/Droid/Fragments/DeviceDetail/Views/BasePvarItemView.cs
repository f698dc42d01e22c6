/*
 * Extends the expandable item to display one variable. SetVariable stores the variable view model
 * and runs the base SetData, which clears earlier bindings. It then fills the titles and
 * description and binds the timestamp and the value into the collapsed row. Object-typed variables
 * are shown with one line per element of their definition; other types are shown as the value text
 * followed by the unit.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Newtonsoft.Json.Linq;

namespace Talratix.Droid.Fragments.DeviceDetail.Views
{
    internal abstract class BasePvarItemView : BaseExpandableSoftPanelItemView
    {
        /// <summary>
        /// The variable bound by the most recent SetVariable call, kept for subclasses.
        /// </summary>
        protected VariableViewModel ViewModel { get; set; }

        protected BasePvarItemView(Context context) : base(context)
        {
        }

        /// <summary>
        /// SetData has to run first, because it detaches all bindings; any binding added here
        /// before that call would be dropped immediately.
        /// </summary>
        public virtual void SetVariable(VariableViewModel pvar, BaseSoftPanelViewModel softPanelViewModel, BaseFragment hostFragment, int position)
        {
            ViewModel = pvar;
            SetData(pvar, softPanelViewModel, hostFragment, position);

            CollapsedTitle.SetTextOrHide(pvar.VariableDef.Name);
            // Keeps the supporting-info text in step with the variable's timestamp, formatted by
            // ConvertLongToTime.
            Bindings.Add(this.SetBinding(() => pvar.Timestamp).WhenSourceChanges(() =>
            {
                CollapsedSupportingInfo.Text = BindingHelpers.ConvertLongToTime(pvar.Timestamp);
            }));

            ExpandedTitle.SetTextOrHide(pvar.VariableDef.Name);
            ExpandedDescription.SetTextOrHide(pvar.VariableDef.Desc);

            // For object variables the definition is cast to ObjectVarDef, so its element
            // definitions drive the text layout.
            if (pvar.VariableDef.Type == VarType.Object)
            {
                var def = (ObjectVarDef) pvar.VariableDef;
                var valueBinding = this.SetBinding(() => pvar.Value, CollapsedValue, () => CollapsedValue.Text)
                                  .ConvertSourceToTarget(source =>
                                   {
                                       // A value that is not a JObject, null included, sets the
                                       // collapsed value text to null.
                                       if (!(source is JObject jsonObject))
                                       {
                                           return null;
                                       }
                                       var valueStrBuilder = new StringBuilder();
                                       // Elements are written in the definition's enumeration
                                       // order, one per line, with no newline after the last key.
                                       // For example, elements x (unit m) and y (no unit) with
                                       // values 3 and 4 give "3 m", a newline, then "4". Last()
                                       // throws if the definition has no elements.
                                       var lastKey = def.elements.Last().Key;
                                       foreach (var elementDef in def.elements)
                                       {
                                           valueStrBuilder.Append(jsonObject[elementDef.Key]);
                                           if (!string.IsNullOrEmpty(elementDef.Value.Unit))
                                           {
                                               valueStrBuilder.Append(' ');
                                               valueStrBuilder.Append(elementDef.Value.Unit);
                                           }
                                           if (elementDef.Key != lastKey)
                                           {
                                               valueStrBuilder.Append('\n');
                                           }
                                       }
                                       return valueStrBuilder.ToString();
                                   });
                Bindings.Add(valueBinding);
            }
            else
            {
                var valueBinding = this.SetBinding(() => pvar.Value, CollapsedValue, () => CollapsedValue.Text)
                                  .ConvertSourceToTarget(source =>
                                   {
                                       // Any other value is shown through ToString with a space
                                       // and the unit appended; for example, 21.5 with unit V
                                       // becomes "21.5 V". A null or empty value is returned
                                       // unchanged, so a unit never appears on its own.
                                       var sourceStr = source?.ToString();
                                       if (!string.IsNullOrEmpty(sourceStr))
                                       {
                                           var valueStrBuilder = new StringBuilder(sourceStr);
                                           if (!string.IsNullOrEmpty(pvar.VariableDef.Unit))
                                           {
                                               valueStrBuilder.Append(' ');
                                               valueStrBuilder.Append(pvar.VariableDef.Unit);
                                           }
                                           return valueStrBuilder.ToString();
                                       }
                                       return sourceStr;
                                   });
                Bindings.Add(valueBinding);
            }
        }
    }
}
