using System;
using System.Windows.Forms;

namespace JoystickControl {
    static class Program {
        /// <summary>
        /// Windows Forms requires the UI thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main() {
            Application.Run(new Joy());
        }
    }
}
