/*
 * Keeps a growing byte list. PushInt appends 32-bit unsigned values with the most significant byte
 * first, and PopUInt reads them back in the same order. Each PopUInt advances Position, which
 * starts at zero, by four.
 */
using System;
using System.Collections.Generic;

namespace Mag.ClassLibrary
{
    /// <summary>
    /// 字节缓冲：按网络字节序（大端）写入和读出整数
    /// </summary>
    public class ByteBuffer
    {
        private readonly List<byte> mBytes;

        public ByteBuffer()
        {
            mBytes = new List<byte>();
        }

        public ByteBuffer(byte[] buffer)
        {
            mBytes = new List<byte>(buffer);
        }

        /// <summary>
        /// 读取位置
        /// </summary>
        public int Position { get; private set; }

        /// <summary>
        /// 缓冲中的字节数
        /// </summary>
        public int Length { get { return mBytes.Count; } }

        public void PushInt(UInt32 value)
        {
            mBytes.Add((byte)(value >> 24));
            mBytes.Add((byte)(value >> 16));
            mBytes.Add((byte)(value >> 8));
            mBytes.Add((byte)value);
        }

        public UInt32 PopUInt()
        {
            // For example, PushInt(258) stores 00 00 01 02, which this line turns back into 258.
            // If fewer than four bytes remain after Position, the list indexer throws.
            UInt32 value = ((UInt32)mBytes[Position] << 24) | ((UInt32)mBytes[Position + 1] << 16) |
                           ((UInt32)mBytes[Position + 2] << 8) | mBytes[Position + 3];
            Position += 4;
            return value;
        }

        public byte[] ToByteArray()
        {
            return mBytes.ToArray();
        }
    }
}
