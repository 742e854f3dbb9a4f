/*
 * Turns loosely typed values, mostly DataRow cells, into int, decimal and string with the
 * invariant culture, catching conversion errors so that callers get a default instead.
 */
using System;
using System.Globalization;

namespace McBank.Common
{
    /// <summary>Conversions that never throw: a value that can't be read gives the default.</summary>
    public static class StringFunctions
    {
        public static int ParseInt(object value, int defaultValue)
        {
            // A null value gives 0 rather than defaultValue, while DBNull throws inside and gives
            // defaultValue; a double rounds to even, so 2.5 gives 2, but the string "2.5" fails to
            // parse and gives defaultValue.
            try { return Convert.ToInt32(value, CultureInfo.InvariantCulture); }
            catch { return defaultValue; }
        }

        public static decimal ParseDec(object value)
        {
            try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        public static string AsString(object value)
        {
            // DBNull reads as "", just as null does.
            return value == null || value == DBNull.Value ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static string UpperCase(string value)
        {
            return (value ?? "").ToUpperInvariant();
        }

        public static string LowerCase(string value)
        {
            return (value ?? "").ToLowerInvariant();
        }

        public static bool IsEmptyString(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
