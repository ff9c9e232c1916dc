/*
 * Starts FrmTest in the Windows Forms message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace LayerStyle
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FrmTest());
        }
    }
}
