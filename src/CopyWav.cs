/*
 * Loops microphone audio out to a subclass and subclass audio back to the speakers through
 * DirectSound, in 960-sample blocks of 8 kHz 16-bit mono PCM. The constructor builds the format, a
 * one-block play buffer and a two-block capture buffer, and ties capture notifications to one
 * event. Start launches two threads. The recording thread hands each finished capture block to
 * Put. The playing thread takes blocks from Read and plays each once. Stop clears the shared
 * m_bOpen flag and calls Break so a blocked Read returns before both threads are aborted.
 */
using Microsoft.DirectX.DirectSound;
using System;
using System.Threading;
using System.Windows.Forms;

namespace TestVoiceNET
{
    // Копирование TX в RX через звуловую карту
    abstract class CopyWav
    {
        public const int SAMPLE_RATE = 8000;
        public const int SAMPLE_BIT = 16;
        /// <summary>
        /// One block is 960 samples, or 1920 bytes, which is 120 ms at 8 kHz. The play buffer
        /// holds one block, the capture buffer two.
        /// </summary>
        public const int LenWavByte = 1920;
        public const int LenWav = 960;

        private WaveFormat m_waveFormat;

        private Capture m_capture;
        private CaptureBufferDescription m_captureBuffDesc;
        private CaptureBuffer m_recordBuff;
        private AutoResetEvent m_EventRec;
        private BufferPositionNotify[] m_positionNotifyRec;
        private Notify m_notifyRec;
        private Thread m_threadRec;

        private Device m_device;
        private Microsoft.DirectX.DirectSound.Buffer m_playBuff;
        private BufferDescription m_secondBuffDesc;
        private Control m_control;
        private Thread m_threadPlay;
        private AutoResetEvent m_EventPlay;
        private BufferPositionNotify[] m_positionNotifyPlay;
        private Notify m_notifyPlay;

        private bool m_bOpen = false;

        public CopyWav(Control aControl)
        {
            m_control = aControl;

            m_waveFormat = new WaveFormat();
            m_waveFormat.FormatTag = WaveFormatTag.Pcm;
            m_waveFormat.SamplesPerSecond = SAMPLE_RATE;
            m_waveFormat.BitsPerSample = SAMPLE_BIT;
            m_waveFormat.Channels = 1;
            // BlockAlign works out to 1 × 16 / 8 = 2 bytes per sample, so AverageBytesPerSecond is
            // 8000 × 2 = 16000.
            m_waveFormat.BlockAlign = (short)(m_waveFormat.Channels * m_waveFormat.BitsPerSample / 8);
            m_waveFormat.AverageBytesPerSecond = m_waveFormat.SamplesPerSecond * m_waveFormat.BlockAlign;

            m_device = new Device();
            // DirectSound needs a cooperative level, tied here to aControl's window, before the
            // device's buffers can play.
            m_device.SetCooperativeLevel(m_control, CooperativeLevel.Priority);
            m_secondBuffDesc = new BufferDescription();
            m_secondBuffDesc.Format = m_waveFormat;
            m_secondBuffDesc.BufferBytes = LenWavByte;
            m_secondBuffDesc.LocateInSoftware = true;
            // Required for the Notify set on this buffer further down.
            m_secondBuffDesc.ControlPositionNotify = true;
            m_secondBuffDesc.ControlFrequency = true;
            m_secondBuffDesc.ControlPan = true;
            m_secondBuffDesc.ControlVolume = true;
            m_playBuff = new Microsoft.DirectX.DirectSound.Buffer(m_secondBuffDesc, m_device);

            m_capture = new Capture();
            m_captureBuffDesc = new CaptureBufferDescription();
            m_captureBuffDesc.BufferBytes = 2 * LenWavByte;
            m_captureBuffDesc.Format = m_waveFormat;
            m_captureBuffDesc.WaveMapped = true;
            m_captureBuffDesc.ControlEffects = false;
            m_recordBuff = new CaptureBuffer(m_captureBuffDesc, m_capture);

            m_EventPlay = new AutoResetEvent(false);
            m_positionNotifyPlay = new BufferPositionNotify[1];
            // Offset 1919, the last byte of the single block, so the event is signalled when one
            // whole block has played.
            m_positionNotifyPlay[0].Offset = m_secondBuffDesc.BufferBytes - 1;
            m_positionNotifyPlay[0].EventNotifyHandle = m_EventPlay.SafeWaitHandle.DangerousGetHandle();
            m_notifyPlay = new Notify(m_playBuff);
            m_notifyPlay.SetNotificationPositions(m_positionNotifyPlay, 1);

            m_EventRec = new AutoResetEvent(false);
            m_positionNotifyRec = new BufferPositionNotify[2];
            // These fire when capture passes the last byte of each half, so once per complete
            // 960-sample block.
            m_positionNotifyRec[0].Offset = LenWavByte - 1;
            m_positionNotifyRec[0].EventNotifyHandle = m_EventRec.SafeWaitHandle.DangerousGetHandle();
            m_positionNotifyRec[1].Offset = m_captureBuffDesc.BufferBytes - 1;
            m_positionNotifyRec[1].EventNotifyHandle = m_EventRec.SafeWaitHandle.DangerousGetHandle();
            m_notifyRec = new Notify(m_recordBuff);
            // Both positions signal the same auto-reset event, so each signal wakes Recording
            // exactly once.
            m_notifyRec.SetNotificationPositions(m_positionNotifyRec, 2);

        }

        public void Start()
        {
            // Set before the threads start, so Playing's loop condition is true on its first
            // check.
            m_bOpen = true;

            // Background threads, so that closing the window mid-call still ends the process.
            m_threadRec = new Thread(this.Recording) { IsBackground = true };
            m_threadRec.Start();

            m_threadPlay = new Thread(this.Playing) { IsBackground = true };
            m_threadPlay.Start();
        }

        public void Stop()
        {
            m_bOpen = false;
            // Break queues a pack that wakes Playing out of Read; it then sees m_bOpen false and
            // returns.
            Break();
            m_recordBuff.Stop();
            m_threadRec.Abort();
            m_threadPlay.Abort();
        }

        public bool IsStart => m_bOpen;

        /// <summary>
        /// Each pass blocks in Read, overwrites the whole play buffer from offset 0 and plays it
        /// once, without looping.
        /// </summary>
        private void Playing()
        {
            while (m_bOpen)
            {
                WavPack lPack;
                Read(out lPack);
                // Stop may have cleared the flag while Read was blocked; the pack that woke it is
                // then dropped instead of played.
                if (!m_bOpen) return;
                m_playBuff.Write(0, lPack.Data, LockFlag.None);
                m_playBuff.Play(0, BufferPlayFlags.Default);
            }
        }

        private void Recording()
        {
            // Looping capture keeps refilling the two halves in turn until Stop.
            m_recordBuff.Start(true);
            while (true)
            {
                m_EventRec.WaitOne(Timeout.Infinite, true);

                // The half that capture has left is read while capture fills the other one.
                int lCapturePos, lReadPos;
                m_recordBuff.GetCurrentPosition(out lCapturePos, out lReadPos);
                // If the read position is 100, capture is in the first half, so 960 samples are
                // read from byte 1920. At 2000 they are read from byte 0.
                var lSamples = (short[])m_recordBuff.Read(lReadPos < LenWavByte ? LenWavByte : 0, typeof(short), LockFlag.None, LenWav);

                Put(new WavPack(lSamples.Length, lSamples));
            }
        }

        /// <summary>
        /// Called on the recording thread once per captured block.
        /// </summary>
        public abstract void Put(WavPack aPack);
        /// <summary>
        /// Must block until a pack is ready, since Playing has no other wait.
        /// </summary>
        public abstract void Read(out WavPack aPack);

        /// <summary>
        /// Must make a pending Read return.
        /// </summary>
        public abstract void Break();

    }
}
