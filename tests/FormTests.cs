using System;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TestVoiceNET.Tests
{
    public class FormTests
    {
        /// <summary>
        /// Makes and shows Form1 as Program.Main does.
        /// </summary>
        internal static Form1 Open()
        {
            Form1 lForm = new Form1();
            lForm.Show();
            Application.DoEvents();
            return lForm;
        }

        internal static T Find<T>(Form1 aForm, string aName) where T : Control
        {
            return (T)aForm.Controls.Find(aName, true)[0];
        }

        [Fact]
        public void StartShowsMachineRoomAndNoDirection()
        {
            using (Form1 lForm = Open())
            {
                Assert.True(Find<RadioButton>(lForm, "radioButton1").Checked);
                Assert.False(Find<Button>(lForm, "DirectVoice").Enabled);
            }
        }
    }
}
