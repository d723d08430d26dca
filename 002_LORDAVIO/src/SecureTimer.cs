using UnityEngine;
using System;
using Newtonsoft.Json;
using System.Security.Cryptography;

/// <summary>
/// Improve time mechanism, always use backend timestamp to calculation, this way player cannot change user time in their device to bypass the timer.
/// 
/// </summary>
public class SecureTimer
{

	[JsonProperty]
	private long startTimestamp;
	
	[JsonProperty]
	private long endTimestamp;

    // Extra value kept with the timer, e.g. the day counter of the day timer
    [JsonProperty]
    private long userVal;

    public SecureTimer()
    {
        // DateTime.MinValue marks the idle state that IsIdle tests for.
        this.endTimestamp = DateTime.MinValue.ToBinary();
        this.startTimestamp = DateTime.MinValue.ToBinary();
    }

    public TimeSpan GetRemainingTime()
    {
        // Goes negative once the end time has passed.
        return DateTime.FromBinary(endTimestamp) - UnbiasedTime.Instance.Now();
    }

    public string GetRemainingTimeFormatted() {
        TimeSpan span = GetRemainingTime();
        // Hours wrap at 24 because Days is not printed, and a negative span shows minus signs in
        // each part.
        return string.Format("{0}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
    }

    public string GetRemainingTimeFormatted(float virtualTimeMultiplier) {
        TimeSpan span = GetRemainingTime();
        // Scales the remaining seconds into ticks (10,000,000 per second); e.g. 90 s with
        // multiplier 2 gives a 3-minute span.
        long wallSeconds = (long)(span.TotalSeconds * 1000 * 10000 * virtualTimeMultiplier);// 1000*10000 -> second to tick
        TimeSpan timeMultiplied = new TimeSpan(wallSeconds);
        span = timeMultiplied;
        return string.Format("{0}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
    }

    public DateTime GetEndTime()
    {
        return DateTime.FromBinary(endTimestamp);
    }

    public DateTime GetStartTime()
    {
        return DateTime.FromBinary(startTimestamp);
    }

    /// <summary>
    /// Get the total percentage. 100% meaning done, 0% meaning not started at all.
    /// </summary>
    /// <returns>The percentage complete.</returns>
    public float GetPercentageComplete()
    {
        float percent = 0f;
        // Completed is checked first so the result is exactly 1 and never over 1 after the end
        // time.
        if(IsCompleted())
        {
            percent = 1f;
        }
        else if(IsIdle())
        {
            percent = 0f;
        }
        else
        {
            TimeSpan timeNoReset = GetEndTime() - GetStartTime();
            TimeSpan remaining = GetRemainingTime();
            // e.g. a 100 s timer with 25 s left gives 0.75.
            percent = 1f - (float)(remaining.TotalSeconds / timeNoReset.TotalSeconds);
        }
        return percent;
    }

	/// <summary>
	/// Only resets the timestamps; userVal is kept.
	/// </summary>
	public void Clear()
	{
        this.endTimestamp = DateTime.MinValue.ToBinary();
		this.startTimestamp = DateTime.MinValue.ToBinary();
	}

	/// <summary>
	/// Hit a button to start
	/// </summary>
	/// <param name="seconds">Seconds of the timer.</param>
	public void StartTimer(int seconds)
	{
        // Now is read twice, so start and end may differ by slightly more than the given seconds.
        startTimestamp = UnbiasedTime.Instance.Now().ToBinary();
        endTimestamp = UnbiasedTime.Instance.Now().AddSeconds(seconds).ToBinary();
    }

	public bool IsIdle()
	{
		// A timer ending in the past but not idle counts as completed, not idle.
		return GetEndTime() == DateTime.MinValue;
	}

	public bool IsRunning()
	{
		return !IsIdle() && UnbiasedTime.Instance.Now() < GetEndTime();
	}

	public bool IsCompleted()
	{
		return !IsIdle() && UnbiasedTime.Instance.Now() >= GetEndTime();
	}

    public void SetUserVal(long uv)
    {
        userVal = uv;
    }

    public long GetUserVal()
    {
        return userVal;
    }
}
