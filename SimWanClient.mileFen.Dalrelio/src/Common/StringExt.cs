/*
 * Extension forms of string.IsNullOrEmpty and string.IsNullOrWhiteSpace; being static, they can be
 * called on a string variable that is null.
 */
namespace SimWanClient.mileFen.Dalrelio.Common
{
    public static class StringExt
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
