/*
 * Numbered reasons a connection closed, with Normal as zero.
 */
namespace LanriLio.EdgeConnection
{
	[global::System.Serializable]
	internal enum CloseReason
	{
		Normal = 0,
		Fatal = 1,
		DecryptFail = 2,
		Logout = 3,
	}
}
