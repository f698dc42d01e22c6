/// <summary>
/// Adds nothing, so every value comes unchanged from PassiveState.
/// </summary>
internal sealed class ExtendedPassiveState : PassiveState
{
}
