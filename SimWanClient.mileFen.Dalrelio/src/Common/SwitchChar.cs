namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// Lenient conversions: null gives an empty string, unparsable text the default number.
    /// </summary>
    public static class SwitchChar
    {
        public static string ToString(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        public static int ToInt32(object value, int defaultValue)
        {
            int result;
            return int.TryParse(ToString(value), out result) ? result : defaultValue;
        }
    }
}
