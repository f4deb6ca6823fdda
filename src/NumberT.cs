using System;
using System.Globalization;

public static class NumberT
{
    static readonly string[] units = { "", "K", "M", "B", "T" };

    /// <summary>
    /// 1500 gives "1.5K"; amounts under 1000 are shown whole.
    /// </summary>
    public static string NumberToSort(ulong value, string format = "0.#")
    {
        if (value < 1000)
            return value.ToString(CultureInfo.InvariantCulture);
        return Sort(value, format);
    }

    public static string NumberToSort(float value, string format = "0.#")
    {
        return Sort(value, format);
    }

    static string Sort(double v, string format)
    {
        int i = 0;
        while (Math.Abs(v) >= 1000 && i < units.Length - 1)
        {
            v /= 1000;
            i++;
        }
        return v.ToString(format, CultureInfo.InvariantCulture) + units[i];
    }
}
