/*
 * Tests Gb2312.Unicode_to_Gb2312 in both directions: mode 0 turns UTF-16LE bytes into GB2312, and
 * mode 1 turns zero-terminated GB2312 bytes back into UTF-16LE. Each result is compared as
 * BitConverter's hyphenated hex string.
 */
using System;
using System.Text;
using Xunit;

namespace K7
{
    public class Gb2312Tests
    {
        private static string ToGb2312(string text)
        {
            return BitConverter.ToString(Gb2312.Unicode_to_Gb2312(Encoding.Unicode.GetBytes(text), 0));
        }

        private static string FromGb2312(params byte[] gb2312)
        {
            return BitConverter.ToString(Gb2312.Unicode_to_Gb2312(gb2312, 1));
        }

        [Fact]
        public void UnicodeToGb2312()
        {
            Assert.Equal("D6-D0-CE-C4-41-42-43-00-00-00", ToGb2312("中文ABC"));
            // 32768 two-byte characters plus one make the input longer than 65536 bytes, so the
            // last character must still be converted.
            Assert.EndsWith("D6-D0-41-00", ToGb2312(new string('中', 32768) + "A"));
        }

        [Fact]
        public void Gb2312ToUnicode()
        {
            Assert.Equal("4A-55-41-00", FromGb2312(0xB0, 0xA1, 0x41, 0x00));
            // 65537 bytes of 0x41 followed by one zero byte check conversion past the 64 KiB mark.
            byte[] longText = new byte[65538];
            Array.Fill(longText, (byte)0x41, 0, 65537);
            Assert.EndsWith("41-00-41-00", FromGb2312(longText));
        }

        [Fact]
        public void CharacterMissingFromGb2312GivesZero()
        {
            // The character that is missing from GB2312 becomes a 00-00 pair in the output.
            Assert.Equal("00-00-41-00", ToGb2312("€A"));
        }

        [Fact]
        public void FirstAndLastPairsOfBothTables()
        {
            Assert.Equal("A1-E8-A3-A4", ToGb2312("\u00A4\uFFE5"));
            Assert.Equal("A4-00-E5-FF", FromGb2312(0xA1, 0xE8, 0xA3, 0xA4, 0x00));
            Assert.Equal("A1-A1-F7-FE", ToGb2312("\u3000\u9F44"));
            Assert.Equal("00-30-44-9F", FromGb2312(0xA1, 0xA1, 0xF7, 0xFE, 0x00));
        }

        [Fact]
        public void SharedUnicodeKeepsTheCodePagesCode()
        {
            Assert.Equal("A1-CE", ToGb2312("\u2225"));
            Assert.Equal("25-22-25-22", FromGb2312(0xA1, 0xAC, 0xA1, 0xCE, 0x00));
        }
    }
}
