/*
 * Response models from the bridge: HueResponse carries an error, HuePostResponse adds a
 * string-to-string success map, and HueUsernameResponse reads the username from that map.
 */
using System;
using System.Collections.Generic;
using LanriLio.Util;
using Newtonsoft.Json;

namespace LanriLio.Bridge.Protocols.Hue.Lib.Model
{
    [Serializable]
    internal class HueUsernameResponse : HuePostResponse
    {
        public string Username
        {
            get
            {
                // Stays null when Success is null or lacks a "username" key, so a failed request
                // yields null rather than an exception.
                string username = null;
                Success?.TryGetValue("username", out username);
                return username;
            }
        }
    }

    [Serializable]
    internal class HueResponse
    {
        public HueError Error { get; set; }
    }

    [Serializable]
    internal class HuePostResponse : HueResponse
    {
        public Dictionary<string, string> Success { get; set; }
    }
}
