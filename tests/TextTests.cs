using System.Globalization;
using UnityEngine;
using Xunit;

public class TextTests
{
    [Fact]
    public void TextsShowTheirNumberCountersCountUpAndUntranslatedTextShowsAsSuch()
    {
        var test = new TestGame();
        Assert.Contains("text: Best 0", test.Run("show"));

        test.Run("key C", "frames 30");
        var counting = test.Run("show");
        Assert.DoesNotContain("counter: CoinCounter 0", counting);
        Assert.DoesNotContain("counter: CoinCounter 100", counting);
        Assert.Contains("counter: CoinCounter 100", test.Run("frames 600", "show"));

        test.Run("key L", "frames 2");
        Assert.Contains("text: Untranslated French BestScore", test.Run("show"));
        var key = new TranslationReference("NoSuchKey", true);
        Assert.Equal("Untranslated French NoSuchKey", key.Translation);
    }

    [Fact]
    public void TheLayoutInsertsTheNumberAndWrapsWholeWordsAtTheMaximumWidth()
    {
        // The placeholder font's glyphs are 8 texels wide, a space 4, a line 10 high; a font
        // size of 10 makes a texel one unit.
        var test = new TestGame();
        var text = Scene.Text("Probe", test.game.transform, null);
        text.fontSize = 10f;
        text.SetActualText("Best {0} of all");
        text.numberToInsert = 7;
        test.Run("frames 2");
        Assert.Equal(8 * 10 + 3 * 4, text.preferredWidth, 3);
        Assert.Equal(10f, text.preferredHeight, 3);

        text.numberToInsert = 12345;
        test.Run("frames 2");
        Assert.Equal(8 * 14 + 3 * 4, text.preferredWidth, 3);

        text.maxWidth = 50;
        test.Run("frames 2");
        Assert.Equal(44f, text.preferredWidth, 3);
        Assert.Equal(30f, text.preferredHeight, 3);

        // A second line of 64 against a first of 80 is long enough to be left as it wraps.
        text.SetActualText("aaaa aaaa b cc cc ccc");
        text.maxWidth = 90;
        test.Run("frames 2");
        Assert.Equal(80f, text.preferredWidth, 3);
        Assert.Equal(20f, text.preferredHeight, 3);

        // A scale tag reads the same where the culture writes decimals with a comma.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            text.SetActualText("<scale=0.5>aaaa</scale>");
            test.Run("frames 2");
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal(16f, text.preferredWidth, 3);
    }
}
