namespace ValtaTo.Utilities
{
    /// <summary>
    /// Helper's conversions in the value.Method() form that callers also write.
    /// </summary>
    public static class HelperExtensions
    {
        public static bool IsNullOrEmpty(this object value) => Helper.IsNullOrEmpty(value);

        public static string ConvertToString(this object value) => Helper.ConvertToString(value);

        public static int ConvertToInt32(this object value) => Helper.ConvertToInt32(value);

        public static double ConvertToDouble(this object value) => Helper.ConvertToDouble(value);
    }
}
