/// <summary>
/// The mixer groups sounds are played through. MainCamera makes one AudioSource per value, in this
/// order, and finds each one's group in the master mixer by the value's name.
/// </summary>
public enum AudioMixerType
{
    Foley,
    UI,
    VO
}
