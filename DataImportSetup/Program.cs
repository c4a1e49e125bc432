/*
 * Runs the setup form on an STA thread until that form closes.
 */
using System;
using System.Windows.Forms;

namespace DataImportSetup
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmDataImportSetup());
        }
    }
}
