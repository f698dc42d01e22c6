/*
 * Defines feature toggles ("ramps") whose on/off state persists in app local storage as "enabled"
 * or "disabled" under the ramp's id. RampManager holds the shy bottom navigation ramp and a list
 * of every ramp. ManualRamp reads its stored state when constructed and writes through on every
 * set.
 */
using System.Collections.Generic;

namespace Talratix.Droid.Common
{
    internal static class RampManager
    {
        public static readonly ManualRamp ShyBottomNav = new ManualRamp("shyBottomNav", "Shy Bottom Navigation", false, false);

        public static List<Ramp> RampList { get; } = new List<Ramp>() { ShyBottomNav };
    }

    internal abstract class Ramp
    {
        public string Id { get; }
        public string Name { get; }
        public virtual bool Enabled { get; set; }
        public bool DefaultDebugState { get; }

        public bool DefaultReleaseState { get; }

        protected Ramp(string id, string name, bool defaultDebugState, bool defaultReleaseState)
        {
            Id = id;
            Name = name;
            DefaultDebugState = defaultDebugState;
            DefaultReleaseState = defaultReleaseState;
        }
    }

    internal class ManualRamp : Ramp
    {
        private bool _enabled;

        private const string EnabledValue = "enabled";
        private const string DisabledValue = "disabled";

        public ManualRamp(string id, string name, bool defaultDebugState, bool defaultReleaseState) : base(id, name, defaultDebugState, defaultReleaseState)
        {
            // Any stored string other than "enabled" reads as disabled; with nothing stored, the
            // release default applies.
            var storedState = AppContext.LocalStorage.GetString(id);
            if (storedState != null)
            {
                _enabled = storedState == EnabledValue;
            }
            else
            {
                _enabled = DefaultReleaseState;
            }
        }

        public override bool Enabled
        {
            get => _enabled;
            set
            {
                // Persisted first, so the stored value and the field agree after each set.
                AppContext.LocalStorage.PutString(Id, value ? EnabledValue : DisabledValue);
                _enabled = value;
            }
        }
    }
}
