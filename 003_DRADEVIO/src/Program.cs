/*
 * Runs the Windows Forms message loop on the settings window frmMain and returns when that window
 * closes.
 */
using System;
using System.Windows.Forms;

namespace DRADEVIO
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイント
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
