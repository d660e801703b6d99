/*
 * Runs MainScreen as the application's main window, with visual styles enabled.
 */
using System;
using System.Windows.Forms;

namespace NTFS
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainScreen());
        }
    }
}
