/// <summary>
/// The legs slice: step sounds (the right foot's own sounds, when set, replace the shared ones)
/// and a BiPed as its slice.
/// </summary>
public partial class LegsSliceProperties
{
    public RandomSoundCollection heelStepSounds;
    public RandomSoundCollection toeStepSounds;
    public RandomSoundCollection specificRightHeelStepSounds;
    public RandomSoundCollection specificRightToeStepSounds;

    public override int TypeIndex
    {
        get { return (int)CharacterSlice.Type.Legs; }
    }

    public override string BaseBodyName
    {
        get { return "Pelvis"; }
    }

    public override CharacterSlice ConstructSlice()
    {
        return new BiPed();
    }
}
