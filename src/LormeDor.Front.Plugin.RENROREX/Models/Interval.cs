/*
 * Four named parts of the day, with no explicit numeric values.
 */
namespace LormeDor.Front.Plugin.RENROREX.Models
{
    public enum Interval
    {
        Morning,
        Day,
        Evening,
        Night
    }
}
