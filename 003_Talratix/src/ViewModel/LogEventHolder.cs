/*
 * Holds one debug log entry: a level parsed from a lowercase string, its text, a cloud timestamp
 * and the source event message, and turns level and time into localized display strings.
 */
using System;
namespace Talratix.ViewModel
{
    class LogEventHolder
    {
        public enum LevelType
        {
            Info, Warn, Error
        }

        public LogEventHolder.LevelType Level { get; set; }

        public String Tag
        {
            get {
                switch (Level)
                {
                case LevelType.Info: return I18N.String(I18N.DdDebugTagInfo);
                case LevelType.Warn: return I18N.String(I18N.DdDebugTagWarning);
                case LevelType.Error: return I18N.String(I18N.DdDebugTagError);
                default: DebugAlert.Fail("Missing a case?"); return I18N.String(I18N.DdDebugTagInfo);
                }
            }
        }

        public string Text { get; set; }

        /// <summary>
        /// Converts CloudTime and formats it with the localized long time format on every read.
        /// </summary>
        public string Timestamp => Util.ConvertFromCloudTime(this.CloudTime).ToString(I18N.String(I18N.CommonLongTimeStringFormat));

        public long CloudTime { get; set; }

        public EventMessage Message { get; set; }

        /// <summary>
        /// Accepts only "info", "warn" and "error"; any other string trips a debug alert and falls
        /// back to Info.
        /// </summary>
        public void SetLevel(string level)
        {
            switch (level)
            {
            case "info": Level = LevelType.Info; break;
            case "warn": Level = LevelType.Warn; break;
            case "error": Level = LevelType.Error; break;
            default: DebugAlert.Fail("Missing a case?"); Level = LevelType.Info; break;
            }
        }
    }
}
