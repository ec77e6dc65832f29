namespace TELTATRO.CoreKit
{
    /// <summary>
    /// Converts loosely typed values, such as those read from settings.
    /// </summary>
    public static class Value
    {
        /// <summary>
        /// Returns the value when it is a bool or text that reads as true or
        /// false, else the default.
        /// </summary>
        public static bool GetBooleanValue(object value, bool defValue)
        {
            bool ret;

            if (value is bool)
                return (bool)value;
            if (value is string && bool.TryParse((string)value, out ret))
                return ret;
            return defValue;
        }

        /// <summary>
        /// Returns the value's text, or null for a null value.
        /// </summary>
        public static string GetStringValue(object value)
        {
            return GetStringValue(value, null);
        }

        /// <summary>
        /// Returns the value's text, or the default for a null value.
        /// </summary>
        public static string GetStringValue(object value, string defValue)
        {
            return value == null ? defValue : value.ToString();
        }
    }
}
