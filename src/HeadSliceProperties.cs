using System;

/// <summary>
/// The head slice: how strongly BiPed turns the head forward, and the voice played on death.
/// </summary>
[Serializable]
public class HeadSliceProperties : CharacterSliceProperties
{
    public float headRotationFixScale = 1f;
    public RandomSoundCollection deathVO;

    public override int TypeIndex
    {
        get { return (int)CharacterSlice.Type.Head; }
    }

    public override string BaseBodyName
    {
        get { return "Head"; }
    }

    public override CharacterSlice ConstructSlice()
    {
        return new HeadSlice();
    }
}
