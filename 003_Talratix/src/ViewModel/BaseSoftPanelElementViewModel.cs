/*
 * Base for soft-panel element view models: stores the element definition and a UI expand flag, and
 * makes subclasses report their kind and refresh timestamps.
 */
using Talratix.Model;

namespace Talratix.ViewModel {
	internal abstract class BaseSoftPanelElementViewModel : BaseViewModel {
		public enum SoftPanelElementType { Command, ReadonlyPvar, ReadWritePvar }

		public abstract SoftPanelElementType Type { get; }
		public abstract void RefreshTimestamp();

		public bool Expanded { get; set; }
		public BaseSoftPanelElement Def { get; }

		protected BaseSoftPanelElementViewModel(BaseSoftPanelElement def) {
			Def = def;
		}
	}
}
