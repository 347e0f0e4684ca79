// Stand-in for the dispatch server's COM library LKDSProLib, with only the members that
// src/SoftCodec.cs uses. No server stands behind it: SendVoice keeps what is sent in Sent, and
// Last, DeliverVoice and DeliverMsg play the server's side for tests and tries.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LKDSProLib
{
    /// <summary>
    /// A packet of LenMsg bytes, starting at pMsg, to or from lift unit NumLB.
    /// </summary>
    public delegate void LKDSPacketHandler(uint NumLB, uint LenMsg, ref byte pMsg);

    public class LKDSMngProClass
    {
        /// <summary>
        /// The instance made last.
        /// </summary>
        public static LKDSMngProClass Last;

        /// <summary>
        /// Each voice packet sent, with its LU index. Lock it to read it.
        /// </summary>
        public readonly List<Tuple<uint, byte[]>> Sent = new List<Tuple<uint, byte[]>>();

        public event LKDSPacketHandler ReceiveVoice;
        public event LKDSPacketHandler ReceiveMsg;

        public LKDSMngProClass()
        {
            Last = this;
        }

        public unsafe void SendVoice(uint NumLB, uint LenMsg, ref byte pMsg)
        {
            byte[] lMsg = new byte[LenMsg];
            fixed (byte* lPtr = &pMsg)
            {
                Marshal.Copy((IntPtr)lPtr, lMsg, 0, (int)LenMsg);
            }
            lock (Sent)
            {
                Sent.Add(Tuple.Create(NumLB, lMsg));
            }
        }

        /// <summary>
        /// Raises ReceiveVoice as the server does for a voice packet from LU aNumLB.
        /// </summary>
        public void DeliverVoice(uint aNumLB, byte[] aMsg)
        {
            ReceiveVoice?.Invoke(aNumLB, (uint)aMsg.Length, ref aMsg[0]);
        }

        /// <summary>
        /// Raises ReceiveMsg as the server does for a message from LU aNumLB.
        /// </summary>
        public void DeliverMsg(uint aNumLB, byte[] aMsg)
        {
            ReceiveMsg?.Invoke(aNumLB, (uint)aMsg.Length, ref aMsg[0]);
        }
    }
}
