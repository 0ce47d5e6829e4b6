/*
 * Pins the expected output of the IChecking helpers: validators, number parsing with fallbacks,
 * text cleaning, display formatting with limits, and URL, escape and hash encodings. Each fact
 * calls the helpers with literal inputs and needs no server or request context.
 */
using ICore;
using Xunit;

public class CheckingTests
{
    [Fact]
    public void InputChecks()
    {
        // IsInts takes a comma-separated list of digit runs. An empty item between commas fails,
        // and so does a blank string.
        Assert.True(IChecking.IsInts("12,345,6"));
        Assert.False(IChecking.IsInts("12,,3"));
        Assert.False(IChecking.IsInts(" "));
        Assert.True(IChecking.IsEmail("guest.one@mail.example.com"));
        Assert.False(IChecking.IsEmail("guest@"));
        Assert.True(IChecking.IsMobile("13812345678"));
        Assert.True(IChecking.IsMobile("15912345678"));
        Assert.False(IChecking.IsMobile("15112345678"));
        // A single-digit month and day pass, but month 13 fails, so the value is checked as a date
        // and not only by its shape.
        Assert.True(IChecking.IsDate("1998-8-7"));
        Assert.False(IChecking.IsDate("1998-13-7"));
        Assert.True(new IChecking().IsUserStr("guest_01-a"));
        Assert.False(new IChecking().IsUserStr("guest 01"));
        Assert.False(new IChecking().IsUserStr(""));
    }

    [Fact]
    public void NumberParsing()
    {
        Assert.Equal(42, IChecking.IntParse("42"));
        // Null or non-numeric text gives 0, or the second argument when one is passed, as blank
        // and "4x" giving 7 show below.
        Assert.Equal(0, IChecking.IntParse(null));
        Assert.Equal(0, IChecking.IntParse("4x"));
        Assert.Equal(7, IChecking.IntParse(" ", 7));
        Assert.Equal(7, IChecking.IntParse("4x", 7));
        Assert.Equal(2.5f, IChecking.FloatParse("2.5"));
        Assert.Equal(0f, IChecking.FloatParse(""));
    }

    [Fact]
    public void TextCleaning()
    {
        Assert.Equal("ab", IChecking.StrToEmpty(" a'b "));
        Assert.Equal(string.Empty, IChecking.StrToEmpty(null));
        // The length cut comes before the quote is removed: " a'bcd " trims to "a'bcd", its first
        // 3 characters are "a'b", and dropping the quote leaves "ab".
        Assert.Equal("ab", IChecking.StrToEmpty(" a'bcd ", 3));
        Assert.Equal("&#39a&#34", IChecking.StrToHtml(" 'a\" "));
        Assert.Equal("a\nbc", IChecking.StrHtmlToEmpty("<p>a<BR><b>b</b>c</p>"));
        Assert.Equal("ab", IChecking.StrFilterScript("a<SCRIPT>alert(1)</script>b"));
        Assert.Equal("ab", IChecking.StrFilterScript("a<script>\nalert(1)\n</script>b"));
        Assert.Equal("<p>text</p>", IChecking.StrFilterWord("<html><!-- c --><p class=MsoNormal style='x:y'><span>text</span></p></html>"));
        // Runs of ASCII spaces and of full-width spaces both collapse to one ASCII space.
        Assert.Equal("a b c", IChecking.StrSingleEmpty("a   b　　c"));
        Assert.Equal("hot", IChecking.StrGetLeft("hotel room", 3));
        // The last octet is replaced by a star. Text that is not an address gives an empty string.
        Assert.Equal("192.168.1.*", IChecking.StrToIp("192.168.1.20"));
        Assert.Equal(string.Empty, IChecking.StrToIp("localhost"));
    }

    [Fact]
    public void DisplayText()
    {
        // Encoding.Default 在 Mono 下为 UTF-8：汉字计 3 字节
        Assert.Equal(8, IChecking.StrLength("ab酒店"));
        Assert.Equal(0, IChecking.StrLength(" "));
        Assert.Equal("<font title=\"abc\">abc</font>", IChecking.StrTitle("abc", 2));
        // The title keeps the full text. With a limit of 2 the visible part is the first three
        // characters, for short and long input alike.
        Assert.Equal("<font title=\"abcdefgh\">abc</font>", IChecking.StrTitle("abcdefgh", 2));
        Assert.Equal("a <font color='#FF0000'>hotel</font> b", IChecking.StrToRed("a hotel b", 100, new[] { "hotel" }));
        Assert.Equal(" ... good <font ...",
            IChecking.StrToRed("a good hotel in the city center", 10, new[] { "hotel" }));
        Assert.Equal("see <a href=\"http://a.example/x\" target='_blank'>http://a.example/x</a> now",
            IChecking.StrToA("see http://a.example/x now"));
        Assert.Equal("<a href=\"http://www.a.example\" target='_blank'>www.a.example</a>", IChecking.StrToA("www.a.example"));
    }

    [Fact]
    public void Encodings()
    {
        Assert.Equal("7a57a5a743894a0e", IChecking.StrToMd5("admin"));
        Assert.Equal("%d6%d0a+b", IChecking.StrToUrl("中a b"));
        Assert.Equal("中a b", IChecking.StrUrlDecode("%d6%d0a+b"));
        Assert.Equal(string.Empty, IChecking.StrToUrl(" "));
        // Escape uses the %u form for non-ASCII characters and a lowercase %2f for the slash.
        // UnEscape(null) gives an empty string.
        Assert.Equal("%u9152%2fhotel", IChecking.Escape("酒/hotel"));
        Assert.Equal("酒/hotel", IChecking.UnEscape("%u9152%2fhotel"));
        Assert.Equal(string.Empty, IChecking.UnEscape(null));
    }
}
