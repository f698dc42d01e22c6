/*
 * Resume request that carries only the session cookie, which is set on the base class.
 */
using LanriLio;

internal class ResumeSessionRequest : SessionMessage
{
    public const string TypeName = "resumeSessionRequest";

    public ResumeSessionRequest(uint SessionCookie) : 
    base(TypeName)
    {
        base.SessionCookie = SessionCookie;
    }
}
