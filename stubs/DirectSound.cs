// Stand-in for the sound card (Managed DirectX's DirectSound), with only the members that
// src/CopyWav.cs calls. The microphone is the raw 16-bit PCM file that DIRECTSOUND_CAPTURE
// names (silence where it is unset or has ended); what is played is appended to the file that
// DIRECTSOUND_PLAY names.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.DirectX.DirectSound
{
    public enum WaveFormatTag : short { Pcm = 1 }
    public enum CooperativeLevel { Priority = 2 }
    public enum LockFlag { None = 0 }
    public enum BufferPlayFlags { Default = 0 }

    public struct WaveFormat
    {
        public WaveFormatTag FormatTag;
        public int SamplesPerSecond;
        public short BitsPerSample;
        public short Channels;
        public short BlockAlign;
        public int AverageBytesPerSecond;
    }

    public struct BufferPositionNotify
    {
        public int Offset;
        public IntPtr EventNotifyHandle;
    }

    public class Device
    {
        public void SetCooperativeLevel(Control aOwner, CooperativeLevel aLevel)
        {
        }
    }

    public class Capture
    {
    }

    public class BufferDescription
    {
        public WaveFormat Format;
        public int BufferBytes;
        public bool LocateInSoftware;
        public bool ControlPositionNotify;
        public bool ControlFrequency;
        public bool ControlPan;
        public bool ControlVolume;
    }

    public class CaptureBufferDescription
    {
        public WaveFormat Format;
        public int BufferBytes;
        public bool WaveMapped;
        public bool ControlEffects;
    }

    /// <summary>
    /// The bytes of a sound buffer, and the events that Notify gives it with their offsets.
    /// </summary>
    public abstract class SoundBuffer
    {
        protected byte[] m_Data;
        internal EventWaitHandle[] m_Events = new EventWaitHandle[0];
        internal int[] m_Offsets = new int[0];

        /// <summary>
        /// Signals the events of the offsets from aFrom up to, not including, aTo.
        /// </summary>
        protected void Signal(int aFrom, int aTo)
        {
            for (int i = 0; i < m_Events.Length; i++) if (m_Offsets[i] >= aFrom && m_Offsets[i] < aTo) m_Events[i].Set();
        }
    }

    public class Buffer : SoundBuffer
    {
        public Buffer(BufferDescription aDesc, Device aDevice)
        {
            m_Data = new byte[aDesc.BufferBytes];
        }

        public void Write(int aOffset, Array aData, LockFlag aFlags)
        {
            int lLen = Math.Min(System.Buffer.ByteLength(aData), m_Data.Length - aOffset);
            System.Buffer.BlockCopy(aData, 0, m_Data, aOffset, lLen);
        }

        /// <summary>
        /// Plays the buffer once by appending its bytes to the file of DIRECTSOUND_PLAY.
        /// </summary>
        public void Play(int aPriority, BufferPlayFlags aFlags)
        {
            string lPath = Environment.GetEnvironmentVariable("DIRECTSOUND_PLAY");
            if (!string.IsNullOrEmpty(lPath))
            {
                using (FileStream lFile = new FileStream(lPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    lFile.Write(m_Data, 0, m_Data.Length);
                }
            }
            Signal(0, m_Data.Length);
        }
    }

    public class CaptureBuffer : SoundBuffer
    {
        private readonly int m_BytesPerSecond;
        private ManualResetEvent m_Stopped;
        private int m_Pos;

        public CaptureBuffer(CaptureBufferDescription aDesc, Capture aCapture)
        {
            m_Data = new byte[aDesc.BufferBytes];
            m_BytesPerSecond = aDesc.Format.AverageBytesPerSecond;
        }

        /// <summary>
        /// Each capture thread has its own stop event, so that a new Start never revives one
        /// that is ending.
        /// </summary>
        public void Start(bool aLooping)
        {
            ManualResetEvent lStopped = m_Stopped = new ManualResetEvent(false);
            new Thread(() => Capturing(lStopped)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_Stopped?.Set();
        }

        /// <summary>
        /// Both are the byte up to which the buffer has been filled.
        /// </summary>
        public void GetCurrentPosition(out int aCapturePosition, out int aReadPosition)
        {
            lock (m_Data)
            {
                aCapturePosition = aReadPosition = m_Pos;
            }
        }

        /// <summary>
        /// Returns aCount values of aType from byte aOffset of the buffer.
        /// </summary>
        public Array Read(int aOffset, Type aType, LockFlag aFlags, int aCount)
        {
            Array lResult = Array.CreateInstance(aType, aCount);
            lock (m_Data)
            {
                System.Buffer.BlockCopy(m_Data, aOffset, lResult, 0, aCount * Marshal.SizeOf(aType));
            }
            return lResult;
        }

        /// <summary>
        /// In real time, fills the buffer round and round from DIRECTSOUND_CAPTURE, up to each
        /// notify position in turn, and signals that position's event.
        /// </summary>
        private void Capturing(ManualResetEvent aStopped)
        {
            string lPath = Environment.GetEnvironmentVariable("DIRECTSOUND_CAPTURE");
            using (Stream lFile = string.IsNullOrEmpty(lPath) ? Stream.Null : File.OpenRead(lPath))
            {
                int lPos = m_Pos = 0;
                while (true)
                {
                    int lEnd = m_Data.Length;
                    foreach (int lOffset in m_Offsets) if (lOffset >= lPos) lEnd = Math.Min(lEnd, lOffset + 1);
                    if (aStopped.WaitOne((lEnd - lPos) * 1000 / m_BytesPerSecond)) return;
                    lock (m_Data)
                    {
                        int lRead = lFile.Read(m_Data, lPos, lEnd - lPos);
                        Array.Clear(m_Data, lPos + lRead, lEnd - lPos - lRead);
                        lPos = m_Pos = lEnd % m_Data.Length;
                    }
                    Signal(lEnd - 1, lEnd);
                }
            }
        }
    }

    public class Notify
    {
        private readonly SoundBuffer m_Buffer;

        public Notify(Buffer aBuffer)
        {
            m_Buffer = aBuffer;
        }

        public Notify(CaptureBuffer aBuffer)
        {
            m_Buffer = aBuffer;
        }

        /// <summary>
        /// Each position's handle is that of a .NET wait handle, wrapped here without owning it.
        /// </summary>
        public void SetNotificationPositions(BufferPositionNotify[] aPositions, int aCount)
        {
            EventWaitHandle[] lEvents = new EventWaitHandle[aCount];
            int[] lOffsets = new int[aCount];
            for (int i = 0; i < aCount; i++)
            {
                lEvents[i] = new EventWaitHandle(false, EventResetMode.AutoReset);
                lEvents[i].SafeWaitHandle = new SafeWaitHandle(aPositions[i].EventNotifyHandle, false);
                lOffsets[i] = aPositions[i].Offset;
            }
            m_Buffer.m_Events = lEvents;
            m_Buffer.m_Offsets = lOffsets;
        }
    }
}
