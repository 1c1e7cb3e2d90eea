/*
 * Adds a decimal extension that rounds to a given number of decimal places, with halves rounding
 * away from zero.
 */
using System;

namespace LormeDor.Front.Plugin.RENROREX.Helpers
{
    public static class Extensions
    {
        public static decimal Round(this decimal number, int numberSigns = 0)
        {
            // Midpoints go away from zero, so 2.5 becomes 3 and -2.5 becomes -3.
            return Math.Round(number, numberSigns, MidpointRounding.AwayFromZero);
        }
    }
}
