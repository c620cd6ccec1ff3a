// Stand-in for DCCMan.exe, the DCC manager that commands the layout's DCC station over the serial
// port. It serves the pipe TOSUI until it is killed and carries out each call that the tos_api and
// kmp_client_api stand-ins send, one text line a call and one line back. Sensor values come from
// aiu.txt in the working directory ("60 0 1 0 0" a unit), and every command carried out is appended
// to DCCMan.log there.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.IO.Ports;

namespace DCCMan {
    static class Program {
        private static readonly Queue<string> messages = new Queue<string>();
        private static readonly Dictionary<string, string> trains = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> turnouts = new Dictionary<string, string>();
        private static SerialPort port;

        static void Main() {
            while (true) {
                using (NamedPipeServerStream pipe = new NamedPipeServerStream("TOSUI", PipeDirection.InOut)) {
                    pipe.WaitForConnection();
                    StreamReader reader = new StreamReader(pipe);
                    StreamWriter writer = new StreamWriter(pipe);
                    writer.AutoFlush = true;
                    string call;
                    while ((call = reader.ReadLine()) != null) {
                        writer.WriteLine(CarryOut(call.Split(' ')));
                    }
                }
            }
        }

        /// <summary>
        /// Carries out one call and gives the answer line: "1" for a command, and for GetMessage the
        /// number of waiting messages, then the oldest one, or "0" when none waits.
        /// </summary>
        private static string CarryOut(string[] call) {
            if (call[0] == "GetMessage") {
                return messages.Count == 0 ? "0" : messages.Count + " " + messages.Dequeue();
            }
            switch (call[0]) {
                case "InitDCC":
                    messages.Enqueue("DCCMan " + (OpenPort(call[1]) ? 0x1311 : 0x1312));
                    break;
                case "SetTrainSpeedDCC":
                    trains[call[1]] = call[2] + " " + call[3];
                    break;
                case "SetTurnout":
                    turnouts[call[1]] = call[2];
                    break;
                case "ReadAIU":
                    messages.Enqueue("DCCMan 0 " + call[2] + " " + call[1] + " " + ReadSensors(call[1]));
                    break;
            }
            File.AppendAllText("DCCMan.log", string.Join(" ", call) + Environment.NewLine);
            return "1";
        }

        private static bool OpenPort(string name) {
            try {
                if (port != null) port.Close();
                port = new SerialPort(name);
                port.Open();
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// The four sensor values of a unit from its line in aiu.txt; a unit not listed, or no file,
        /// reads 0 0 0 0.
        /// </summary>
        private static string ReadSensors(string address) {
            if (File.Exists("aiu.txt")) {
                foreach (string line in File.ReadAllLines("aiu.txt")) {
                    string[] values = line.Trim().Split(' ');
                    if (values.Length == 5 && values[0] == address) return string.Join(" ", values, 1, 4);
                }
            }
            return "0 0 0 0";
        }
    }
}
