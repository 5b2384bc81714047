/*
 * Walks three steps and checks that the belly and pelvis stay within a metre of the feet's average
 * z, with the belly between 0.5 and 1.6 high; then holds Space for up to 300 frames until the legs
 * fall and checks the menu camera waits near the body.
 */
using UnityEngine;
using Xunit;

public class RagdollTests
{
    [Fact]
    public void TheTorsoFollowsTheFeetAndTheMenuCameraWaitsAtTheCorpse()
    {
        var test = new TestGame();
        var legs = BiPed.Instance;
        test.Run("hold 20", "frames 20", "hold 30", "frames 20", "hold 30", "frames 20");

        float feet = legs.averageFootPos.z;
        Assert.True(feet > 1f);
        Assert.InRange(legs.bellyCenter.z, feet - 1f, feet + 1f);
        Assert.InRange(legs.pelvisCenter.z, feet - 1f, feet + 1f);
        Assert.InRange(legs.bellyCenter.y, 0.5f, 1.6f);

        Input.SetKey(KeyCode.Space, true);
        for (int frame = 0; frame < 300 && !legs.hasFallenOver; frame++)
        {
            EngineHost.Frame();
        }
        Input.SetKey(KeyCode.Space, false);
        Assert.True(legs.hasFallenOver);
        Assert.True(test.game.mainMenuCameraZOffset > feet - 1f);
        Assert.InRange(test.game.mainMenuCameraLookat.z, legs.bellyCenter.z - 1f, legs.bellyCenter.z + 1f);
    }
}
