/*
 * Gives the Passive mode profile its fixed timings: periodic polling, 30-second secondary and
 * 15-second tertiary intervals and a 30-second reconnect interval.
 */
using System;
using LanriLio;

/// <summary>Enables mode-dependent behavior when the system is Passive.</summary>
internal class PassiveState : PowerState
{
    public override ModeProfileId Mode
    {
        get { return (ModeProfileId.Passive); }
    }

    public override bool IsEnabled
    {
        get { return (true); }
    }

    /// <summary>
    /// InfiniteTimeSpan is -1 millisecond, the value System.Threading timers and waits treat as no
    /// limit or never firing.
    /// </summary>
    public override TimeSpan PrimaryInterval
    {
        get { return (System.Threading.Timeout.InfiniteTimeSpan); }
    }

    public override PowerStateKind Kind
    {
        get { return (PowerStateKind.Passive); }
    }

    public override TimeSpan SecondaryInterval
    {
        get { return (TimeSpan.FromSeconds(30)); }
    }

    public override TimeSpan TertiaryInterval
    {
        get { return (TimeSpan.FromSeconds(15)); }
    }

    public override PollingMode PollMode
    {
        get { return (PollingMode.Periodic); }
    }

    /// <summary>
    /// The inherited EmergencyReportRate and MinRangeReportInterval default to this value, so both
    /// are 30 seconds here.
    /// </summary>
    public override TimeSpan MinimumInterval
    {
        get { return (TimeSpan.FromSeconds(30)); }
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
