/*
 * User preview contract with username, display name and icon URL, a HasBadges flag, and for each
 * of five badges a flag paired with that badge's icon URL.
 */
namespace Talratix.ViewModel
{
	#pragma warning disable IDE1006

	internal interface IUserPreview
	{
		string Username { get; }
		string DisplayName { get; }
		string IconUrl { get; }

		bool HasBadges { get; }
		bool IsCreator { get; }
		bool IsMaker { get; }
		bool IsInnovator { get; }
		bool IsEarlyAccess { get; }
		bool IsPioneerClub { get; }

		string CreatorBadgeIconUrl { get; }
		string MakerBadgeIconUrl { get; }
		string InnovatorBadgeIconUrl { get; }
		string EarlyAccessBadgeIconUrl { get; }
		string PioneerClubBadgeIconUrl { get; }
	}

	#pragma warning restore IDE1006
}
