/*
 * Returns the localized description for command code 90 or 92, accepted only for device type 134
 * and command groups 1, 257 or 513. Each failed check throws NotSupportedException with its own
 * message, checking in the order type, group, code.
 */
using System;

internal static class CommandDescriber
{
    public static string DescribeCommand(ushort deviceType, ushort commandGroup, ushort commandCode)
    {
        if (deviceType != 134)
        {
            throw new NotSupportedException(ResourceStrings.Lookup(21325));
        }

        if (commandGroup != 1 && commandGroup != 257 && commandGroup != 513)
        {
            throw new NotSupportedException(ResourceStrings.Lookup(21284));
        }

        if (commandCode == 90)
        {
            return ResourceStrings.Lookup(21488);
        }

        if (commandCode == 92)
        {
            return ResourceStrings.Lookup(21476);
        }

        throw new NotSupportedException(ResourceStrings.Lookup(21277));
    }
}
