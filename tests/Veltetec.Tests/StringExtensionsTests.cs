/*
 * Covers string helpers: ASCII-only case changes, quoting with the first quote mark absent from
 * the text, case-aware replacement, and splitting on mixed line breaks.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class StringExtensionsTests
{
    [Fact]
    public void CaseChangesOnlyAsciiLetters()
    {
        // à and Ä lie outside A to Z, so they keep their case.
        Assert.Equal("àbc-Äz", "àBC-ÄZ".ToLowerCase());
        Assert.Equal("àBC-äZ", "àbc-äz".ToUpperCase());
        Assert.Null(((string)null).ToLowerCase());
    }

    [Fact]
    public void ReplaceEscapesTakesTheFirstQuotesTheTextLacks()
    {
        Assert.Equal("\"plain\"", "plain".ReplaceEscapes());
        // The text holds a double quote, so single quotes are used. The next text holds both, so a
        // backtick.
        Assert.Equal("'say \"hi\"'", "say \"hi\"".ReplaceEscapes());
        Assert.Equal("`it's \"x\"`", "it's \"x\"".ReplaceEscapes());
        Assert.Equal("\"<Null>\"", ((string)null).ReplaceEscapes());
    }

    [Fact]
    public void ReplaceWithComparisonReplacesNonOverlappingMatches()
    {
        // Matching resumes after each replacement: "aaa" gives "b" and then the leftover "a".
        Assert.Equal("ba", "aaa".ReplaceWithComparison("aa", "b", StringComparison.Ordinal));
        Assert.Equal("x-x", "Ab-aB".ReplaceWithComparison("ab", "x", StringComparison.OrdinalIgnoreCase));
        // A null replacement deletes the match.
        Assert.Equal("Ab-", "Ab-aB".ReplaceWithComparison("aB", null, StringComparison.Ordinal));
        Assert.Throws<ArgumentException>(() => "abc".ReplaceWithComparison("", "x", StringComparison.Ordinal));
    }

    [Fact]
    public void ReadLinesSplitsMixedLineBreaks()
    {
        var lines = new StringReader("one\r\ntwo\nthree\rfour").ReadLines().ToList();

        Assert.Equal(new[] { "one", "two", "three", "four" }, lines);
    }
}
