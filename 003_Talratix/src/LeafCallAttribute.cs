/*
 * Marker attribute with no members, for methods only, not inherited.
 */
using System;

namespace Talratix
{
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	class LeafCallAttribute: Attribute
	{
	}
}
