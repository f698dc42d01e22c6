/*
 * The four states a video display player can be in.
 */
namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views.VideoDisplay
{
	public enum RTSPPlayerState
	{
		Stopped, Stopping, Connecting, Playing
	}
}
