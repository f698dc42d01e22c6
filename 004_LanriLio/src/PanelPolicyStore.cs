/*
 * Decides, per panel and per variable group, whether an update event should be acted on, using an
 * enable flag and a minimum interval measured on a stopwatch started at construction. The
 * constructor registers every group found in the input with one shared, disabled default policy.
 * ApplyUpdate later replaces those entries with private copies that hold the requested settings.
 * ShouldRefresh reads them and records the time of each event it accepts.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using LanriLio;
using Newtonsoft.Json.Linq;

class PanelPolicyStore
{
    private Dictionary<string, Dictionary<string, HwPanelPVarPolicy>> settings;
    private Stopwatch stopwatch;

    /// <summary>
    /// Every group shares this one instance until it is first updated, so it must never be changed
    /// directly; _Check clones it before applying any change.
    /// </summary>
    private static HwPanelPVarPolicy defaultUpdatePolicy = new HwPanelPVarPolicy
    {
        Enable = false,
        IntervalMs = 0,
    };

    public PanelPolicyStore(JObject hws)
    {
        this.settings = new Dictionary<string, Dictionary<string, HwPanelPVarPolicy>>();
        this.stopwatch = new Stopwatch();
        this.stopwatch.Start();

        // Panels whose entry has no object under the policy key are skipped, so later lookups for
        // them throw KeyNotFoundException.
        foreach (var hw in hws)
        {
            if (null == hw.Value[ResourceStrings.Get(23208)]
                || hw.Value[ResourceStrings.Get(23208)].Type != JTokenType.Object)
            {
                continue;
            }
            this.settings[hw.Key] = new Dictionary<string, HwPanelPVarPolicy>();
            foreach (var pvarGroup in (JObject)hw.Value[ResourceStrings.Get(23208)])
            {
                this.settings[hw.Key][pvarGroup.Key] = defaultUpdatePolicy;
            }
        }
    }

    /// <summary>UpdateCache 有効判定 / record し直し契機判定</summary>
    /// <returns>UpdateCache 有効時 true</returns>
    public bool ShouldRefresh(PanelPVarUpdateEvent ucp)
    {
        HwPanelPVarPolicy targetCache;
        if (!this.settings.TryGetValue(ucp.PanelId, out var targetHw))
        {
            throw new KeyNotFoundException(ResourceStrings.Get(23250) + ucp.PanelId + ResourceStrings.Get(23256));
        }
        if (!targetHw.TryGetValue(ucp.PVarName, out targetCache))
        {
            throw new KeyNotFoundException(ResourceStrings.Get(23057) + ucp.PVarName + ResourceStrings.Get(23070) + ucp.PanelId + ResourceStrings.Get(12124));
        }

        var now = this.stopwatch.ElapsedMilliseconds;
        // An interval of 0 accepts every event while enabled; otherwise the gap must strictly
        // exceed it, e.g. IntervalMs 100 with a last update at 1000 rejects now=1100 but accepts
        // now=1101.
        if (true == targetCache.Enable
            && (0 == targetCache.IntervalMs
                || (now - targetCache.GetLastUpdateMs()) > targetCache.IntervalMs))
        {
            // Only accepted events move the timestamp, so rejected events never push back the next
            // acceptance.
            targetCache.SetLastUpdateMs(now);
            return true;
        }
        return false;
    }

    /// <summary>既知値取得要求対象判定</summary>
    public void ApplyUpdate(UpdatePanelPVarPolicyCommand upp)
    {
        Dictionary<string, HwPanelPVarPolicy> targetHw;
        // A null panel id applies the policy to every group of every panel.
        if (null == upp.HwPanelId)
        {
            foreach (var groupPair in this.settings)
            {
                var hwType = groupPair.Key;
                foreach (var group in groupPair.Value.Keys.ToArray())
                {
                    this._Check(hwType, group, upp.Policy);
                }
            }
            return;
        }
        if (!this.settings.TryGetValue(upp.HwPanelId, out targetHw))
        {
            throw new KeyNotFoundException(ResourceStrings.Get(23250) + upp.HwPanelId + ResourceStrings.Get(23256));
        }
        if (null == upp.PVarNames || 0 == upp.PVarNames.Length)
        {
            // The keys are copied first because _Check writes back into this same dictionary while
            // the loop runs.
            var groups = targetHw.Keys.ToArray();
            foreach (var group in groups)
            {
                this._Check(upp.HwPanelId, group, upp.Policy);
            }
        }
        else
        {
            // All names are checked before any policy is changed, so one unknown name leaves every
            // policy as it was.
            foreach (var group in upp.PVarNames)
            {
                if (false == targetHw.ContainsKey(group))
                {
                    throw new KeyNotFoundException(string.Format(ResourceStrings.Get(23241), group, upp.PVarNames));
                }
            }
            foreach (var group in upp.PVarNames)
            {
                this._Check(upp.HwPanelId, group, upp.Policy);
            }
        }
    }

    private void _Check(string hwType, string group, HwPanelPVarPolicy newPolicy)
    {
        var target = this.settings[hwType][group];
        // A reference comparison finds the shared default; swapping in a clone keeps every other
        // group on the disabled default.
        if (target == defaultUpdatePolicy)
        {
            target = (HwPanelPVarPolicy)defaultUpdatePolicy.Clone();
            this.settings[hwType][group] = target;
        }
        // Only the fields set on the new policy are applied, and unset fields keep their current
        // values.
        if (newPolicy.Enable.HasValue)
        {
            target.Enable = newPolicy.Enable.Value;
        }
        if (newPolicy.IntervalMs.HasValue)
        {
            target.IntervalMs = newPolicy.IntervalMs.Value;
            target.ResetLastUpdateMs();
        }
    }
}
