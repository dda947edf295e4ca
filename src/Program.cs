/*
 * Entry point that runs frmParse as the application's main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace ParseXML
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmParse());
        }
    }
}
