// Stand-in for the program's conversion library (ConversionWrapper).
using System;

namespace ConversionWrapper
{
    public static class ConversionDllWrapper
    {
        /// <summary>
        /// The decimal PIN text as the four bytes of its uint in machine byte order, as a device PIN
        /// is read.
        /// </summary>
        public static byte[] DeConvert(string text)
        {
            return BitConverter.GetBytes(uint.Parse(text));
        }
    }
}
