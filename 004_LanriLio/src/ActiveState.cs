/*
 * Gives the Active mode profile its fixed timings: a 15-minute primary interval, 5-minute
 * secondary and tertiary intervals, continuous polling and a 30-second reconnect interval. Every
 * value is a constant, so each read returns the same result.
 */
using System;
using LanriLio;

/// <summary>Enables mode-dependent behavior when the system is Active.</summary>
internal class ActiveState : PowerState
{
    public override ModeProfileId Mode
    {
        get { return (ModeProfileId.Active); }
    }

    public override bool IsEnabled
    {
        get { return (true); }
    }

    public override TimeSpan PrimaryInterval
    {
        get { return (TimeSpan.FromMinutes(15)); }
    }

    public override PowerStateKind Kind
    {
        get { return (PowerStateKind.Active); }
    }

    public override TimeSpan SecondaryInterval
    {
        get { return (TimeSpan.FromMinutes(5)); }
    }

    public override TimeSpan TertiaryInterval
    {
        get { return (TimeSpan.FromMinutes(5)); }
    }

    public override PollingMode PollMode
    {
        get { return (PollingMode.Continuous); }
    }

    /// <summary>
    /// Zero here also makes the inherited EmergencyReportRate and MinRangeReportInterval zero, as
    /// both default to this value.
    /// </summary>
    public override TimeSpan MinimumInterval
    {
        get { return (TimeSpan.Zero); }
    }

    public override TimeSpan MaximumInterval
    {
        get { return (TimeSpan.Zero); }
    }

    public override TimeSpan ReconnectInterval
    {
        get { return (TimeSpan.FromSeconds(30)); }
    }
}
