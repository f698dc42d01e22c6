/*
 * Declares editor contracts for constraining an element's rectangle on a page and for removing
 * mapper items, a resize mode enum, and view-model enums for review type, removal reasons and
 * version check results.
 */
namespace Talratix.ViewModel.AppInterface.Editor
{
	delegate Rect PositionValidator( double x, double y, double width, double height );

	interface IPagePositionValidator
	{
		Rect ApplyConstraints( double xPos, double yPos, double width, double height );
	}

	interface IMapperListEditor
	{
		void Remove( MapperBaseItem item );
	}

	public enum ResizeMode
	{
		XY,
		X,
		Y
	}
}

namespace Talratix.ViewModel
{
	enum ReviewType
	{
		APP,
		DEVICE
	}

	enum StudioRemovalReason
	{
		Removed,
		RemovedOrRenamed
	}

	enum RenameRemovalReason
	{
		Removed,
		RemovedOrRenamed
	}

	enum VersionResult
	{
		UP_TO_DATE,
		UPDATE_AVAILABLE,
		UPDATE_REQUIRED,
		ERROR
	}
}
