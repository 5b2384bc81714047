using Xunit;

public class LevelRulesTests
{
    [Fact]
    public void FirstTagIdentifierWinsUntilAForcedOneReplacesIt()
    {
        var restrictions = new RestrictedTagIdentifiers();
        restrictions.AddTagIdentifier(3, 7, false);
        restrictions.AddTagIdentifier(3, 8, false);
        Assert.Equal(7, restrictions.pairs[0].identifier);
        restrictions.AddTagIdentifier(3, 9, true);
        restrictions.AddTagIdentifier(3, 10, true);
        Assert.Equal(9, restrictions.pairs[0].identifier);
        restrictions.AddTagIdentifier(0, 5, true);
        restrictions.AddTagIdentifier(4, 0, true);
        Assert.Equal(1, restrictions.count);
    }
}
