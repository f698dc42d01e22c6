/*
 * Three public endpoint name strings. The UI constant holds a value unlike its name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LanriLio
{
  public static class MsgEndpoints
  {
    public const string LBRIDGE = "lbridge";
    public const string UBRIDGE = "ubridge";
    public const string UI = "dalvadex";
  }
}
