/// <summary>
/// The head slice of a character: joins the body from its Head and swaps the face's frame
/// meshes ("Normal", "Pant").
/// </summary>
public class HeadSlice : CharacterSlice
{
    public bool lookAtCamera;

    public CharacterRigidbody Head { get; private set; }

    public new HeadSliceProperties properties
    {
        get { return base.properties as HeadSliceProperties; }
    }

    public RandomSoundCollection deathVO
    {
        get { return properties.deathVO; }
    }

    public override void NewBodyAdded(CharacterRigidbody body)
    {
        if (body.IsHead && Head == null)
        {
            Head = body;
            connectFromBody = body;
        }
    }

    /// <summary>
    /// Shows the named frame on every frame-animated mesh; an unknown name shows the first frame.
    /// </summary>
    public void SetHeadMesh(string meshName)
    {
        for (int i = 0; i < frameAnimatedMeshes.Count; i++)
        {
            frameAnimatedMeshes[i].SetFrame(meshName);
        }
    }
}
