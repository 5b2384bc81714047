/// <summary>
/// A tag and the identifier that assets carrying that tag must have.
/// </summary>
[System.Serializable]
public struct TagWithIdentifier
{
    public int tag;
    public int identifier;
}
