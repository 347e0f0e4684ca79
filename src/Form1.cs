/*
 * Window that collects the LU index and the endpoint and toggles a SoftCodec voice session. The
 * endpoint radio buttons set m_Mode to 0, 1 or 2, and only mode 2 enables and reads the intercom
 * address. Starting validates the inputs, passes them to SoftCodec.Start and enables the direction
 * button. PutLog and Stop go through BeginInvoke, so SoftCodec can call them from threads other
 * than the UI thread.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace TestVoiceNET
{
    public partial class Form1 : Form
    {
        private SoftCodec m_SoftCodec;

        int m_IndexLU = 0;
        int m_Mode = 0;
        int m_AddrIntercom = 0;

        public Form1()
        {
            InitializeComponent();
            radioButton1.Checked = true;
            DirectVoice.Enabled = false;
            // One codec object lives for the whole life of the form and is started and stopped
            // repeatedly.
            m_SoftCodec = new SoftCodec(this);
        }

        public void PutLog(string aMes)
        {
            // BeginInvoke queues the append on the UI thread without waiting for it.
            Log.BeginInvoke(new MethodInvoker(() =>
            {
                Log.Text += aMes+"\r\n";
            }
            ));
        }

        public void Stop()
        {
            m_SoftCodec.Stop();
            button1.BeginInvoke(new MethodInvoker(() => button1.Text = "Enable voice communication"));
            DirectVoice.BeginInvoke(new MethodInvoker(() => DirectVoice.Enabled = false));
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (m_SoftCodec.IsStart)
            {
                Stop();
            }
            else
            {
                try
                {
                    // NumberStyles.None accepts digits only, so "-5" or " 5" throws a
                    // FormatException, which the catch below shows in a message box.
                    m_IndexLU = int.Parse(IndexLU.Text, NumberStyles.None, null);
                    // Accepts 1 to 65534.
                    if ((m_IndexLU < 1) || (m_IndexLU >= UInt16.MaxValue)) throw new Exception("Bad IndexLU");
                    if (m_Mode == 2)
                    {
                        m_AddrIntercom = int.Parse(AddrIntercom.Text, NumberStyles.None, null);
                        // Accepts 1 to 254.
                        if ((m_AddrIntercom < 1) || (m_AddrIntercom >= Byte.MaxValue)) throw new Exception("Bad AddrIntercom");
                    }
                    // The point is the intercom address in mode 2. Address 12 gives point 12,
                    // while machine room and cabin pass 0 and 1.
                    m_SoftCodec.Start(m_IndexLU, m_Mode == 2 ? m_AddrIntercom : m_Mode);
                    button1.Text = "Turn off voice communication";
                    DirectVoice.Text = m_SoftCodec.IsListen ? "Listen, press and release to speak" : "Speak, press and release to listen" ;
                    DirectVoice.Enabled = true;
                }
                catch (Exception lEx)
                {
                    MessageBox.Show(lEx.Message, "Param", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void Intercom_Click(object sender, EventArgs e)
        {
            m_Mode = 2;
            AddrIntercom.Enabled = true;
        }

        private void MR_Click(object sender, EventArgs e)
        {
            m_Mode = 0;
            AddrIntercom.Enabled = false;
        }

        private void Cabin_Click(object sender, EventArgs e)
        {
            m_Mode = 1;
            AddrIntercom.Enabled = false;
        }

        private void DirectVoice_Click(object sender, EventArgs e)
        {
            m_SoftCodec.ChangDirectionVoice();
            DirectVoice.Text = m_SoftCodec.IsListen ? "Listen, press and release to speak" : "Speak, press and release to listen";
        }
    }
}
