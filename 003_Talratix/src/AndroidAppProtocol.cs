/*
 * Describes the Android app protocol to the rest of the program by overriding ProtocolConfig
 * members with localized texts, feature flags and three configuration objects. The instruction
 * text is chosen once per instance, during field initialization, by comparing the platform string
 * with "PC/Win10". A platform change after construction therefore does not alter it.
 */
using static Talratix.I18N;

namespace Talratix
{
	internal class AndroidAppProtocol : ProtocolConfig
	{
		public override string DisplayName => String(ProtocolNameAppAndroid);
		public override string Description => String(ProtocolDescAppAndroid);
		public override string HelpTopic => TopicAndroidDriver.ToString();
		public override bool ShowDiscoveryDebugLog => true;
		public override bool SupportsTemplate => true;

		private readonly ProtocolInstructionConfig instructions =
				new ProtocolInstructionConfig(String(DdiAndroidDriverProtocolTitle),
						AppContext.PlatformApp.GetPlatform() == "PC/Win10" 
						? String(DdiAndroidDriverInstructionsWindows) 
						: String(DdiAndroidDriverInstructions),
						String(DdiAndroidDriverSetupInstructions), InstructionAction.None);
		public override ProtocolInstructionConfig Instructions => instructions;

		private readonly ShowroomConfig showroom =
				new ShowroomConfig(true,
						String(DcrAndroidPackageNameInvalid),
						String(DcrAndroidStoreLinkNameInvalid), false);
		public override ShowroomConfig Showroom => showroom;

		private readonly EditorConfig editor;
		public override EditorConfig Editor => editor;

		public override string ConnectionHelpTopic => "topicAppAndroidDeviceConnectionHelp";

		public override bool DiscoveryFromHome => false;

		public AndroidAppProtocol(string id) : base(id)
		{
			// Built in the constructor rather than in a field initializer, because the builder
			// takes this and field initializers cannot reference this.
			editor = new EditorConfig.Builder(this)
					.SetCanEdit(true)
					.SetHasApi(true)
					.Build();
		}
	}
}
