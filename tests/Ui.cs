using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

// The windows share the one pipe name TOSUI and the working directory, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    /// <summary>
    /// Drives the programs' forms as a user would: presses their controls, lets their timers run,
    /// and closes each message box that they show, keeping its text.
    /// </summary>
    static class Ui {
        public static readonly List<string> Messages = new List<string>();
        private static readonly FieldInfo messageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        private static Timer closer;

        /// <summary>
        /// Runs from the folder that the build fills with the programs, their stand-ins and data,
        /// as the README's start commands do, with the given files written there.
        /// </summary>
        public static void Start(params string[] files) {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in new[] { "aiu.txt", "joysticks.txt", "DCCMan.log" }) File.Delete(file);
            for (int i = 0; i < files.Length; i += 2) File.WriteAllText(files[i], files[i + 1]);
            Messages.Clear();
            if (closer != null) return;
            closer = new Timer();
            closer.Interval = 50;
            closer.Tick += delegate {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(MessageBox)).ToList()) {
                    Messages.Add((string)messageText.GetValue(box));
                    box.Close();
                }
            };
            closer.Start();
        }

        public static T Get<T>(object form, string name) {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static void Press(object form, string name) {
            object control = Get<object>(form, name);
            if (control is ToolStripItem) ((ToolStripItem)control).PerformClick();
            else typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            Wait(50);
        }

        /// <summary>
        /// Closes a window as its close box does and lets its closing events run.
        /// </summary>
        public static void Close(Form form) {
            form.Close();
            Wait(300);
        }

        /// <summary>
        /// Lets the window's timers and events run for the given time, and returns the longest
        /// that the window took to answer in it.
        /// </summary>
        public static long Wait(int milliseconds) {
            Stopwatch watch = Stopwatch.StartNew();
            long longest = 0;
            while (watch.ElapsedMilliseconds < milliseconds) {
                long before = watch.ElapsedMilliseconds;
                Application.DoEvents();
                longest = Math.Max(longest, watch.ElapsedMilliseconds - before);
                System.Threading.Thread.Sleep(10);
            }
            return longest;
        }

        /// <summary>
        /// The commands that reached the layout, as the DCCMan stand-in logs them.
        /// </summary>
        public static string[] Log() {
            return File.Exists("DCCMan.log") ? File.ReadAllLines("DCCMan.log") : new string[0];
        }
    }
}
