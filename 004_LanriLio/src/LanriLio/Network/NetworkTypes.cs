/*
 * Network kinds and reason codes: Unexpected is 0 and Logout is 1.
 */
using System;

namespace LanriLio.Network
{
  enum NetworkType
  {
    Other,
    Wifi,
    Mobile,
    Ethernet
  }
    
  [Serializable]
  enum ReasonCode
  {
    Unexpected = 0,
    Logout
  }
}
