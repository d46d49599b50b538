/*
 * Reads integers stored least-significant byte first. Each reader decodes in place on a
 * little-endian host and only reverses a copy of the bytes on a big-endian host.
 * ToLittleEndianBytes applies the same rule to a whole array.
 */
using System;

using log4net;

namespace ToolsHelper.BackupTools
{
    public class LittleEndianBitConverter
    {
        public static short ToInt16(byte[] value, int startIndex)
        {

            // On a little-endian host this is a direct BitConverter read, so bytes 0x02,0x01 give
            // 0x0102 = 258.
            return !BitConverter.IsLittleEndian ?
                BitConverter.ToInt16(LittleEndianBitConverter.ReverseBytes(value, startIndex, 2), 0) :
                 BitConverter.ToInt16(value, startIndex);
        }
        public static ushort ToUInt16(byte[] value, int startIndex)
        {
            return !BitConverter.IsLittleEndian ?
                BitConverter.ToUInt16(LittleEndianBitConverter.ReverseBytes(value, startIndex, 2), 0) :
                 BitConverter.ToUInt16(value, startIndex);
        }
        public static int ToInt32(byte[] value, int startIndex)
        {
            return !BitConverter.IsLittleEndian ?
                BitConverter.ToInt32(LittleEndianBitConverter.ReverseBytes(value, startIndex, 4), 0) :
                 BitConverter.ToInt32(value, startIndex);
        }
        public static uint ToUInt32(byte[] value, int startIndex)
        {

            return !BitConverter.IsLittleEndian ?
                BitConverter.ToUInt32(LittleEndianBitConverter.ReverseBytes(value, startIndex, 4), 0) :
                 BitConverter.ToUInt32(value, startIndex);
        }
        public static long ToInt64(byte[] value, int startIndex)
        {
            return !BitConverter.IsLittleEndian ?
                BitConverter.ToInt64(LittleEndianBitConverter.ReverseBytes(value, startIndex, 8), 0) :
                 BitConverter.ToInt64(value, startIndex);
        }
        /// <summary>
        /// On a little-endian host the caller's own array is returned and startIndex is ignored, so
        /// writes to the result change the input. On a big-endian host a new reversed array of
        /// value.Length bytes is returned.
        /// </summary>
        public static byte[] ToLittleEndianBytes(byte[] value, int startIndex)
        {
            if (!BitConverter.IsLittleEndian)
            {
                return LittleEndianBitConverter.ReverseBytes(value, startIndex, value.Length);
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Same reversal as BigEndianBitConverter.ReverseBytes, but private to this class.
        /// </summary>
        private static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            int highIndex = count;
            byte[] reversed = new byte[count];
            for (int i = offset; i < offset + count; i++)
            {
                reversed[--highIndex] = inArray[i];
            }

            return reversed;
        }
    }
}
