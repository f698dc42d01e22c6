/// <summary>
/// Adds nothing, so every value comes unchanged from StandbyState.
/// </summary>
internal sealed class ExtendedStandbyState : StandbyState
{
}
