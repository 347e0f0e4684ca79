/*
 * Bridges the sound card and the LKDSPro library with G.723.1 voice. Each captured block reaches
 * Put, which either encodes it or, while listening, substitutes a stored filler. OutVoice then
 * sends it as a G723Pack to the chosen LU index. Received voice is decoded by PutG723 into
 * m_OutQueue, which CopyWav's playing thread reads. m_Lock keeps Stop from running while a
 * received packet is being decoded.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using LKDSProLib;

namespace TestVoiceNET
{
    partial class SoftCodec : CopyWav
    {
        public const int G723_FRAME = 4;
        public const int G723_FRAME_SIZE = 24;
        /// <summary>
        /// 4 × 24 = 96 bytes of coded voice per block.
        /// </summary>
        public const int G723_SIZE = G723_FRAME * G723_FRAME_SIZE;
        public const int WAV_FRAME_SIZE = 240;
        /// <summary>
        /// 4 × 240 = 960 samples, exactly one CopyWav block; 240 samples last 30 ms at 8 kHz.
        /// </summary>
        public const int WAV_SIZE = G723_FRAME * WAV_FRAME_SIZE;

        /// <summary>
        /// Put and PutG723 hand each coder or decoder call one 240-sample frame and one 24-byte
        /// slot.
        /// </summary>
        [DllImport("BoODLL.dll", EntryPoint = "Init_G723_1")]
        static extern void Init_G723_1();
        [DllImport("BoODLL.dll", EntryPoint = "Coder_G723_1")]
        static extern unsafe void Coder_G723_1(Int16* DataBuff, Byte* Vout);
        [DllImport("BoODLL.dll", EntryPoint = "Decoder_G723_1")]
        unsafe static extern void Decoder_G723_1(Int16* DataBuff, Byte* Vinp);

        private WavPackQueue m_OutQueue;
        private int m_CountNulOut;

        private int m_IndexLU;
        private int m_Point;
        private Guid m_Id;

        private Form1 m_Form;

        private byte m_Direct;
        private const byte sdToLift = 0x5F;
        private const byte sdToDisp = 0x50;

        private System.Threading.EventWaitHandle m_Lock;

        public void Start(int aIndexLU, int aPoint)
        {
            m_IndexLU = aIndexLU;
            m_Point = aPoint;
            // A fresh id per session, written into every outgoing packet.
            m_Id = Guid.NewGuid();

            // Codec state is initialised before the base Start launches the threads that call the
            // coder.
            Init_G723_1();
            Start();
        }

        public void Stop()
        {
            // Waits out any PutG723 in progress, since base.Stop's Break also writes to
            // m_OutQueue.
            m_Lock.WaitOne();
            base.Stop();

            byte[] lVoice = new byte[G723_SIZE + 1];
            Array.Clear(lVoice, 0, lVoice.Length);
            // After the threads stop, one last packet goes out with zeroed voice and the id
            // cleared to Guid.Empty.
            m_Id = Guid.Empty;
            OutVoice(lVoice);

            m_Lock.Set();
        }

        private LKDSMngProClass m_LKDSPro;

        private void LKDSPro_ReceiveVoice(uint NumLB, uint LenMsg, ref byte pMsg)
        {
            // The native message is copied into a managed array before any field is read.
            byte[] lMsg = new byte[LenMsg];
            unsafe
            {
                fixed (byte* ptrRef = &pMsg)
                {
                    Marshal.Copy((IntPtr)ptrRef, lMsg, 0, (int)LenMsg);
                }
            }
            G723Pack lPackG723 = new G723Pack((int)LenMsg, lMsg);
            if (lPackG723.GetError() != G723Pack.codError.ceNone)
            {
                // Stops only a running session, so error packets arriving after a stop are just
                // dropped.
                if (IsStart)
                {
                    m_Form.PutLog("LU index: " + m_IndexLU.ToString() + " - unavailable or busy");
                    m_Form.Stop();
                }
                return;
            }

            byte[] lVoice = new byte[G723_SIZE + 1];
            lPackG723.GetVoice(lVoice);
            PutG723(lVoice.Length, lVoice);
        }

        private void LKDSPro_ReceiveMsg(uint NumLB, uint LenMsg, ref byte pMsg)
        {
            byte[] lMsg = new byte[LenMsg];
            unsafe
            {
                fixed (byte* ptrRef = &pMsg)
                {
                    Marshal.Copy((IntPtr)ptrRef, lMsg, 0, (int)LenMsg);
                }
            }

            // Bytes up to index 11 are read, so shorter messages are ignored.
            if (lMsg.Length < 12) return;

            int lMesClass = lMsg[2];
            int lMesCode = lMsg[7];
            // Byte 9 = 0x03 with bit 0x20 set in byte 8 gives point 0x13, which is 19.
            int lLogicalPoint = lMsg[9] & 15;
            if ((lMsg[8] & 0x20) != 0) lLogicalPoint |= 0x10;

            bool lNeedProc;
            // Code 0x19 always qualifies, and 0x1A only for points 1–4, 7 and 8.
            switch (lMesCode)
            {
                case 0x19:
                    lNeedProc = true;
                    break;
                case 0x1A:
                    switch (lLogicalPoint)
                    {
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 7:
                        case 8:
                            lNeedProc = true;
                            break;
                        default:
                            lNeedProc = false;
                            break;
                    }
                    break;
                default:
                    lNeedProc = false;
                    break;
            }
            if (lNeedProc)
            {
                if ((lMsg[11] & 0x10) != 0)
                {
                    m_Form.PutLog("Call from LU index: " + NumLB.ToString());
                }
            }
        }

        public override unsafe void Put(WavPack aPack)
        {
            byte[] lVoice = new byte[G723_SIZE + 1];
            Int16[] lPCM = new Int16[WAV_SIZE];

            // Listening: the filler is sent for each of the first five blocks, then only on even
            // counts. Counts 6 and 8 are sent, while 7 and 9 are skipped.
            if (m_Direct == sdToDisp)
            {
                m_CountNulOut++;
                if ((m_CountNulOut > 5) && ((m_CountNulOut % 2) != 0)) return;
                Array.Copy(m_NulOutG723, lVoice, lVoice.Length);
            }
            else
            {
                // Speaking: four 240-sample slices are encoded into four 24-byte frames, and the
                // direction byte follows at index 96.
                Array.Copy(aPack.Data, lPCM, WAV_SIZE);
                for (int i = 0; i < G723_FRAME; i++)
                {
                    fixed (Int16* pPCM = &lPCM[WAV_FRAME_SIZE * i])
                    {
                        fixed (Byte* pVoice = &lVoice[G723_FRAME_SIZE * i])
                        {
                            Coder_G723_1(pPCM, pVoice);
                        }
                    }
                }
                lVoice[G723_SIZE] = m_Direct;
                // Resetting the count makes the next listening period start again with five blocks
                // in a row.
                m_CountNulOut = 0;
            }
            OutVoice(lVoice);
        }

        public void OutVoice(byte[] aVoice)
        {
            G723Pack lPackG723 = new G723Pack();
            lPackG723.SetTyp(G723Pack.typPack.tpMaster);
            lPackG723.SetVoice(aVoice);
            lPackG723.SetDestPoint(m_Point);
            lPackG723.SetGUID(m_Id);

            byte[] lMsg = new byte[lPackG723.Len];
            Array.Copy(lPackG723.Data, lMsg, lPackG723.Len);
            // The first byte is passed by ref as the start of the 125-byte packet.
            m_LKDSPro.SendVoice((uint)m_IndexLU, (uint)lPackG723.Len, ref lMsg[0]);
        }

        public override void Read(out WavPack aPack)
        {
            m_OutQueue.Read(out aPack);
        }

        public override void Break()
        {
            // An empty pack, which wakes a Read blocked in Playing.
            m_OutQueue.Put(new WavPack());
        }

        public unsafe void PutG723(int aLenVoice, byte[] aVoice)
        {
            m_Lock.WaitOne();
            Int16[] lPCM = new Int16[WAV_SIZE];
            for (int i = 0; i < G723_FRAME; i++)
            {
                // In G.723.1 the low two bits of a frame's first byte give its type. Only type 00,
                // the 24-byte 6.3 kbit/s frame, is decoded. Other frames are filled from m_NulWAV.
                if ((aVoice[G723_FRAME_SIZE * i] & 0x03) == 0)
                {
                    fixed (Int16* pPCM = &lPCM[WAV_FRAME_SIZE * i])
                    {
                        fixed (Byte* pVoice = &aVoice[G723_FRAME_SIZE * i])
                        {
                            Decoder_G723_1(pPCM, pVoice);
                        }
                    }

                }
                else
                {
                    // Frames of any other type play as m_NulWAV.
                    Array.Copy(m_NulWAV, 0, lPCM, WAV_FRAME_SIZE * i, WAV_FRAME_SIZE);
                }
            }
            m_OutQueue.Put(new WavPack(lPCM.Length, lPCM));
            m_Lock.Set();
        }

        public void ChangDirectionVoice()
        {
            // Any value other than sdToLift becomes sdToLift.
            m_Direct = m_Direct == sdToLift ? sdToDisp : sdToLift;
        }

        public bool IsListen => m_Direct == sdToDisp;

        private readonly byte[] m_NulWAV;

        private readonly byte[] m_NulOutG723;
    }
}
