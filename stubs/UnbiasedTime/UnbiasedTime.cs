// Stand-in for the UnbiasedTime plug-in in the game's static form: the machine's time, or a debug override.
using System;

public static class UnbiasedTime
{
    public static DateTime overrideTime;

    public static DateTime Now
    {
        get { return overrideTime.Ticks > 0 ? overrideTime : DateTime.Now; }
    }
}
