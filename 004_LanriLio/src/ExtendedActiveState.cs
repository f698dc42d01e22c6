/// <summary>
/// Adds nothing, so every value comes unchanged from ActiveState.
/// </summary>
internal sealed class ExtendedActiveState : ActiveState
{
}
