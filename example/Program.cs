using System;
using System.Text;

namespace K7
{
    /// <summary>
    /// For each text on the command line, prints its GB2312 bytes, then the text read back from
    /// those bytes with a zero byte appended.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            foreach (string text in args)
            {
                byte[] gb2312 = Gb2312.Unicode_to_Gb2312(Encoding.Unicode.GetBytes(text), 0);
                Console.WriteLine(BitConverter.ToString(gb2312));
                byte[] terminated = new byte[gb2312.Length + 1];
                gb2312.CopyTo(terminated, 0);
                Console.WriteLine(Encoding.Unicode.GetString(Gb2312.Unicode_to_Gb2312(terminated, 1)));
            }
        }
    }
}
