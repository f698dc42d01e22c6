/*
 * Error entry from a bridge response, holding the error type, the address it concerns and a
 * description.
 */
using System;
using Newtonsoft.Json;

namespace LanriLio.Bridge.Protocols.Hue.Lib.Model
{
    [Serializable]
    internal class HueError
    {
        public HueErrorType Type { get; set; }

        public string Address { get; set; }

        public string Description { get; set; }
    }
}
