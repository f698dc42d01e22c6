using System;
using LanriLio;

/// <summary>Base of the power state class hierarchy.</summary>
internal abstract class PowerState {
    /// <summary>
    /// Holds the 'mode' enumeration for this state.
    /// </summary>
    public abstract ModeProfileId Mode { get; }

    /// <summary>
    /// Every concrete state shown returns true.
    /// </summary>
    public abstract bool IsEnabled { get; }

    /// <summary>
    /// May be InfiniteTimeSpan, so consumers must not do arithmetic on it without checking.
    /// </summary>
    public abstract TimeSpan PrimaryInterval { get; }

    public abstract PowerStateKind Kind { get; }

    public abstract TimeSpan SecondaryInterval { get; }

    public abstract TimeSpan TertiaryInterval { get; }

    public abstract PollingMode PollMode { get; }

    public abstract TimeSpan MinimumInterval { get; }

    public abstract TimeSpan MaximumInterval { get; }

    public abstract TimeSpan ReconnectInterval { get; }

    /// <summary>Emergency alerts closer together than this are dropped.</summary>
    public virtual TimeSpan EmergencyReportRate => MinimumInterval;

    /// <summary>Range changes are reported at most this often.</summary>
    public virtual TimeSpan MinRangeReportInterval => MinimumInterval;

    /// <summary>
    /// Declared in rising order of activity; the numeric values follow declaration order, so
    /// inserting a member shifts them.
    /// </summary>
    public enum PowerStateKind {
        Off,
        Booting,
        Standby,
        Passive,
        Active,
    }

    /// <summary>
    /// Continuous pairs with zero min and max intervals in ActiveState.
    /// </summary>
    public enum PollingMode {
        Disabled,
        Periodic,
        Continuous,
    }
}
