/*
 * Vertical list of editable config variables for a device. Initialize turns each VariableViewModel
 * into a value holder and a matching edit view, links the two with bindings and puts a divider
 * between consecutive rows. The holders are exposed through Holders.
 */
namespace Talratix.Droid.Views
{
  using System.Collections.Generic;
  using System.Linq;
  using Android.Content;
  using Android.Runtime;
  using Android.Util;
  using Android.Views;
  using Android.Widget;
  using Common;
  using Fragments.Common.Abstract;
  using Fragments.DeviceDetail;
  using Fragments.DeviceDetail.Views;
  using GalaSoft.MvvmLight.Helpers;
  using Model;
  using ViewModel;

  internal class DeviceConfigVarsView : LinearLayout, IBoundView
  {
    public List<VariableHolder> Holders { get; private set; }

    private readonly List<Binding> _bindings = new List<Binding>();

    public DeviceConfigVarsView(Context context, IAttributeSet attrs) : base(context, attrs)
    {
    }

    public void Initialize(IEnumerable<VariableViewModel> configs, BaseFragment hostFragment)
    {
      var inflater = LayoutInflater.From(Context);

      hostFragment.AddBoundView(this);

      Holders = new List<VariableHolder>();

      // configs is enumerated twice, once for this count and once in the loop, so it must yield
      // the same items both times.
      var totalCount = configs.Count();
      var currentCount = 0;

      foreach (var config in configs)
      {
        VariableHolder holder;
        // Object variables get an ObjectVariableHolder and all other types get a
        // FlatVariableHolder. The same test picks the view class in CreateConfigurablePvar.
        if (config.VariableDef.Type == VarType.Object)
        {
          holder = new ObjectVariableHolder(config);
        }
        else
        {
          holder = new FlatVariableHolder(config);
        }

        holder.ParseObject(config.Value, config.Timestamp);

        var viewForDef = CreateConfigurablePvar(inflater, this, config.VariableDef, holder, hostFragment);
        viewForDef.Visibility = ViewStates.Visible;

        AddView(viewForDef);
        Holders.Add(holder);

        ++currentCount;
        // Dividers go only between rows. With 3 configs, currentCount is 1 and then 2, both below
        // the total, so 2 dividers are added and none follows the last row.
        if (currentCount < totalCount)
        {
          var divider = new View(Context);
          divider.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.FillParent, (int)Resources.GetDimension(Resource.Dimension.config_var_divider));
          AddView(divider);
        }
      }
    }

    private Android.Views.View CreateConfigurablePvar(LayoutInflater inflater, ViewGroup root, VariableDef def, VariableHolder holder, BaseFragment hostFragment)
    {
      // With attachToRoot false, the wrapper is only created here, and the caller adds it through
      // AddView.
      var result = (FrameLayout)inflater.Inflate(Resource.Layout.view_softpanel_item, root, false);

      BaseSoftPanelParamView view;
      if (def.Type == VarType.Object)
      {
        view = new SoftPanelObjectView(Context);
      }
      else
      {
        var paramViewType = BaseSoftPanelParamView.GetParamItemViewType(0, new KeyValuePair<string, VariableDef>(def.Name, def));
        view = BaseSoftPanelParamView.CreateParamView(root, paramViewType);
      }

      view.SetData(def, true, holder.Value, hostFragment);

      // Changes to the view's Value are copied into holder.Value, and the identity converter
      // passes the object through unchanged.
      var b = new Binding<object, object>(view,
               () => view.Value,
               holder, () => holder.Value)
        .ConvertSourceToTarget(o => o);

      _bindings.Add(b);
      // Error messages flow the other way, from holder to view, each time the holder's
      // ErrorMessage changes.
      _bindings.Add(new Binding<object, object>(holder, () => holder.ErrorMessage)
        .WhenSourceChanges(() => { view.ErrorMessage = holder.ErrorMessage; }));

      result.AddView(view);
      return result;
    }


    public void DisposeAndClearBindings()
    {
      _bindings.DetatchAndClear();
    }

    public int GetUniqueId()
    {
      return GetHashCode();
    }
  }
}
