/*
 * Shortens numbers for display by dividing by 1000 per step and adding K, M, B or T, always in
 * invariant culture.
 */
using System;
using System.Globalization;

public static class NumberT
{
    static readonly string[] units = { "", "K", "M", "B", "T" };

    /// <summary>
    /// 1500 gives "1.5K"; amounts under 1000 are shown whole.
    /// </summary>
    public static string NumberToShort(ulong value, string format = "0.#")
    {
        if (value < 1000)
            return value.ToString(CultureInfo.InvariantCulture);
        return Shorten(value, format);
    }

    /// <summary>
    /// This overload has no whole-number case: 12.34f gives "12.3" and 1500f gives "1.5K".
    /// </summary>
    public static string NumberToShort(float value, string format = "0.#")
    {
        return Shorten(value, format);
    }

    static string Shorten(double v, string format)
    {
        int i = 0;
        // T is the last suffix, so 5e15 gives "5000T".
        while (Math.Abs(v) >= 1000 && i < units.Length - 1)
        {
            v /= 1000;
            i++;
        }
        return v.ToString(format, CultureInfo.InvariantCulture) + units[i];
    }
}
