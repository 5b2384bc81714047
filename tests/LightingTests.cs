using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class LightingTests
{
    static string Light(string shown)
    {
        return shown.Split('\n').Single(line => line.StartsWith("light: "));
    }

    [Fact]
    public void TheLightFollowsTheTimeOfDay()
    {
        // The weather clock starts from the time played so far: let the game's clock follow its
        // frames, as in its slow-motion debug, so a busy machine's boot adds nothing to it.
        UnbiasedTime.overrideTime = DateTime.Now;
        try
        {
            var test = new TestGame();
            var midday = Light(test.Run("show"));
            Assert.Equal(1f, LightingSettings.mainLight.intensity);

            // W runs the weather clock ten times as fast: 360 frames make half of a two-minute day.
            test.Run(Enumerable.Repeat("key W", 360).ToArray());
            Assert.NotEqual(midday, Light(test.Run("show")));
            Assert.InRange(LightingSettings.mainLight.intensity, 0.3f, 0.5f);
        }
        finally
        {
            UnbiasedTime.overrideTime = default(DateTime);
        }
    }

    [Fact]
    public void PresetsBlendByTimeOfDayAndWeatherSlotsStartWithTheFirst()
    {
        new TestGame();
        var lighting = LightingSettings.Instance;
        var weather = lighting.weathers[0];
        float afternoon = weather.afternoon.settings.lightStrength, night = weather.night.settings.lightStrength;
        Assert.Equal(afternoon, weather.GetState(1f, Vector3.down).lightStrength);
        Assert.Equal((afternoon + night) / 2f, weather.GetState(1.5f, Vector3.down).lightStrength, 4);
        Assert.Equal(weather.midday.settings.lightStrength, weather.GetState(3f, Vector3.down).lightStrength);
        Assert.Equal(night, weather.GetState(-2f, Vector3.down).lightStrength);

        for (int slot = 0; slot <= 5; slot++)
        {
            Assert.Same(weather, lighting.GetWeather(slot));
        }
        lighting.weathers[1].chance = 0;
        Assert.All(Enumerable.Range(6, 20), slot => Assert.Same(weather, lighting.GetWeather(slot)));
    }
}
