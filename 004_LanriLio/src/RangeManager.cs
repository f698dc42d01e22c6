/*
 * Tracks a device's current signal range separately from the last range reported, and decides when
 * a new value should be reported. SetRange only records the current range. GetRangeToReport
 * applies the rules and, when it reports, copies the current range into the reported one and
 * stamps the time.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Bridge.DeviceRegistry;

class RangeManager {
    private RegistryDevice.Range internalRange {get; set;}
    private RegistryDevice.Range toReport {get; set;}
    /// <summary>
    /// Starts at MinValue, so with a finite report interval the first check always reports, even
    /// while the range is still Unknown.
    /// </summary>
    private DateTime lastChanged {get; set;} = DateTime.MinValue;

    public RegistryDevice.Range SignalRange {
        get { return this.internalRange; }
        private set { this.internalRange = value; }
    }

    public RegistryDevice.Range ToReport {
        get { return this.toReport; }
        private set { this.toReport = value; }
    }

    public DateTime LastChanged {
        get { return this.lastChanged; }
        private set { this.lastChanged = value; }
    }

    public void SetRange(RegistryDevice.Range range) {
        this.SignalRange = range;
    }

    private bool isRangeChangeWorthReporting( Config config ) {
        if( this.ToReport == RegistryDevice.Range.Unknown && this.SignalRange != RegistryDevice.Range.Unknown ) {
            return true;
        }

        if( this.ToReport != RegistryDevice.Range.Unknown && this.SignalRange == RegistryDevice.Range.Unknown ) {
            return true;
        }

        // Adjacent steps are damped: Near (4) to Medium (3) differs by 1 and is not reported on
        // its own, while Near to Far (2) differs by 2 and is.
        if( Math.Abs( (Int32)this.ToReport - (Int32)this.SignalRange ) > 1 ) {
            return true;
        }

        // With a finite interval, an unchanged range is reported again once that interval has
        // passed since the last report; an infinite interval turns this off.
        if( config.Profile.MinRangeReportInterval != Timeout.InfiniteTimeSpan
            && DateTime.Now.Subtract( this.LastChanged ) > config.Profile.MinRangeReportInterval ) {
            return true;
        }

        return false;
    }

    public RegistryDevice.Range? GetRangeToReport(Config config) {
        if( this.isRangeChangeWorthReporting(config) ) {
            this.ToReport = this.SignalRange;
            // LastChanged is stamped when a range is reported, so the interval is measured from
            // the last report, not from the last range change.
            this.LastChanged = DateTime.Now;

            return this.SignalRange;
        }

        return null;
    }
}
