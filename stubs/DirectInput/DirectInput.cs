// Stand-in for Managed DirectX's Microsoft.DirectX.DirectInput, with only the members that the Joy
// windows call. A gamepad is a device these machines lack, so the attached pads are read from
// joysticks.txt in the working directory, one pad a line: name,X,Y,Z,button,button,... (axes 0 to
// 65535, 32767 at rest; buttons 0 up, 128 down). No file means no pad is attached.
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.DirectX.DirectInput {
    public enum DeviceClass { GameControl }

    public enum EnumDevicesFlags { AttachedOnly }

    [Flags]
    public enum CooperativeLevelFlags { NonExclusive = 2, Background = 8 }

    public enum DeviceDataFormat { Joystick }

    public class DeviceInstance {
        internal readonly string[] Fields;

        internal DeviceInstance(string line) {
            Fields = line.Split(',');
            // The same name always gives the same guid.
            InstanceGuid = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(InstanceName)));
        }

        public Guid InstanceGuid { get; private set; }

        public string InstanceName { get { return Fields[0]; } }
    }

    public class DeviceList : IEnumerable {
        internal readonly ArrayList Instances = new ArrayList();

        public int Count { get { return Instances.Count; } }

        public IEnumerator GetEnumerator() {
            return Instances.GetEnumerator();
        }
    }

    public static class Manager {
        public static DeviceList GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags) {
            DeviceList devices = new DeviceList();
            if (File.Exists("joysticks.txt")) {
                foreach (string line in File.ReadAllLines("joysticks.txt")) {
                    if (line.Trim().Length > 0) devices.Instances.Add(new DeviceInstance(line));
                }
            }
            return devices;
        }
    }

    public class Device : IDisposable {
        private readonly Guid instanceGuid;
        private bool disposed;

        public Device(Guid instanceGuid) {
            this.instanceGuid = instanceGuid;
            Poll();
        }

        public DeviceInstance DeviceInformation { get; private set; }

        public JoystickState CurrentJoystickState { get; private set; }

        public void SetCooperativeLevel(IntPtr window, CooperativeLevelFlags flags) { }

        public void SetDataFormat(DeviceDataFormat format) { }

        public void Acquire() { }

        public void Dispose() {
            disposed = true;
        }

        /// <summary>
        /// Reads the pad's line again, so a change to the file shows at the next poll. A pad whose
        /// line is gone is unplugged, and like a disposed device it fails the poll.
        /// </summary>
        public void Poll() {
            if (disposed) throw new ObjectDisposedException("Device");
            bool attached = false;
            foreach (DeviceInstance instance in Manager.GetDevices(DeviceClass.GameControl, EnumDevicesFlags.AttachedOnly)) {
                if (instance.InstanceGuid == instanceGuid) {
                    DeviceInformation = instance;
                    CurrentJoystickState = new JoystickState(instance.Fields);
                    attached = true;
                }
            }
            if (!attached) throw new InvalidOperationException("The pad is no longer attached.");
        }
    }

    public class JoystickState {
        private readonly byte[] buttons = new byte[32];

        internal JoystickState(string[] fields) {
            X = Convert.ToInt32(fields[1]);
            Y = Convert.ToInt32(fields[2]);
            Z = Convert.ToInt32(fields[3]);
            for (int i = 4; i < fields.Length && i - 4 < buttons.Length; i++) {
                buttons[i - 4] = Convert.ToByte(fields[i]);
            }
        }

        public int X { get; private set; }

        public int Y { get; private set; }

        public int Z { get; private set; }

        public byte[] GetButtons() {
            return (byte[])buttons.Clone();
        }
    }
}
