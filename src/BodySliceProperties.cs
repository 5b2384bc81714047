using System;

/// <summary>
/// The body slice: how BiPed poses the torso and swings the arms while stepping.
/// </summary>
[Serializable]
public class BodySliceProperties : CharacterSliceProperties
{
    public float torsoZSway = 30f;
    public float defaultTorsoXRotation;
    public float pelvisPositionFixScale = 1f;
    public float pelvisRotationFixScale = 1f;
    public float shoulderPositionFixScale = 1f;
    public float torsoFriction = 1f;
    public float handSwayForwardPush;
    public float handSwayBackwardPush;
    public float handSwayOutwardPush;
    public float handSwayUpwardPush;

    public override int TypeIndex
    {
        get { return (int)CharacterSlice.Type.Body; }
    }

    public override string BaseBodyName
    {
        get { return "Belly"; }
    }

    public override CharacterSlice ConstructSlice()
    {
        return new BodySlice();
    }
}
