/// <summary>
/// Walker states; Idle, being zero, is the default value.
/// </summary>
public enum CharacterWalkerStatus
{
    Idle,
    Walk,
    Complete,
}
