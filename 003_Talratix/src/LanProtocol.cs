/*
 * Configures the LAN protocol with localized texts, soft-device selection, a discovery debug log,
 * template support and instructions that open LAN settings. It also has a showroom configuration
 * and an editor whose hardware panel accepts every type in HwPanelConfig.AllPvarTypes.
 */
using static Talratix.I18N;

namespace Talratix
{
	internal class LanProtocol : ProtocolConfig
	{
		public override string DisplayName => String(ProtocolNameLAN);
		public override string Description => String(ProtocolDescLAN);
		public override string HelpTopic => TopicLan.ToString();
		public override bool AllowUserSelectSoftDevice => true;
		public override bool ShowDiscoveryDebugLog => true;
		public override bool SupportsTemplate => true;

		private readonly EditorConfig editor;
		public override EditorConfig Editor => editor;

		private readonly ProtocolInstructionConfig instructions = new ProtocolInstructionConfig(
				String(DdiLanProtocolTitle),
				String(DdiLanInstructions),
				String(DdiLanSetupInstructions), InstructionAction.LanSettings);
		public override ProtocolInstructionConfig Instructions => instructions;

		/// <summary>
		/// Passes null for both texts that AndroidAppProtocol fills with invalid-name messages, and
		/// reverses both boolean flags compared with that protocol.
		/// </summary>
		private readonly ShowroomConfig showroom =
				new ShowroomConfig(false, null, null, true);
		public override ShowroomConfig Showroom => showroom;

		public override string ConnectionHelpTopic => "topicLanDeviceConnectionHelp";

		public LanProtocol(string id) : base(id)
		{
			editor = new EditorConfig.Builder(this)
					.SetCanEdit(true)
					.SetHasApi(true)
					.SetHwPanelConfig(new HwPanelConfig(HwPanelConfig.AllPvarTypes))
					.Build();
		}
	}
}
