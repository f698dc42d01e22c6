/*
 * Soft-panel element for a command: exposes its definition typed as CommandDef, reports the
 * Command kind, and keeps the key prefix given at construction.
 */
using System;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel {
	internal class CommandViewModel : BaseSoftPanelElementViewModel {
		public CommandDef CommandDef => (CommandDef) Def;
		public override SoftPanelElementType Type => SoftPanelElementType.Command;
		public override void RefreshTimestamp() {
			// no-op since commands don't have a timestamp
		}

		public string KeyPrefix { get; }

		public CommandViewModel(CommandDef commandDef, string keyPrefix) : base(commandDef) {
			KeyPrefix = keyPrefix;
		}
	}
}
