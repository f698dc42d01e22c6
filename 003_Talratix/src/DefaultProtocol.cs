/*
 * Configures a hidden protocol whose display name is a fixed literal rather than a localized
 * string. It has an empty description, no ownership transfer, and an editor with editing and API
 * both switched off.
 */
using static Talratix.I18N;

namespace Talratix
{
	internal class DefaultProtocol : ProtocolConfig
	{
		public override string DisplayName => "Dalvadex";
		public override string Description => "";
		public override bool Hidden => true;
		public override bool AllowOwnershipTransfer => false;

		private readonly EditorConfig editor;
		public override EditorConfig Editor => editor;

		public DefaultProtocol(string id) : base(id)
		{
			editor = new EditorConfig.Builder(this)
					.SetCanEdit(false)
					.SetHasApi(false)
					.Build();
		}
	}
}
