using System.Threading;
using LKDSProLib;

namespace TestVoiceNET
{
    partial class SoftCodec
    {
        public SoftCodec(Form1 aForm) : base(aForm)
        {
            m_Form = aForm;
            m_OutQueue = new WavPackQueue();
            m_Lock = new EventWaitHandle(true, EventResetMode.AutoReset);
            // A call starts by listening.
            m_Direct = sdToDisp;

            // The silence played in place of a frame that is not decoded.
            m_NulWAV = new byte[WAV_FRAME_SIZE];

            // Sent while listening: four untransmitted frames (type 11) and the direction byte.
            m_NulOutG723 = new byte[G723_SIZE + 1];
            for (int i = 0; i < G723_FRAME; i++) m_NulOutG723[G723_FRAME_SIZE * i] = 0x03;
            m_NulOutG723[G723_SIZE] = sdToDisp;

            m_LKDSPro = new LKDSMngProClass();
            m_LKDSPro.ReceiveVoice += LKDSPro_ReceiveVoice;
            m_LKDSPro.ReceiveMsg += LKDSPro_ReceiveMsg;
        }
    }
}
