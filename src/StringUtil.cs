/*
 * Thin static wrappers over the standard string methods.
 */
namespace com.jalvanix.zmrunlib.appcom.common.util;

//String helpers
public static class StringUtil
{
    public static bool IsNullOrEmpty(string str)
    {
        return string.IsNullOrEmpty(str);
    }

    public static bool Contains(string str, string value)
    {
        // Calls the instance method, so a null str throws rather than returning false.
        return str.Contains(value);
    }

    public static string Replace(string str, string oldValue, string newValue)
    {
        return str.Replace(oldValue, newValue);
    }
}
