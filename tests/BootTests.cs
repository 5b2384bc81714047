/*
 * Checks that a game still on its startup camera shows a Start button, and that clicking it
 * reaches gameplay with the step prompt within 120 frames.
 */
using Xunit;

public class BootTests
{
    [Fact]
    public void BootsToTheMenuAndLeavesTheStartupCamera()
    {
        var test = new TestGame(leaveStartupCamera: false);
        Assert.Contains("button: Start", test.Run("show"));
        Assert.True(test.game.IsInStartupCamera);

        test.Run("click Start", "frames 120");
        Assert.False(test.game.IsInStartupCamera);
        Assert.True(test.game.IsInGameplay);
        Assert.Contains("text: Tap to take a step", test.Run("show"));
    }
}
