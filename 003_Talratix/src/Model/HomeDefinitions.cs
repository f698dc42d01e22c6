/*
 * Builds service definitions for a soft panel from JSON. Each service reads its pVars through
 * VarDefFactory and its cmds as CommandDef objects. It keeps them in dictionaries keyed by name
 * and also in one list sorted by AscendingSorter. A service counts as advanced only when none of
 * its variables or commands is non-advanced. Equality compares both dictionaries entry by entry,
 * together with the name and description.
 */
namespace Talratix.Model {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using Newtonsoft.Json.Linq;
  using Serilog;

  internal abstract class BaseSoftPanelDef {
    public Dictionary<string, BaseServiceDef> services;
  }

  internal abstract class BaseServiceDef : BaseSoftPanelElement {
    public abstract bool VisibleInPanel { get; }

    public Dictionary<string, VariableDef> Pvars { get; }
    public Dictionary<string, CommandDef> Cmds { get; }
    public List<BaseSoftPanelElement> SortedElements { get; }

    public BaseServiceDef(JObject serviceDef, string name) : base(serviceDef, name, "") {
      SortedElements = new List<BaseSoftPanelElement>();
      Desc = serviceDef.StringOrEmpty("desc");
      var pvarsJson = (JObject)serviceDef["pVars"];
      // setup pvars
      Pvars = new Dictionary<string, VariableDef>();
      // A service with no pVars and no cmds, or one whose pVars all fail to build, stays advanced.
      var advanced = true; // set to false if any pVar or command is not advanced
      if (pvarsJson != null) {
        foreach (var pvar in pvarsJson) {
          var pvarName = pvar.Key;
          // Each pVar entry is read through its type field. When the factory returns null, that
          // variable is dropped from both Pvars and SortedElements.
          var pvarDef = VarDefFactory.CreateVariableDef(pvar.Value["type"].ToObject<string>(), (JObject)pvar.Value, pvar.Key, Name);
          if (pvarDef != null) {
            Pvars.Add(pvarName, pvarDef);
            SortedElements.Add(pvarDef);
            if (!pvarDef.Advanced) {
              advanced = false;
            }
          }
        }
      }
      // setup commands
      var cmdsJson = (JObject)serviceDef["cmds"];
      Cmds = new Dictionary<string, CommandDef>();
      if (cmdsJson != null) {
        foreach (var cmd in cmdsJson) {
          var cmdDef = new CommandDef((JObject)cmd.Value, cmd.Key, Name);
          Cmds.Add(cmd.Key, cmdDef);
          SortedElements.Add(cmdDef);
          if (!cmdDef.Advanced) {
            advanced = false;
          }
        }
      }
      // Sorting runs after both loops, so variables and commands are ordered together in one list.
      SortedElements.Sort(new AscendingSorter());
      Advanced = advanced;
    }

    /// <summary>
    /// Dictionary order does not matter. The sizes must match, then every key here must exist in
    /// the other service with an equal value. SortedElements and Advanced take no part in the
    /// comparison.
    /// </summary>
    public override bool Equals(object obj) {
      var def = obj as BaseServiceDef;
      if (def != null) {
        if (def.Pvars.Count != Pvars.Count) {
          return false;
        }

        foreach (var item in Pvars) {
          if (!def.Pvars.ContainsKey(item.Key) || !item.Value.Equals(def.Pvars[item.Key])) {
            return false;
          }
        }

        if (def.Cmds.Count != Cmds.Count) {
          return false;
        }

        foreach (var item in Cmds) {
          if (!def.Cmds.ContainsKey(item.Key) || !item.Value.Equals(def.Cmds[item.Key])) {
            return false;
          }
        }

        if (Name == def.Name && Desc == def.Desc) {
          return true;
        }
      }

      return false;
    }

    public override int GetHashCode() {
      // The hash uses only the dictionary sizes, name and description, so two services that
      // compare equal always hash the same.
      return ((((17 * 29) + Pvars.Count) * 29 + Cmds.Count) * 29 + Name.GetHashCode()) * 29 + Desc.GetHashCode();
    }
  }
}
