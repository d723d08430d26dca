/*
 * Keeps a rolling history of daily park results, newest first and capped at thirty entries;
 * AddHistory pushes a day to the front and GetYesterday reads it back.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MyPark CLIENT data for historical records of day
/// </summary>
public class ParkHistoryData : DataEntity
{
    public List<HistoryDay> days;   // index = 0 for YESTERDAY, up to 30.

    public ParkHistoryData() : base("ParkHistory") { }

    public override void Clear()
    {
        base.Clear();
        // AddHistory and GetYesterday use days without a null check, so they rely on the list that
        // Clear creates.
        days = new List<HistoryDay>();
    }

    public void AddHistory(HistoryDay d)
    {
        days.Insert(0, d);
        // After the insert a thirty-first entry can exist; the oldest one, at index 30, is
        // dropped.
        if (days.Count > 30)
        {
            days.RemoveAt(30);
        }
    }

    public HistoryDay GetYesterday()
    {
        if (days.Count > 0)
        {
            return days[0];
        }
        return null;
    }
}

public class HistoryDay
{
    public float averageRatings;
    public int ratingCount;
    public int visitors;
    public int salesTickets;
    public int salesRides;
    public int salesShops;
    public WeatherType weather;
}
