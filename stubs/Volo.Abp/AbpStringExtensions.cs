// Stand-in for the framework's string extensions that the module calls.
namespace System;

public static class AbpStringExtensions
{
    /// <summary>A string longer than maxLength is cut to maxLength - 3 characters followed by "...".</summary>
    public static string TruncateWithPostfix(this string str, int maxLength)
    {
        const string postfix = "...";
        if (str.Length <= maxLength)
        {
            return str;
        }

        return maxLength <= postfix.Length ? postfix[..maxLength] : str[..(maxLength - postfix.Length)] + postfix;
    }
}
