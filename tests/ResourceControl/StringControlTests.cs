/*
 * Covers StringControl's text helpers: CSV splitting with quoted fields, hex text to and from
 * bytes, byte-array compare and search, dotted IP parsing, regex-based format checks and code-page
 * detection for Japanese text. The instance methods report failure by returning null and setting
 * error, while the static checks return false. Each test builds its own StringControl, so an error
 * from one test cannot carry into another.
 */
using System.Text;
using Xunit;
using FenvoBex.ResourceControl;

namespace Tests.ResourceControl
{
    public class StringControlTests
    {
        [Fact]
        public void CsvSplitKeepsQuotedTagsAndTheLastField()
        {
            var sc = new StringControl();
            // Quotes group b,c into one field and are stripped. An empty field between commas
            // survives, and the last field after the final comma is kept.
            Assert.Equal(new[] { "a", "b,c", "", "d" }, sc.SplitCSVString("a,\"b,c\",,d", ','));
            Assert.Null(sc.SplitCSVString(null, ','));
            Assert.NotEqual("", sc.error);
        }

        [Fact]
        public void HexConversions()
        {
            var sc = new StringControl();
            // Dashes, colons and spaces all act as separators. With no separators and an odd digit
            // count, ABC parses as 0A then BC, so the lone leading digit forms its own byte.
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0x2C, 0x3D }, sc.hexa_to_byte("0a-1B:2c 3d"));
            Assert.Equal(new byte[] { 0x0A, 0xBC }, sc.hexa_to_byte("ABC"));
            Assert.Null(sc.hexa_to_byte("zz"));
            Assert.Null(sc.hexa_to_byte(""));
            Assert.Equal("0A:FF", sc.byte_to_hexa(new byte[] { 0x0A, 0xFF }, ":"));
            // string_to_hexa joins bytes with '-', and hexa_to_string accepts spaces when
            // reversing it.
            Assert.Equal("41-42", sc.string_to_hexa("AB"));
            Assert.Equal("AB", sc.hexa_to_string("41 42"));
            Assert.Equal(new byte[] { 0x41, 0x42 }, sc.string_to_byte("AB"));
            // Offset and length count bytes. In UTF-16, bytes 4 to 7 are the third and fourth
            // characters, c and d.
            Assert.Equal("cd", sc.ToStringFromByteArray(Encoding.Unicode.GetBytes("abcdef"), 4, 4));
        }

        [Fact]
        public void ByteCompareAndSearch()
        {
            var sc = new StringControl();
            byte[] data = { 1, 2, 3, 4, 2, 3, 9 };
            // Only the first n bytes are compared. A pattern shorter than n returns false rather
            // than matching.
            Assert.True(sc.ByteArrayComp(data, new byte[] { 1, 2, 3 }, 3));
            Assert.False(sc.ByteArrayComp(data, new byte[] { 1, 2, 4 }, 3));
            Assert.False(sc.ByteArrayComp(data, new byte[] { 1, 2 }, 3));
            // The start index skips earlier matches: from index 2, the next 2,3 is at 4. A pattern
            // that never occurs returns -1.
            Assert.Equal(1, sc.SearchByteArray(data, new byte[] { 2, 3 }, 0, 2));
            Assert.Equal(4, sc.SearchByteArray(data, new byte[] { 2, 3 }, 2, 2));
            Assert.Equal(6, sc.SearchByteArray(data, new byte[] { 9 }, 0, 1));
            Assert.Equal(-1, sc.SearchByteArray(data, new byte[] { 3, 2 }, 0, 2));
        }

        [Fact]
        public void IpTextToBytes()
        {
            var sc = new StringControl();
            Assert.Equal(new[] { 192, 168, 0, 10 }, sc.ToByteIPArrayFromString("192.168.0.10"));
            // Text with fewer than four dotted parts gives null and sets error.
            Assert.Null(sc.ToByteIPArrayFromString("10.1"));
            Assert.NotEqual("", sc.error);
        }

        [Fact]
        public void Checks()
        {
            Assert.True(StringControl.CheckRegularExpression("2010-01-02", "^[0-9]{4}-"));
            // An invalid pattern, such as an unclosed group, yields false instead of throwing.
            Assert.False(StringControl.CheckRegularExpression("x", "("));
            Assert.True(StringControl.CheckMailAddress("taro@example.jp"));
            Assert.False(StringControl.CheckMailAddress("taro example@jp"));
            Assert.True(StringControl.CheckTelNumber("03-1234-5678"));
            // The phone check requires hyphens between the digit groups.
            Assert.False(StringControl.CheckTelNumber("0312345678"));
        }

        [Fact]
        public void EncodingDetection()
        {
            const string text = "日本語のテキストです";
            // The same text encoded as Shift-JIS, EUC-JP or ISO-2022-JP is told apart by code
            // page. UTF-8 and UTF-16 come back as the standard Encoding objects, while plain ASCII
            // or bytes with a control character give null.
            Assert.Equal(932, StringControl.GetCode(Encoding.GetEncoding(932).GetBytes(text)).CodePage);
            Assert.Equal(51932, StringControl.GetCode(Encoding.GetEncoding(51932).GetBytes(text)).CodePage);
            Assert.Equal(50220, StringControl.GetCode(Encoding.GetEncoding(50220).GetBytes(text)).CodePage);
            Assert.Equal(Encoding.UTF8, StringControl.GetCode(Encoding.UTF8.GetBytes(text)));
            Assert.Equal(Encoding.Unicode, StringControl.GetCode(Encoding.Unicode.GetBytes("abc")));
            Assert.Null(StringControl.GetCode(new byte[] { 0x41, 0x01, 0x42 }));
            Assert.Null(StringControl.GetCode(Encoding.ASCII.GetBytes("plain")));
        }
    }
}
