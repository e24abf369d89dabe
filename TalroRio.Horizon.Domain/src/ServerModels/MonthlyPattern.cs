/*
 * Names one weekday occurrence in a month in five groups of seven: First through Fourth, then
 * Last, each ordered Sunday to Saturday.
 */
namespace TalroRio.Horizon.Domain.ServerModels
{
    public enum MonthlyPattern
    {
        FirstSunday,
        FirstMonday,
        FirstTuesday,
        FirstWednesday,
        FirstThursday,
        FirstFriday,
        FirstSaturday,
        SecondSunday,
        SecondMonday,
        SecondTuesday,
        SecondWednesday,
        SecondThursday,
        SecondFriday,
        SecondSaturday,
        ThirdSunday,
        ThirdMonday,
        ThirdTuesday,
        ThirdWednesday,
        ThirdThursday,
        ThirdFriday,
        ThirdSaturday,
        FourthSunday,
        FourthMonday,
        FourthTuesday,
        FourthWednesday,
        FourthThursday,
        FourthFriday,
        FourthSaturday,
        /// <summary>
        /// Default numbering runs from 0 to 34, so a value mod 7 matches System.DayOfWeek:
        /// ThirdFriday is 19, and 19 mod 7 is 5, which is Friday.
        /// </summary>
        LastSunday,
        LastMonday,
        LastTuesday,
        LastWednesday,
        LastThursday,
        LastFriday,
        LastSaturday
    }
}
