/*
 * Reads signed and unsigned 16-, 32- and 64-bit integers stored most-significant byte first from a
 * byte array, whatever the host's byte order. On a little-endian host each reader has ReverseBytes
 * copy the needed bytes, reversed, into a new array and decodes that from index 0. On a big-endian
 * host it decodes the caller's array in place.
 */
using System;

using log4net;

namespace ToolsHelper.BackupTools
{
    public class BigEndianBitConverter
    {
        public static short ToInt16(byte[] value, int startIndex)
        {
            
            // Example: bytes 0x01,0x02 at startIndex read as 0x0102, i.e. 258, on either kind of
            // host.
            return BitConverter.IsLittleEndian ?
                BitConverter.ToInt16(BigEndianBitConverter.ReverseBytes(value, startIndex, 2), 0) :
                 BitConverter.ToInt16(value, startIndex);
        }
        public static ushort ToUInt16(byte[] value, int startIndex)
        {
            return BitConverter.IsLittleEndian ?
                BitConverter.ToUInt16(BigEndianBitConverter.ReverseBytes(value, startIndex, 2), 0) :
                 BitConverter.ToUInt16(value, startIndex);
        }
        public static int ToInt32(byte[] value, int startIndex)
        {
            return BitConverter.IsLittleEndian ?
                BitConverter.ToInt32(BigEndianBitConverter.ReverseBytes(value, startIndex, 4), 0) :
                 BitConverter.ToInt32(value, startIndex);
        }
        public static uint ToUInt32(byte[] value, int startIndex)
        {

            return BitConverter.IsLittleEndian ?
                BitConverter.ToUInt32(BigEndianBitConverter.ReverseBytes(value, startIndex, 4), 0) :
                 BitConverter.ToUInt32(value, startIndex);
        }
        public static long ToInt64(byte[] value, int startIndex)
        {
            return BitConverter.IsLittleEndian ?
                BitConverter.ToInt64(BigEndianBitConverter.ReverseBytes(value, startIndex, 8), 0) :
                 BitConverter.ToInt64(value, startIndex);
        }

        /// <summary>
        /// Copies count bytes starting at offset into a new array, last byte first. For example,
        /// offset 1 and count 2 over {0x0A,0x0B,0x0C} give {0x0C,0x0B}. The input array is not
        /// modified.
        /// </summary>
        public static byte[] ReverseBytes(byte[] inArray, int offset, int count)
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
