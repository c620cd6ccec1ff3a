using System;
using System.Windows.Forms;

namespace WindowsFormsApplication2 {
    static class Program {
        [STAThread]
        static void Main() {
            Form1 form = new Form1();
            // The constructor closes the form when the track file cannot be read.
            if (!form.IsDisposed) Application.Run(form);
        }
    }
}
