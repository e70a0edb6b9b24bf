/*
 * Converts text between GB2312 and UTF-16 byte buffers using two lookup tables, built once from
 * the framework's code page when the class is first used. Unicode_to_Gb2312 is the entry point,
 * and its flag picks the direction. It walks the source one character at a time and copies ASCII
 * through. Each non-ASCII code goes to ff_convert, which binary-searches the table for that
 * direction. The length helpers size the output only for GB2312 input, which must end in a zero
 * byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace K7
{
    internal class Gb2312
    {
        /// <summary>
        /// Flat pairs [Unicode, GB2312 code] sorted by Unicode, the order in which the
        /// SortedDictionary yields them.
        /// </summary>
        private static ushort[] UincodeToGb2312Array;
        /// <summary>
        /// Flat pairs [GB2312 code, Unicode], ascending by code because row and cell both run
        /// upward; the binary search depends on this order.
        /// </summary>
        private static ushort[] Gb2312ToUnicodeArray;

        /// <summary>
        /// Builds both tables from the framework's GB2312 code page (20936). Codes that it decodes to '?'
        /// are unassigned and left out. A later code overwrites an earlier one with the same Unicode,
        /// so U+2225 keeps A1CE, the code that the code page encodes it to.
        /// </summary>
        static Gb2312()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding gb2312 = Encoding.GetEncoding(20936);
            List<ushort> gb2312ToUnicode = new List<ushort>();
            SortedDictionary<ushort, ushort> unicodeToGb2312 = new SortedDictionary<ushort, ushort>();
            for (int row = 0xA1; row <= 0xF7; row++)
            {
                for (int cell = 0xA1; cell <= 0xFE; cell++)
                {
                    string s = gb2312.GetString(new byte[] { (byte)row, (byte)cell });
                    if (s.Contains('?'))
                    {
                        continue;
                    }
                    // Big-endian packing: row A1 and cell A2 give 0xA1A2.
                    ushort code = (ushort)((row << 8) | cell);
                    gb2312ToUnicode.Add(code);
                    gb2312ToUnicode.Add(s[0]);
                    unicodeToGb2312[s[0]] = code;
                }
            }
            Gb2312ToUnicodeArray = gb2312ToUnicode.ToArray();
            UincodeToGb2312Array = unicodeToGb2312.SelectMany(p => new ushort[] { p.Key, p.Value }).ToArray();
        }

     
        /// <summary>
        /// A byte of 0x80 or more starts a two-byte character that is counted once, so bytes 41 B0
        /// A1 00 give 2. Without a zero byte the scan throws IndexOutOfRangeException.
        /// </summary>
        private static int gb2312_strlen(byte[] str)
        {
            int cnt = 0, i = 0;

            while (str[i] != 0)
            {
                if (str[i] >= 0x80)
                {
                    cnt++;
                    i = i + 2;
                }
                else
                {
                    cnt++;
                    i = i + 1;
                }
            }
            return cnt;
        }

        /// <summary>
        /// Counts raw bytes before the first zero, so 41 B0 A1 00 gives 3.
        /// </summary>
        private static int gb2312_strlen1(byte[] str)
        {
            int cnt = 0, i = 0;

            while (str[i++] != 0)
            {
                cnt++;
            }
            return cnt;
        }


        /// <summary>
        /// With isunicode 0, the source is UTF-16 little-endian and the result is GB2312; otherwise
        /// the source is zero-terminated GB2312 and the result is UTF-16 little-endian. The output
        /// gets no terminator.
        /// </summary>
        public static byte[] Unicode_to_Gb2312(byte[] pu16SrcBuffer, byte isunicode)
        {
            ushort ret;
            int cnt1;
            int dst = 0;
            byte[] pu16DestBuffer = null;
            Int32 i32SrcBufferLen = 0;


            if (isunicode == 0)
            {
                i32SrcBufferLen = pu16SrcBuffer.Length;
                // Each two-byte unit yields at most two bytes, so this length suffices and unused
                // tail bytes stay zero; the length must be even because cnt1+1 is read.
                pu16DestBuffer = new byte[pu16SrcBuffer.Length];
            }
            else
            {
                i32SrcBufferLen = gb2312_strlen1(pu16SrcBuffer);
                // Two bytes per character: for 41 B0 A1 00 this gives 4 bytes, while the loop
                // covers 3 source bytes.
                pu16DestBuffer = new byte[gb2312_strlen(pu16SrcBuffer) * 2];
            }

            dst = 0;
            ushort c1 = 0;
            for (cnt1 = 0; cnt1 < i32SrcBufferLen; cnt1++)
            {
                if (isunicode == 0)
                {
                    c1 = (ushort)((pu16SrcBuffer[cnt1 + 1] << 8) | (pu16SrcBuffer[cnt1]));
                    if (c1 < 0x80)                      /* ASCII chars */
                    {
                        pu16DestBuffer[dst++] = (byte)c1;
                    }
                    else
                    {                                                  /* Non-ASCII chars */
                        // A code missing from the table comes back as 0 and is written as two zero
                        // bytes.
                        ret = ff_convert(c1, isunicode);
                        pu16DestBuffer[dst++] = (byte)((ret >> 8) & 0xFF);//高8位 
                        pu16DestBuffer[dst++] = (byte)(ret & 0xFF);//低8位 
                    }
                    cnt1++;
                }
                else
                {
                    if (pu16SrcBuffer[cnt1] < 0x80)                      /* ASCII chars */
                    {
                        pu16DestBuffer[dst] = pu16SrcBuffer[cnt1];
                        // The high byte of this UTF-16 unit stays zero from allocation.
                        dst = dst + 2;
                    }
                    else
                    {                                                  /* Non-ASCII chars */
                        // Lead byte high, as the constructor keyed the table; the cnt1++ below
                        // skips the trail byte.
                        c1 = (ushort)((pu16SrcBuffer[cnt1] << 8) | (pu16SrcBuffer[cnt1 + 1]));
                        ret = ff_convert(c1, isunicode);
                        pu16DestBuffer[dst++] = (byte)(ret & 0xFF);//低8位 
                        pu16DestBuffer[dst++] = (byte)((ret >> 8) & 0xFF);//高8位 
                        cnt1++;
                    }
                }
            }

            return pu16DestBuffer;
        }

        static private ushort ff_convert(ushort chr, ushort dir)
        {
            ushort c = 0;
            int hi, li, n, mid = 0;

            if (chr < 0x80)
            {
                c = chr;/* ASCII? */
            }
            else
            {
                if (dir > 0)
                {      /* GB2312 to Unicode */
                    // hi counts pairs; the keys sit at even indexes mid*2.
                    li = 0; hi = Gb2312ToUnicodeArray.Length / 2;
                    // li only moves to mid, so each round leaves the ceiling of half the range; 16
                    // rounds reach a single pair for up to 32768 pairs. A break leaves n above
                    // zero, so n == 0 means no match.
                    for (n = 16; n > 0; n--)
                    {
                        mid = li + (hi - li) / 2;
                        if (chr == Gb2312ToUnicodeArray[mid * 2])
                        {
                            break;
                        }
                        else if (chr > Gb2312ToUnicodeArray[mid * 2])
                        {
                            li = mid;
                        }
                        else
                        {
                            hi = mid;
                        }
                    }
                    c = (ushort)((n != 0) ? Gb2312ToUnicodeArray[mid * 2 + 1] : 0);
                }
                else
                {                       /* Unicode to GB2312 */
                    li = 0; hi = UincodeToGb2312Array.Length / 2;

                    for (n = 16; n > 0; n--)
                    {
                        mid = li + (hi - li) / 2;
                        if (chr == UincodeToGb2312Array[mid * 2])
                        {
                            break;
                        }
                        else if (chr > UincodeToGb2312Array[mid * 2])
                        {
                            li = mid;
                        }
                        else
                        {
                            hi = mid;
                        }
                    }
                    c = (ushort)((n != 0) ? UincodeToGb2312Array[mid * 2 + 1] : 0);
                }
            }

            return c;
        }
    }
}
