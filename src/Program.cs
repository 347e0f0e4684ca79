/*
 * Entry point that runs Form1 on an STA thread until the window closes.
 */
using System;
using System.Windows.Forms;

namespace TestVoiceNET
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
