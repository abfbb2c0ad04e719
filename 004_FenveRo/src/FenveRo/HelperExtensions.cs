namespace ValtaTo.Utilities
{
    /// <summary>
    /// Helper's conversions in the value.Method() form that callers also write.
    /// </summary>
    public static class HelperExtensions
    {
        public static bool IsNullOrEmpty(this object value) => Helper.IsNullOrEmpty(value);

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

        public static string Encode(this string text, Helper.EncodeType encodeType) => Helper.Encode(text, encodeType);

        public static string ConvertBreaks(this string text) => Helper.ConvertBreaks(text);

        public static string ConvertToString(this object value) => Helper.ConvertToString(value);

        public static int ConvertToInt32(this object value) => Helper.ConvertToInt32(value);

        public static double ConvertToDouble(this object value) => Helper.ConvertToDouble(value);
    }
}
