/*
 * Maps scan availability to an interruption reason, and an interruption reason to a localized
 * message. Available and any unlisted availability both map to Unknown. AnotherScan comes from no
 * availability value and has its own message. Unknown and any unlisted reason share the generic
 * interrupted message.
 */
namespace Talratix
{
    static class ScanUtil
    {
        public static ScanInterruptedReason Map(ScanAvailability availability)
        {
            switch (availability)
            {
                // An available scanner has no specific reason, so it falls into the same Unknown
                // result as unlisted values.
                case ScanAvailability.Available: return ScanInterruptedReason.Unknown;
                case ScanAvailability.NeedsUpdate: return ScanInterruptedReason.NeedsUpdate;
                case ScanAvailability.NotConnected: return ScanInterruptedReason.NotConnected;
                case ScanAvailability.ProtocolNotEnabled: return ScanInterruptedReason.ProtocolNotEnabled;
                case ScanAvailability.ProtocolNotSupported: return ScanInterruptedReason.ProtocolNotSupported;
                case ScanAvailability.ProtocolNotKnown: return ScanInterruptedReason.ProtocolNotKnown;
                default: return ScanInterruptedReason.Unknown;
            }
        }

        public static string MapToString(ScanInterruptedReason reason)
        {
            switch (reason)
            {
                case ScanInterruptedReason.AnotherScan:
                    return I18N.String(I18N.DdiScanInterruptedOtherScan);

                case ScanInterruptedReason.NeedsUpdate:
                    return I18N.String(I18N.DdiScanAvailabilityNeedsUpdate);

                case ScanInterruptedReason.NotConnected:
                    return I18N.String(I18N.DdiScanInterruptedNotConnected);

                case ScanInterruptedReason.ProtocolNotEnabled:
                    return I18N.String(I18N.DdiScanInterruptedProtocolDisabled);

                case ScanInterruptedReason.ProtocolNotKnown:
                    return I18N.String(I18N.DdiScanInterruptedProtocolNotKnown);

                case ScanInterruptedReason.ProtocolNotSupported:
                    return I18N.String(I18N.DdiScanInterruptedProtocolNotSupported);

                case ScanInterruptedReason.Unknown:
                default:
                    return I18N.String(I18N.DdiScanInterruptedUnknown);
            }
        }
    }
}
