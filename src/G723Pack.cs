/*
 * Wraps one fixed 125-byte voice packet. Bytes 0–96 hold four 24-byte G.723.1 frames plus a
 * direction byte. Byte 105 holds the destination point, bytes 107–122 a GUID, byte 123 the type
 * and byte 124 an error code. The default constructor prepares an outgoing packet, and the other
 * wraps received bytes for reading.
 */
using System;

namespace TestVoiceNET
{
    class G723Pack
    {
        private const int voiceLen = 4 * 24 + 1;    // [4][24][1]
        private const int lenSuffix = 0x1B;
        private const int lenBuf = 125;
        private byte[] m_Data = new byte[lenBuf];

        public G723Pack()
        {
            Array.Clear(m_Data, 0, m_Data.Length);
            // Index 97, just past the voice area; only the outgoing constructor writes it.
            m_Data[voiceLen] = lenSuffix;
        }

        public G723Pack(int aLen, byte[] aBody)
        {
            Array.Clear(m_Data, 0, m_Data.Length);
            // A body longer than 125 bytes is ignored, leaving zeros that read as tpMaster with no
            // error.
            if (aLen <= lenBuf)
            {
                Array.Copy(aBody, m_Data, aLen);
            }
        }

        public void GetVoice(byte[] aVoice)
        {
            Array.Copy(m_Data, aVoice, voiceLen);
        }

        public void SetVoice(byte[] aVoice)
        {
            Array.Copy(aVoice, m_Data, voiceLen);
        }

        public Guid GetGUID()
        {
            Byte[] byteGuid = new Byte[16];
            Array.Copy(m_Data, 107, byteGuid, 0, 16);
            return new Guid(byteGuid);
        }

        public void SetGUID(Guid aID)
        {
            Array.Copy(aID.ToByteArray(), 0, m_Data, 107, 16);
        }

        public enum typPack : int { tpMaster = 0x00, tpSlave = 0x80, tpLoopRequest = 0x01, tpLoopAnswer = 0x81, tpTraceRequest = 0x02, tpTraceAnswer = 0x82, tpError = 0xFE }
        public void SetTyp(typPack aTyp)
        {
            m_Data[123] = (byte)aTyp;
        }

        public typPack GetTyp()
        {
            return (typPack)m_Data[123];
        }

        public enum codError : int { ceNone = -1, ceBUSY = 0x00, ceBadFormat = 0x01 }
        public codError GetError()
        {
            // Byte 124 counts only in packets typed tpError.
            if (GetTyp() == typPack.tpError) return (codError)m_Data[124];
            return codError.ceNone;
        }

        public void SetDestPoint(int aDestPoint)
        {
            m_Data[105] = (byte)aDestPoint;
        }

        public int Len => lenBuf;

        public byte[] Data => m_Data;

        public static int LenBuf => lenBuf;
    }
}
