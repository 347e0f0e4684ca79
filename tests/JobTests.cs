using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LKDSProLib;
using Xunit;

namespace TestVoiceNET.Tests
{
    /// <summary>
    /// Each job driven through the window, the server's side played through
    /// LKDSMngProClass.Last and the microphone a tone in a temporary file.
    /// </summary>
    public class JobTests
    {
        private const string Listen = "Listen, press and release to speak";
        private const string Enable = "Enable voice communication";

        /// <summary>
        /// Shared by every test and written once by the static constructor.
        /// </summary>
        private static readonly string s_Tone = Path.GetTempFileName();

        /// <summary>
        /// 40000 samples at 8000 per second give the five seconds, and 80000 bytes of 16-bit data.
        /// An amplitude of 8000 keeps the tone well inside the short range and far from silence, so
        /// decoded frames come out nonzero.
        /// </summary>
        static JobTests()
        {
            // Five seconds of 440 Hz, 8 kHz 16-bit mono.
            short[] lTone = Enumerable.Range(0, 40000).Select(i => (short)(8000 * Math.Sin(i * 2 * Math.PI * 440 / 8000))).ToArray();
            byte[] lData = new byte[2 * lTone.Length];
            System.Buffer.BlockCopy(lTone, 0, lData, 0, lData.Length);
            File.WriteAllBytes(s_Tone, lData);
        }

        /// <summary>
        /// Makes and shows Form1 as Program.Main does.
        /// </summary>
        private static Form1 Open()
        {
            // Environment variables are process-wide, so every Open resets them: capture reads the
            // tone, and with play unset Buffer.Play writes no file.
            Environment.SetEnvironmentVariable("DIRECTSOUND_CAPTURE", s_Tone);
            Environment.SetEnvironmentVariable("DIRECTSOUND_PLAY", null);
            Form1 lForm = new Form1();
            lForm.Show();
            return lForm;
        }

        /// <summary>
        /// Searches nested controls too; a missing name throws IndexOutOfRangeException rather than
        /// returning null.
        /// </summary>
        private static T Find<T>(Form1 aForm, string aName) where T : Control => (T)aForm.Controls.Find(aName, true)[0];

        private static void Click(Form1 aForm, string aName)
        {
            Control lControl = Find<Control>(aForm, aName);
            if (lControl is Button lButton) lButton.PerformClick();
            else ((RadioButton)lControl).PerformClick();
        }

        /// <summary>
        /// Application.DoEvents runs queued UI work, such as handlers that other threads post to
        /// the form, which would otherwise never run while the test thread sleeps. The assertion
        /// fails the test after 15 seconds.
        /// </summary>
        private static void WaitFor(Func<bool> aDone)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            while (!aDone())
            {
                Assert.True(lWatch.ElapsedMilliseconds < 15000, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The packets sent so far to LU aIndexLU.
        /// </summary>
        private static byte[][] Sent(uint aIndexLU = 12)
        {
            // SendVoice adds to Sent under the same lock from whatever thread sends, so the list
            // is copied out while it is held.
            lock (LKDSMngProClass.Last.Sent)
            {
                return LKDSMngProClass.Last.Sent.Where(p => p.Item1 == aIndexLU).Select(p => p.Item2).ToArray();
            }
        }

        private static void Call(Form1 aForm, string aIndexLU = "12")
        {
            Find<TextBox>(aForm, "IndexLU").Text = aIndexLU;
            Click(aForm, "button1");
        }

        /// <summary>
        /// Swaps the direction and waits for three packets sent with direction byte aDirect.
        /// </summary>
        private static byte[][] Swap(Form1 aForm, byte aDirect)
        {
            int lFrom = Sent().Length;
            Click(aForm, "DirectVoice");
            byte[][] lPacks = null;
            // Packets already queued in the old direction are skipped by the filter on byte 96, so
            // three matches mean the swap has taken effect.
            WaitFor(() => (lPacks = Sent().Skip(lFrom).Where(p => p[96] == aDirect).ToArray()).Length >= 3);
            return lPacks;
        }

        /// <summary>
        /// Dropping carriage returns lets assertions compare against text with plain line feeds.
        /// </summary>
        private static string Log(Form1 aForm) => Find<TextBox>(aForm, "Log").Text.Replace("\r", "");

        [Fact]
        public void StartShowsMachineRoomAndNoDirection()
        {
            using (Form1 lForm = Open())
            {
                Assert.True(Find<RadioButton>(lForm, "radioButton1").Checked);
                Assert.False(Find<Button>(lForm, "DirectVoice").Enabled);
            }
        }

        [Fact]
        public void EndpointGoesToByte105()
        {
            using (Form1 lForm = Open())
            {
                TextBox lAddr = Find<TextBox>(lForm, "AddrIntercom");
                // Each case pairs an endpoint radio button with the value expected at byte 105.
                // For radioButton3 this is 7, the intercom address typed below, and that text box
                // is enabled only for this choice.
                foreach (var lCase in new[] { ("radioButton3", 7), ("radioButton1", 0), ("radioButton2", 1) })
                {
                    Click(lForm, lCase.Item1);
                    Assert.Equal(lCase.Item1 == "radioButton3", lAddr.Enabled);
                    lAddr.Text = "7";
                    int lFrom = Sent().Length;
                    Call(lForm);
                    // More than two packets ensure the call is running before it is ended. The
                    // check that follows covers every packet sent since lFrom, the closing one
                    // included.
                    WaitFor(() => Sent().Length > lFrom + 2);
                    Click(lForm, "button1");
                    Assert.All(Sent().Skip(lFrom), p => Assert.Equal(lCase.Item2, p[105]));
                }
            }
        }

        [Fact]
        public void EnableChecksItsInput()
        {
            using (Form1 lForm = Open())
            {
                Button lButton = Find<Button>(lForm, "button1");
                // An empty LU index, the index 65535, and a valid index with intercom address 255
                // must each be rejected.
                foreach (var lCase in new[] { ("", "radioButton1"), ("65535", "radioButton1"), ("12", "radioButton3") })
                {
                    Click(lForm, lCase.Item2);
                    Find<TextBox>(lForm, "AddrIntercom").Text = "255";
                    bool lShown = false;
                    // The WinForms timer ticks on the UI thread, so it can close the "Param" box
                    // while Call is still inside it. If the box were never shown, lShown would
                    // stay false.
                    using (System.Windows.Forms.Timer lTimer = new System.Windows.Forms.Timer { Interval = 200 })
                    {
                        // Closes the error box that the click opens.
                        lTimer.Tick += (s, e) =>
                        {
                            foreach (Form lBox in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Param").ToArray())
                            {
                                lShown = true;
                                lBox.Close();
                            }
                        };
                        lTimer.Start();
                        Call(lForm, lCase.Item1);
                    }
                    Assert.True(lShown);
                    Assert.Equal(Enable, lButton.Text);
                    // A rejected input must send nothing at all, not even a listening packet.
                    Assert.Empty(Sent());
                }

                Click(lForm, "radioButton2");
                Call(lForm);
                Assert.Equal("Turn off voice communication", lButton.Text);
                Assert.True(Find<Button>(lForm, "DirectVoice").Enabled);
                // A new call starts in the listening direction.
                Assert.Equal(Listen, Find<Button>(lForm, "DirectVoice").Text);
                Click(lForm, "button1");
            }
        }

        [Fact]
        public void SpeakSendsG723FramesOfTheCapture()
        {
            using (Form1 lForm = Open())
            {
                Call(lForm);
                byte[][] lPacks = Swap(lForm, 0x5F);
                Click(lForm, "button1");

                // Every packet of one call carries the same non-empty GUID. The last packet is
                // left out because turning off sends an empty one whose GUID is Guid.Empty.
                Guid lId = new G723Pack(125, Sent()[0]).GetGUID();
                Assert.NotEqual(Guid.Empty, lId);
                Assert.All(Sent().Reverse().Skip(1), p => Assert.Equal(lId, new G723Pack(125, p).GetGUID()));
                foreach (byte[] lPack in lPacks)
                {
                    Assert.Equal(125, lPack.Length);
                    for (int i = 0; i < 96; i += 24)
                    {
                        // Low two bits of 11 mark a frame that is not transmitted, so a spoken
                        // frame must have other bits there and carry some nonzero payload.
                        Assert.Equal(0, lPack[i] & 0x03);
                        Assert.Contains(lPack.Skip(i + 1).Take(23), b => b != 0);
                    }
                    Assert.Equal(0x1B, lPack[97]);
                    Assert.Equal((byte)G723Pack.typPack.tpMaster, lPack[123]);
                }
            }
        }

        [Fact]
        public void ListenSendsFiveThenEveryOther()
        {
            using (Form1 lForm = Open())
            {
                // Built straight on the form without starting a call, so the codec listens and
                // sends to LU index 0.
                SoftCodec lCodec = new SoftCodec(lForm);
                int[] lCounts = new int[10];
                for (int i = 0; i < lCounts.Length; i++)
                {
                    lCodec.Put(new WavPack());
                    lCounts[i] = Sent(0).Length;
                }
                // Puts 1 to 6 each send a packet, and after that only every other Put sends. Puts
                // 8 and 10 raise the count to 7 and 8, while puts 7 and 9 leave it where it was.
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 6, 7, 7, 8 }, lCounts);
                // Every packet is the listening filler: marker 3 at the start of each frame and
                // 0x50 as the direction byte.
                Assert.All(Sent(0), p => Assert.Equal(new byte[] { 3, 3, 3, 3, 0x50 }, new[] { p[0], p[24], p[48], p[72], p[96] }));
            }
        }

        [Fact]
        public void DirectionButtonSwapsSpeakingAndListening()
        {
            using (Form1 lForm = Open())
            {
                Call(lForm);
                Button lDirect = Find<Button>(lForm, "DirectVoice");
                Swap(lForm, 0x5F);
                Assert.Equal("Speak, press and release to listen", lDirect.Text);
                Swap(lForm, 0x50);
                Assert.Equal(Listen, lDirect.Text);
                Click(lForm, "button1");
            }
        }

        [Fact]
        public void VoiceFromTheLiftIsPlayed()
        {
            using (Form1 lForm = Open())
            {
                string lPlay = Path.GetTempFileName();
                // Set after Open but before the call, and Buffer.Play reads the variable each time
                // it plays, so playback lands in this file.
                Environment.SetEnvironmentVariable("DIRECTSOUND_PLAY", lPlay);
                Call(lForm);
                byte[] lVoice = Swap(lForm, 0x5F)[1];
                LKDSMngProClass.Last.DeliverVoice(12, lVoice);
                // One packet holds four G.723 frames of 240 samples each, so 960 samples of 16
                // bits give 1920 bytes. The played bytes are the decoded tone, so some are
                // nonzero.
                WaitFor(() => new FileInfo(lPlay).Length == 1920);
                Assert.Contains(File.ReadAllBytes(lPlay), b => b != 0);

                // Type 11 frames play as silence.
                for (int i = 0; i < 96; i += 24) lVoice[i] |= 0x03;
                LKDSMngProClass.Last.DeliverVoice(12, lVoice);
                WaitFor(() => new FileInfo(lPlay).Length == 3840);
                Click(lForm, "button1");
                // Everything after the first 1920 bytes comes from the second delivery, whose
                // frames were all marked type 11.
                Assert.All(File.ReadAllBytes(lPlay).Skip(1920), b => Assert.Equal(0, b));
                File.Delete(lPlay);
            }
        }

        [Fact]
        public void BusyEndsOnlyARunningCall()
        {
            using (Form1 lForm = Open())
            {
                byte[] lBusy = new byte[125];
                lBusy[123] = (byte)G723Pack.typPack.tpError;
                lBusy[124] = (byte)G723Pack.codError.ceBUSY;
                // Delivered before any call is running; the exact log checked below proves this
                // one left no entry.
                LKDSMngProClass.Last.DeliverVoice(12, lBusy);
                Call(lForm);
                LKDSMngProClass.Last.DeliverVoice(12, lBusy);
                Button lButton = Find<Button>(lForm, "button1");
                // A busy error during a call ends it: the button returns to Enable and direction
                // swapping is disabled.
                WaitFor(() => lButton.Text == Enable && Log(lForm) != "");
                Assert.Equal("LU index: 12 - unavailable or busy\n", Log(lForm));
                Assert.False(Find<Button>(lForm, "DirectVoice").Enabled);
            }
        }

        [Fact]
        public void IncomingCallIsLogged()
        {
            using (Form1 lForm = Open())
            {
                // LU index, code, byte 8, byte 9, byte 11: only LU 4 and LU 5 call.
                foreach (int[] lCase in new[] { new[] { 2, 0x19, 0, 0, 0 }, new[] { 3, 0x1A, 0x20, 3, 0x10 }, new[] { 4, 0x1A, 0, 3, 0x10 }, new[] { 5, 0x19, 0, 0, 0x10 } })
                {
                    // Only LU 4 and LU 5 may appear in the log. Each case is followed by an
                    // 11-byte message from LU 1 with code 0x19, which must add nothing.
                    LKDSMngProClass.Last.DeliverMsg((uint)lCase[0], new byte[] { 0, 0, 0, 0, 0, 0, 0, (byte)lCase[1], (byte)lCase[2], (byte)lCase[3], 0, (byte)lCase[4] });
                    LKDSMngProClass.Last.DeliverMsg(1, new byte[] { 0, 0, 0, 0, 0, 0, 0, 0x19, 0, 0, 0 });
                }
                // LU 5 is the last expected entry, so once it appears every message has been
                // handled.
                WaitFor(() => Log(lForm).Contains("5\n"));
                Assert.Equal("Call from LU index: 4\nCall from LU index: 5\n", Log(lForm));
            }
        }

        [Fact]
        public void TurnOffSendsAnEmptyLastPacket()
        {
            using (Form1 lForm = Open())
            {
                Call(lForm);
                Swap(lForm, 0x5F);
                // Closing the window mid-call must still let the process end.
                object lCodec = typeof(Form1).GetField("m_SoftCodec", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lForm);
                foreach (string lName in new[] { "m_threadRec", "m_threadPlay" })
                {
                    // The capture and play threads must be background threads, or they could keep
                    // the process alive after the window closes mid-call.
                    Assert.True(((Thread)typeof(CopyWav).GetField(lName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lCodec)).IsBackground);
                }
                Click(lForm, "button1");
                // Taken right after the click, so the final packet must already have been sent
                // during the click itself.
                byte[][] lPacks = Sent();
                WaitFor(() => Find<Button>(lForm, "button1").Text == Enable && !Find<Button>(lForm, "DirectVoice").Enabled);
                // Extra time lets any packet still on its way arrive; the count must stay the
                // same, so no capture packet follows the empty last one.
                Thread.Sleep(300);
                Application.DoEvents();
                Assert.Equal(lPacks.Length, Sent().Length);
                // Frames and direction byte are all zero in the closing packet.
                Assert.All(lPacks.Last().Take(97), b => Assert.Equal(0, b));
                Assert.Equal(Guid.Empty, new G723Pack(125, lPacks.Last()).GetGUID());
            }
        }
    }
}
