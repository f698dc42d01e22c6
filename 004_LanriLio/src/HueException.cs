/*
 * Exception that carries the bridge's HueError, readable through Error; its message stays the
 * default.
 */
using System;
using LanriLio.Bridge.Protocols.Hue.Lib.Model;

internal class HueException : Exception
{
    private readonly HueError _error;

    public HueError Error => _error;

    public HueException(HueError hueError)
    {
        _error = hueError;
    }
}
