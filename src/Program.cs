using System;
using System.Windows.Forms;

namespace Query
{
    static class Program
    {
        /// <summary>
        /// The start that the Visual Basic application framework gave the startup form Form1.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }
    }
}
