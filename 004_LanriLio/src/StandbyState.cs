/*
 * Gives the Standby mode profile its fixed timings: periodic polling, a 30-minute secondary and
 * 10-second tertiary interval and a 30-second reconnect interval.
 */
using System;
using LanriLio;

/// <summary>Enables mode-dependent behavior when the system is in Standby.</summary>
internal class StandbyState : PowerState
{
    public override ModeProfileId Mode
    {
        get { return (ModeProfileId.Standby); }
    }

    public override bool IsEnabled
    {
        get { return (true); }
    }

    /// <summary>
    /// Same infinite value as PassiveState: -1 millisecond, which System.Threading timers and waits
    /// treat as no limit.
    /// </summary>
    public override TimeSpan PrimaryInterval
    {
        get { return (System.Threading.Timeout.InfiniteTimeSpan); }
    }

    public override PowerStateKind Kind
    {
        get { return (PowerStateKind.Standby); }
    }

    public override TimeSpan SecondaryInterval
    {
        get { return (TimeSpan.FromMinutes(30)); }
    }

    public override TimeSpan TertiaryInterval
    {
        get { return (TimeSpan.FromSeconds(10)); }
    }

    public override PollingMode PollMode
    {
        get { return (PollingMode.Periodic); }
    }

    /// <summary>
    /// The inherited EmergencyReportRate and MinRangeReportInterval default to this, making both 30
    /// minutes in Standby.
    /// </summary>
    public override TimeSpan MinimumInterval
    {
        get { return (TimeSpan.FromMinutes(30)); }
    }

    public override TimeSpan MaximumInterval
    {
        get { return (TimeSpan.FromSeconds(10)); }
    }

    public override TimeSpan ReconnectInterval
    {
        get { return (TimeSpan.FromSeconds(30)); }
    }
}
