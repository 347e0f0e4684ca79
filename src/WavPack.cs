/*
 * Holds one block of up to 960 PCM samples plus a valid length. The array is always 960 long, and
 * samples past Len start as zero.
 */
using System;

namespace TestVoiceNET
{
    class WavPack
    {
        // [960] samples, 1920 bytes
        private const int lenBuf = 960;
        private int m_Len = 0;
        private short[] m_Data = new short[lenBuf];

        public WavPack()
        {
            m_Len = 0;
        }

        public WavPack(int aLen, short[] aData)
        {
            // A length over 960 is clamped, so 1000 copies 960 samples.
            m_Len = (aLen <= lenBuf) ? aLen : lenBuf;
            Array.Copy(aData, m_Data, m_Len);
        }

        public WavPack(WavPack aPack)
        {
            m_Len = aPack.m_Len;
            Array.Copy(aPack.m_Data, m_Data, m_Len);
        }

        public int Len => m_Len;

        public short[] Data => m_Data;
    }
}
