// Stand-in for the UnbiasedTime asset (a clock that ignores changes to the device clock): local time
// at engine start plus the engine's realtime clock.
using System;
using UnityEngine;
using UnityEngine.Hosting;

public class UnbiasedTime
{
    static DateTime start = DateTime.Now;

    public static readonly UnbiasedTime Instance = new UnbiasedTime();

    static UnbiasedTime() { Engine.Resetting += () => start = DateTime.Now; }

    public DateTime Now() { return start.AddSeconds(Time.realtimeSinceStartup); }

    /// <summary>Host control: moves the clock on, as time passing while the app is not running.</summary>
    public static void HostSkip(TimeSpan span) { start += span; }
}
