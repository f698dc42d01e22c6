/// <summary>The answer to a ProbeRequest: addressed back to its sender, with an Error when refused.</summary>
internal class ProbeResponse : Response2
{
    public ProbeResponse(ProbeRequest request) : base(request) { }
}
