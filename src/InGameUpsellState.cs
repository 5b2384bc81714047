/// <summary>
/// The offer shown during a run, if any.
/// </summary>
public enum InGameUpsellState
{
    None,
    OnesiePack
}
