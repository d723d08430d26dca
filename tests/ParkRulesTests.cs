// The park's rules that need no scene: ParkUtil's formats, SecureTimer's states over game time and
// its round trip through UserTimerData, and ParkHistoryData's thirty-day history.
using System.Globalization;
using System.Threading;
using UnityEngine.Hosting;
using Xunit;

namespace Tests
{
    public class ParkRulesTests : EngineTest
    {
        [Fact]
        public void FormattedTimeIsMinutesSecondsAndTruncatedHundredths()
        {
            // 61.257 s is 1 minute, 1 second and 25 hundredths, because .257 is cut to 25 rather
            // than rounded to 26. A scale of 2 doubles 61.25 to 122.5, giving 02:02:50.
            Assert.Equal("01:01:25", ParkUtil.GetFormattedTime(61.257f, 1f));
            Assert.Equal("02:02:50", ParkUtil.GetFormattedTime(61.25f, 2f));
            // Minutes are not folded into hours, so 7500 s reads as 125 minutes.
            Assert.Equal("125:00:00", ParkUtil.GetFormattedTime(7500f, 1f));
            Assert.Equal("00:00:00", ParkUtil.GetFormattedTime(0f, 5f));
            // With the flag set, a negative time prints a dash.
            Assert.Equal("-", ParkUtil.GetFormattedTime(-3f, 1f, true));
        }

        [Fact]
        public void NumbersGetTheCulturesGroupSeparator()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            // en-US fixes the separator as a comma, and the finally block restores the culture for
            // other tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try { Assert.Equal("1,999,000", ParkUtil.FormatNumber(1999000)); }
            finally { Thread.CurrentThread.CurrentCulture = before; }
        }

        [Fact]
        public void TimerGoesFromIdleThroughRunningToCompleted()
        {
            var timer = new SecureTimer();
            Assert.True(timer.IsIdle());
            Assert.False(timer.IsRunning());
            Assert.Equal(0f, timer.GetPercentageComplete());

            // The 100-second timer runs on game time, so 25 s is about a quarter done. After 105 s
            // it is completed, and the percentage is clamped at 1.
            timer.StartTimer(100);
            Engine.Run(25f);
            Assert.True(timer.IsRunning());
            Assert.InRange(timer.GetPercentageComplete(), 0.24f, 0.26f);

            Engine.Run(80f);
            Assert.True(timer.IsCompleted());
            Assert.False(timer.IsRunning());
            Assert.Equal(1f, timer.GetPercentageComplete());

            timer.SetUserVal(7);
            // Clear returns the timer to idle but keeps its user value.
            timer.Clear();
            Assert.True(timer.IsIdle());
            Assert.Equal(7, timer.GetUserVal());
        }

        [Fact]
        public void TimersSurviveAJsonRoundTripThroughUserTimerData()
        {
            var data = new UserTimerData();
            var timer = new SecureTimer();
            timer.StartTimer(60);
            timer.SetUserVal(42);
            data.timers["_dayTimer"] = timer;
            string json = data.JsonExport();

            var loaded = new UserTimerData();
            Assert.True(loaded.JsonImport(json));
            SecureTimer back = loaded.timers["_dayTimer"];
            // The end time survives the round trip exactly, and the timer is still running.
            Assert.Equal(timer.GetEndTime(), back.GetEndTime());
            Assert.Equal(42, back.GetUserVal());
            Assert.True(back.IsRunning());

            // Truncated JSON makes the import return false and sets lastError.
            Assert.False(loaded.JsonImport("{\"timers\": 5"));
            Assert.NotNull(loaded.lastError);
        }

        [Fact]
        public void HistoryKeepsTheNewestThirtyDaysFirst()
        {
            var history = new ParkHistoryData();
            Assert.Null(history.GetYesterday());
            // Adding 31 days drops the oldest, day 1. The list is newest first, so index 0 holds
            // day 31 and index 29 holds day 2.
            for (int day = 1; day <= 31; day++) history.AddHistory(new HistoryDay { visitors = day });

            Assert.Equal(30, history.days.Count);
            Assert.Equal(31, history.GetYesterday().visitors);
            Assert.Equal(2, history.days[29].visitors);
        }
    }
}
