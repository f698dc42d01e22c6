using Talratix.Message;
using System.Collections.Generic;

namespace Talratix
{
  /// <summary>
  /// List of all home app and device names, to check if some can be reused.
  /// </summary>
  /// <remarks>
  /// Only compares against gateway app and device names,
  /// not the list of apps in localhost on the device ("AppList").
  /// </remarks>
  class HomeNameSet
  {
    /// <summary>
    /// Name sets snapshot the model at the last Rebuild; call Rebuild after apps or devices change.
    /// </summary>
    private DataModel model;
    private HashSet<string> homeApps = new HashSet<string>();
    private HashSet<string> homeDevices = new HashSet<string>();
    private HashSet<string> studioSoftDevices = new HashSet<string>();

    public HomeNameSet(DataModel model)
    {
      this.model = model;
      Rebuild();
    }

    public void Rebuild()
    {
      homeApps.Clear();
      homeDevices.Clear();
      studioSoftDevices.Clear();

      foreach (Model.HomeApp app in model.GetHomeAppList())
      {
        // Only the current user's apps and devices block a name, while soft devices block it
        // regardless of owner.
        if (app.Owner.Username == AppContext.CurrentUserUsername)
        {
          // Names are stored reduced so lookups compare reduced forms on both sides.
          homeApps.Add(Validation.ReducedName(app.Name));
        }
      }
      foreach (Model.HomeDevice device in model.GetHomeDeviceList())
      {
        if (device.Owner.Username == AppContext.CurrentUserUsername)
        {
          homeDevices.Add(Validation.ReducedName(device.Name));
        }
      }
      foreach (Model.StudioSoftDevice device in model.GetStudioSoftDeviceList())
      {
        studioSoftDevices.Add(Validation.ReducedName(device.Name));
      }
    }

    /// <summary>
    /// Checks if <c>name</c> can be reused.
    /// </summary>
    /// <returns>
    /// null if the <c>name</c> can be reused, a validation message otherwise.
    /// </returns>
    public string CheckName(string name, string originalName)
    {
      if (string.IsNullOrWhiteSpace(name))
      {
        return I18N.String(I18N.ValidationNameNotEmpty);
      }

      // allow matching own name
      if (originalName != null && Validation.IsSameName(name, originalName))
      {
        return null;
      }

      // other checks require reduced names
      name = Validation.ReducedName(name);

      // Apps are checked before devices, so a name taken by both reports the app message.
      if (homeApps.Contains(name))
      {
        return I18N.String(I18N.ValidationNameTakenByApp);
      }
      if (homeDevices.Contains(name))
      {
        return I18N.String(I18N.ValidationNameTakenByDevice);
      }
      if (studioSoftDevices.Contains(name))
      {
        return I18N.String(I18N.ValidationNameTakenBySoftDevice);
      }
      return null;
    }

    /// <summary>
    /// Checks if any HomeApp, HomeDevice or StudioSoftDevice exists with <c>name</c>.
    /// </summary>
    /// <returns>
    /// true if <c>name</c> is used by an app or device, false otherwise.
    /// </returns>
    public bool Contains(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
      {
        // Blank names count as unused here, while CheckName rejects them.
        return false;
      }
      name = Validation.ReducedName(name);
      if (homeApps.Contains(name))
      {
        return true;
      }
      if (homeDevices.Contains(name))
      {
        return true;
      }
      if (studioSoftDevices.Contains(name))
      {
        return true;
      }
      return false;
    }
  }
}
