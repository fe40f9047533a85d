// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem
{
    /// <summary>A moment of campaign time, counted in hours from the campaign's start.</summary>
    public struct CampaignTime
    {
        /// <summary>The campaign clock; the stand-in game moves it when time passes.</summary>
        public static double CurrentHours;

        private readonly double _hours;

        private CampaignTime(double hours)
        {
            _hours = hours;
        }

        /// <summary>
        /// Now here reads the static CurrentHours, which moves only when something sets it; the
        /// game's Now follows the running campaign's own clock.
        /// </summary>
        public static CampaignTime Now => new CampaignTime(CurrentHours);

        public static CampaignTime Zero => new CampaignTime(0);

        public static CampaignTime Hours(float hours) => new CampaignTime(hours);

        public static CampaignTime Days(float days) => new CampaignTime(days * 24.0);

        public static CampaignTime Weeks(float weeks) => new CampaignTime(weeks * 24.0 * 7);

        public static CampaignTime HoursFromNow(float hours) => new CampaignTime(CurrentHours + hours);

        public static CampaignTime DaysFromNow(float days) => new CampaignTime(CurrentHours + days * 24.0);

        /// <summary>The hour of the day, 0 to 23.</summary>
        public int GetHourOfDay => (int)(_hours % 24.0);

        public float CurrentHourInDay => (float)(_hours % 24.0);

        public double ToHours => _hours;

        public double ToDays => _hours / 24.0;

        public double ToWeeks => _hours / (24.0 * 7);

        public float ElapsedHoursUntilNow => (float)(CurrentHours - _hours);

        public float ElapsedDaysUntilNow => (float)((CurrentHours - _hours) / 24.0);

        public float RemainingHoursFromNow => (float)(_hours - CurrentHours);

        public float RemainingDaysFromNow => (float)((_hours - CurrentHours) / 24.0);

        public bool IsPast => _hours < CurrentHours;

        public bool IsFuture => _hours > CurrentHours;

        public static CampaignTime operator +(CampaignTime a, CampaignTime b) => new CampaignTime(a._hours + b._hours);

        public static CampaignTime operator -(CampaignTime a, CampaignTime b) => new CampaignTime(a._hours - b._hours);

        public static bool operator <(CampaignTime a, CampaignTime b) => a._hours < b._hours;

        public static bool operator >(CampaignTime a, CampaignTime b) => a._hours > b._hours;

        public static bool operator <=(CampaignTime a, CampaignTime b) => a._hours <= b._hours;

        public static bool operator >=(CampaignTime a, CampaignTime b) => a._hours >= b._hours;
    }
}
