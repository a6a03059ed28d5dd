/*
 * String helpers for the rest of the program: null-tolerant emptiness and prefix/suffix tests,
 * ASCII-only case conversion, interning, line reading, quoting a value for display, and substring
 * replacement under a chosen comparison. The overloads of EqualsText, StartsWithText, EndsWithText
 * and ReplaceText that take no comparison all read ThreadComparison. ThreadComparison resolves a
 * per-thread setting first and falls back to the shared DefaultComparison, so changing either one
 * changes how those calls match text.
 */
using JetBrains.Annotations;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal static class StringExtensions
{
    /// <summary>
    /// Shared by every thread that has not assigned ThreadComparison; changing it affects all such
    /// threads at once.
    /// </summary>
    public static StringComparison DefaultComparison { get; set; } = StringComparison.Ordinal;

    /// <summary>
    /// ThreadStatic gives each thread its own copy, and it stays null until that thread assigns
    /// ThreadComparison.
    /// </summary>
    [CanBeNull, ThreadStatic]
    private static StringComparison? threadStringComparison = null;

    /// <summary>
    /// Each entry is an opening and a closing quote character. Their order is the order in which
    /// ReplaceEscapes tries them.
    /// </summary>
    private static readonly char[][] QuotePairs = new[]
    {
        "\"\"", "''", "``", "\u201C\u201D", "\u2018\u2019", "\u00AB\u00BB", "\u300C\u300D", "\u300E\u300F"
    }.Select(s => s.ToCharArray()).ToArray();

    [NotNull]
    public static StringComparison ThreadComparison
    {
        // Once a thread assigns a value, that thread no longer follows later changes to
        // DefaultComparison, because the setter cannot store null back.
        get => threadStringComparison ?? DefaultComparison;
        set => threadStringComparison = value;
    }

    public static bool IsEmptyText([CanBeNull, NoEnumeration] this string str) => string.IsNullOrEmpty(str);
    public static bool IsBlankText([CanBeNull, NoEnumeration] this string str) => string.IsNullOrWhiteSpace(str);
    /// <summary>
    /// Returns true for an empty string. A null string throws when Length is read.
    /// </summary>
    public static bool IsAllWhiteSpace([NotNull, NoEnumeration] this string str)
    {
        for (int i = 0; i < str.Length; i++)
        {
            if (!char.IsWhiteSpace(str[i]))
                return false;
        }

        return true;
    }

    [ContractAnnotation("null => halt")]
    public static string FindInterned(this string s) => string.IsInterned(s ?? throw new ArgumentNullException(nameof(s)));
    [ContractAnnotation("null => halt")]
    public static string Intern(this string s) => string.Intern(s ?? throw new ArgumentNullException(nameof(s)));

    public static string ToLowerCase([CanBeNull] this string str)
    {
        // Null, empty and whitespace-only input is returned as the same instance, without copying.
        if (str.IsBlankText()) return str;
        var sb = new System.Text.StringBuilder(str.Length);
        for (int i = 0; i < str.Length; i++)
        {
            char c = str[i];
            // Only ASCII letters change: 'A' (65) plus 32 becomes 'a' (97). Accented and other
            // non-ASCII letters pass through unchanged.
            if (c >= 'A' && c <= 'Z')
                sb.Append((char)(c + 32));
            else
                sb.Append(c);
        }

        return sb.ToString();
    }

    public static string ToUpperCase([CanBeNull] this string str)
    {
        if (str.IsBlankText()) return str;
        var sb = new System.Text.StringBuilder(str.Length);
        for (int i = 0; i < str.Length; i++)
        {
            char c = str[i];
            // Mirror of ToLowerCase: only 'a' to 'z' shift down by 32, so 'z' (122) becomes 'Z'
            // (90).
            if (c >= 'a' && c <= 'z')
                sb.Append((char)(c - 32));
            else
                sb.Append(c);
        }

        return sb.ToString();
    }

    public static bool EqualsText([CanBeNull] this string s1, [CanBeNull] string s2) => string.Equals(s1, s2, ThreadComparison);

    public static bool EqualsText([CanBeNull] this string s1, [CanBeNull] string s2, StringComparison comparisonType) => string.Equals(s1, s2, comparisonType);

    public static bool StartsWithText([CanBeNull] this string str, [CanBeNull] string value) => str != null && value != null && str.StartsWith(value, ThreadComparison);

    public static bool StartsWithText([CanBeNull] this string str, [CanBeNull] string value, StringComparison comparisonType) => str != null && value != null && str.StartsWith(value, comparisonType);

    public static bool StartsWithText([CanBeNull] this string str, [CanBeNull] string value, bool ignoreCase, [CanBeNull] System.Globalization.CultureInfo culture) => str != null && value != null && str.StartsWith(value, ignoreCase, culture);

    /// <summary>
    /// IsEmptyText also treats null as empty, so a null str returns false here instead of throwing.
    /// </summary>
    public static bool StartsWithChar([NotNull] this string str, char value) => !str.IsEmptyText() && str[0] == value;

    public static bool StartsWithAnyOf([NotNull] this string str, [NotNull] IEnumerable<char> values) => !str.IsEmptyText() && values.Contains(str[0]);

    public static bool StartsWithAnyOf([NotNull] this string str, [NotNull] params char[] values) => str.StartsWithAnyOf(values.AsEnumerable());

    public static bool EndsWithText([CanBeNull] this string str, [CanBeNull] string value) => str != null && value != null && str.EndsWith(value, ThreadComparison);

    public static bool EndsWithText([CanBeNull] this string str, [CanBeNull] string value, StringComparison comparisonType) => str != null && value != null && str.EndsWith(value, comparisonType);

    public static bool EndsWithText([CanBeNull] this string str, [CanBeNull] string value, bool ignoreCase, [CanBeNull] System.Globalization.CultureInfo culture) => str != null && value != null && str.EndsWith(value, ignoreCase, culture);

    public static bool EndsWithChar([NotNull] this string str, char value) => !str.IsEmptyText() && str.Last() == value;

    public static bool EndsWithAnyOf([NotNull] this string str, [NotNull] IEnumerable<char> values) => !str.IsEmptyText() && values.Contains(str.Last());

    public static bool EndsWithAnyOf([NotNull] this string str, [NotNull] params char[] values) => str.EndsWithAnyOf(values.AsEnumerable());

    /// <summary>
    /// Reading is lazy, so the check and any exception happen while the caller enumerates, not when
    /// ReadLines is called.
    /// </summary>
    public static IEnumerable<string> ReadLines(this TextReader reader)
    {
        char[][] ends;
        if (Environment.NewLine == "\r\n")
            ends = new char[2][] {
                new char[] { '\r', '\n' },
                new char[] { '\n', '\r' }
            };
        else //assume \n\r
            ends = new char[][] { new char[] { '\n', '\r' }, new char[] { '\r', '\n' } };
        // A line that contains any character of this pair throws.
        char[] wrong = ends[1];

        //assume no mix-lines, so:

        string temp;
        while ((temp = reader.ReadLine()) != null)
        {
            if (temp.IndexOfAny(wrong) >= 0)
                throw new ArgumentException($"Uses mixed line breaks! Plz consider rewrite it. temp: {temp}");
            yield return temp;
        }
    }

    public static string ReplaceEscapes([CanBeNull] this string val)
    {
        // Null becomes the visible text <Null> wrapped in double quotes.
        if (val == null) return "\"<Null>\"";
        foreach (char[] quotes in QuotePairs)
        {
            // The first pair whose characters are both absent wraps the value unchanged. For
            // example, He said "hi" contains a double quote but no apostrophe, so it becomes 'He
            // said "hi"'.
            if (val.IndexOfAny(quotes) < 0)
                return quotes[0] + val + quotes[1];
        }

        // Reached only when the value contains a character from every pair. Newlines and double
        // quotes are then backslash-escaped inside plain double quotes.
        return $"\"{val.Replace("\n", "\\n").Replace("\"", "\\\"")}\"";
    }

    [Pure]
    public static string ReplaceWithComparison([NotNull] this string source, [CanBeNull] string oldValue, [CanBeNull] string newValue, StringComparison comparisonType)
    {
        // An empty oldValue would match at the same index forever, because idx would advance by
        // zero.
        if (oldValue.IsEmptyText()) throw new ArgumentException(null, "oldValue is null or empty");
        // A null newValue deletes each match.
        newValue = newValue ?? "";
        if (source.IsEmptyText()) return source;

        System.Text.StringBuilder sb = new System.Text.StringBuilder(source.Length);

        int copyFrom = 0, oldValueLen = oldValue.Length;
        int idx = source.IndexOf(oldValue, comparisonType);

        while (idx != -1)
        {
            sb.Append(source.Substring(copyFrom, idx - copyFrom));
            sb.Append(newValue);
            // Scanning resumes after the whole match, so matches never overlap. Replacing "aa"
            // with "b" in "aaa" finds index 0, appends "b", then searches from 2, finds nothing,
            // and appends "a" to give "ba".
            idx += oldValueLen;
            copyFrom = idx;
            idx = source.IndexOf(oldValue, idx, comparisonType);
        }

        return sb.Append(source.Substring(copyFrom)).ToString();
    }

    [Pure]
    public static string ReplaceText([NotNull] this string source, [CanBeNull] string oldValue, [CanBeNull] string newValue) => source.ReplaceWithComparison(oldValue, newValue, ThreadComparison);
}
