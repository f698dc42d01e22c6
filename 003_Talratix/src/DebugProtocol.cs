/*
 * Configures a hidden debug protocol with an empty description that forbids ownership transfer and
 * overrides nothing else.
 */
using static Talratix.I18N;

namespace Talratix
{
	internal class DebugProtocol : ProtocolConfig
	{
		public override string DisplayName => String(ProtocolNameDebug);
		public override string Description => "";
		public override bool Hidden => true;
		public override bool AllowOwnershipTransfer => false;

		public DebugProtocol(string id) : base(id)
		{
		}
	}
}
