/*
 * Maps each VarType value to its lowercase text form, and throws NotSupportedException for any
 * value it does not list.
 */
using System;
namespace Talratix.Model
{
    internal static class Extensions
    {
        public static string CanonicalString(this VarType type)
        {
            switch(type)
            {
                case VarType.Integer:
                    return "integer";
                case VarType.Number:
                    return "number";
                case VarType.Object:
                    return "object";
                case VarType.String:
                    return "string";
                default:
                    // Reached by any VarType value other than the four above, including undefined
                    // numeric casts.
                    throw new NotSupportedException();
            }
        }
    }
}
