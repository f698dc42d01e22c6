/*
 * Holds the live value and timestamp of one variable for the soft panel, and each setter raises
 * the change notice that VariableHolder listens to. Its element Type is read-only or read-write
 * depending on IsEnabled. IsEnabled applies the same write-access rule as VariableHolder.
 */
using System;
using Serilog;
using Talratix.Model;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Represents a variable view model.
    /// </summary>
    internal class VariableViewModel : BaseSoftPanelElementViewModel, ISoftPanelValueProvider
    {
        public Object Value
        {
            get { return value; }
            set {
                // For object operands, == compares references, so a newly boxed but equal number
                // still counts as a change and raises a notice.
                if (this.value == value)
                    return;
                this.value = value;
                OnPropertyChanged("Value");
            }
        }

        public long Timestamp
        {
            get
            {
                return timestamp;
            }
            set
            {
                timestamp = value;
                OnPropertyChanged("Timestamp");
            }
        }

        private Object value;
        private long timestamp;
        public VariableDef VariableDef => (VariableDef) base.Def;

        public override SoftPanelElementType Type
        {
            get
            {
                if (!IsEnabled) {
                    return SoftPanelElementType.ReadonlyPvar;
                }
                return SoftPanelElementType.ReadWritePvar;
            }
        }

        public string AllowedOps { get; }

        public bool IsEnabled {
            get {
                if (VariableDef.TypeDecorator is PVar) {
                    string access = (VariableDef.TypeDecorator as PVar).access;
                    return access != null ? access.Contains("w") && AllowedOps.Contains("w") : AllowedOps.Contains("w");
                }
                return true;
            }
        }

        /// <summary>
        /// Always returns null, and setting it has no effect; this element carries no error state.
        /// </summary>
        public Object ErrorMessage {
            get { return null; }
            set { }
        }

        public VariableViewModel(VariableDef def, string allowedOps) : base(def) {
            AllowedOps = allowedOps;
        }

        /// <summary>
        /// Raises the Timestamp notice without changing the stored timestamp.
        /// </summary>
        public override void RefreshTimestamp()
        {
            OnPropertyChanged("Timestamp");
        }
    }
}
