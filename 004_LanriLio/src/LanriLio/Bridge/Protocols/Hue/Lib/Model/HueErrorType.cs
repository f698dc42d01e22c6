/*
 * Error type numbers. Members without a value count up from the previous one, so InvalidJson is 2,
 * ParameterNotModifiable is 8 and PortalConnectionRequired is 12.
 */
using System;

namespace LanriLio.Bridge.Protocols.Hue.Lib.Model
{
  [Serializable]
  enum HueErrorType
  {
    UnauthorizedUser = 1,
    InvalidJson,
    ResourceNotAvailable,
    MethodNotAvailable,
    MissingParameters,
    ParameterNotAvailable,
    InvalidValue,
    ParameterNotModifiable,
    TooManyItems = 11,
    PortalConnectionRequired,
    LinkButtonNotPressed = 101,
    InternalError = 901
  }
}
