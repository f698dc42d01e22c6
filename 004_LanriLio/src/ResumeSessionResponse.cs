/*
 * Wraps a received message as a resume response and copies its session cookie.
 */
using LanriLio;

internal sealed class ResumeSessionResponse : SessionMessage
{
    public const string TypeName = "resumeSessionResponse";

    public ResumeSessionResponse(Message m) : base (m)
    {
        SessionCookie = m.SessionCookie;    
    }
}
