using System;

namespace SimUtils
{
    public static class EnumHelper
    {
        /// <summary>
        /// Case-insensitive enum parse; an unknown name throws ArgumentException.
        /// </summary>
        public static T StrToEnum<T>(this string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
