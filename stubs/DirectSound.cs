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
    /// The bytes of a sound buffer and the events that Notify gives it.
    /// </summary>
    public abstract class SoundBuffer
    {
        protected byte[] m_Data;
        internal EventWaitHandle[] m_Events = new EventWaitHandle[0];

        protected void Signal()
        {
            foreach (EventWaitHandle lEvent in m_Events) lEvent.Set();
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
            Signal();
        }
    }

    public class CaptureBuffer : SoundBuffer
    {
        private readonly int m_Period;
        private ManualResetEvent m_Stopped;

        public CaptureBuffer(CaptureBufferDescription aDesc, Capture aCapture)
        {
            m_Data = new byte[aDesc.BufferBytes];
            m_Period = aDesc.BufferBytes * 1000 / aDesc.Format.AverageBytesPerSecond;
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
        /// Once a buffer's time, fills it from DIRECTSOUND_CAPTURE and signals the notify events.
        /// </summary>
        private void Capturing(ManualResetEvent aStopped)
        {
            string lPath = Environment.GetEnvironmentVariable("DIRECTSOUND_CAPTURE");
            using (Stream lFile = string.IsNullOrEmpty(lPath) ? Stream.Null : File.OpenRead(lPath))
            {
                while (!aStopped.WaitOne(m_Period))
                {
                    lock (m_Data)
                    {
                        int lRead = lFile.Read(m_Data, 0, m_Data.Length);
                        Array.Clear(m_Data, lRead, m_Data.Length - lRead);
                    }
                    Signal();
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
            for (int i = 0; i < aCount; i++)
            {
                lEvents[i] = new EventWaitHandle(false, EventResetMode.AutoReset);
                lEvents[i].SafeWaitHandle = new SafeWaitHandle(aPositions[i].EventNotifyHandle, false);
            }
            m_Buffer.m_Events = lEvents;
        }
    }
}
