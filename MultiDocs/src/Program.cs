/*
 * Starts the application with visual styles and runs Form1 as its main window.
 */
using System;
using System.Windows.Forms;

namespace MultiDocs {
    static class Program {
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
