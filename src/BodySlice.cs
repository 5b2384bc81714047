/// <summary>
/// The body slice of a character: joins the legs from its Belly, holds the head on its Shoulders,
/// and names the forearms BiPed swings.
/// </summary>
public class BodySlice : CharacterSlice
{
    public CharacterRigidbody Shoulders { get; private set; }
    public CharacterRigidbody ForearmL { get; private set; }
    public CharacterRigidbody ForearmR { get; private set; }

    public override void NewBodyAdded(CharacterRigidbody body)
    {
        if (body.IsBelly && connectFromBody == null)
        {
            connectFromBody = body;
        }
        if (body.name == "Shoulders")
        {
            Shoulders = body;
            connectChildrenWithBody = body;
        }
        else if (body.name == "ForearmL")
        {
            ForearmL = body;
        }
        else if (body.name == "ForearmR")
        {
            ForearmR = body;
        }
    }
}
