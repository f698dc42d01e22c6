/*
 * Holds a source URI, a target URI and the RTSP proxy sessions listed under them.
 */
using System;
using System.Collections.Generic;

class ProxyInfo
{
    public Uri SourceUri { get; set; }
    public Uri TargetUri { get; set; }

    public readonly List<RtspProxySession> Sessions = new List<RtspProxySession>();
}
