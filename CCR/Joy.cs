/*
 * Lets a game controller drive one DCC train and set a list of turnouts through the native tos_api
 * calls, using a pipe handle from the caller. The constructor lists the attached controllers, and
 * selecting one acquires it and starts the 200 ms poll timer. Each poll maps the Y or Z axis to
 * speed and direction and the X axis to a left/right state. Speed is sent only when it changes,
 * and turnouts only when the left/right state changes. A change refills a queue of turnout
 * addresses, which the 167 ms turnout timer drains one address per tick.
 */
using System;
using System.Runtime.InteropServices;

namespace CCR {
    public class Joy : System.Windows.Forms.Form {
        /// <summary>
        /// Pipe handle from the caller, passed unchanged to every native call; this class never
        /// opens or closes it.
        /// </summary>
        private IntPtr pipeHandle = IntPtr.Zero;
        /// <summary>
        /// The caller's list box of turnout addresses, read again at each left/right change, so
        /// edits to it apply from the next change on.
        /// </summary>
        private System.Windows.Forms.ListBox turnoutListbox;

        /// <summary>
        /// Direction is 1 when the axis reads below its midpoint and 0 otherwise; the bool results
        /// of both calls are ignored.
        /// </summary>
        [DllImport("tos_api.dll")]
        public static extern bool TOS_SetTrainSpeedDCC(uint TrainAddress, uint Speed, byte direction, IntPtr pipe);
        [DllImport("tos_api.dll")]
        public static extern bool TOS_SetTurnout(uint Address, byte value, IntPtr pipe);

        // Joy device to be used in DirectInput
        private Microsoft.DirectX.DirectInput.Device joystick;
        // List box that will hold our game controllers (named joysticks) name
        private System.Windows.Forms.ListBox deviceListBox;
        // Text box that will hold the status of our holding bool buttons
        private System.Windows.Forms.ListBox statusBox;
        // Timer that will poll our gamepad
        private System.Windows.Forms.Timer pollTimer;
        // Timer that sets the queued turnouts one by one, 167 ms apart
        private System.Windows.Forms.Timer turnoutTimer;
        /// <summary>
        /// Turnout addresses still to be set for the current left/right state; it is cleared and
        /// refilled at each change.
        /// </summary>
        private System.Collections.Generic.Queue<uint> turnoutQueue = new System.Collections.Generic.Queue<uint>();
        // Button that will select the device from the size of the device list
        private System.Windows.Forms.Button joystickSelectButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TrackBar xStrengthBar;
        private System.Windows.Forms.TrackBar yzStrengthBar;
        private System.Windows.Forms.RadioButton button1;
        private System.Windows.Forms.RadioButton button2;
        private System.Windows.Forms.RadioButton button3;
        private System.Windows.Forms.RadioButton button4;
        private System.Windows.Forms.ListBox buttonStatusBox;
        private System.Windows.Forms.Label trainIDLabel;
        private System.Windows.Forms.Label ptrHandle;
        private System.Windows.Forms.Label speedLabel;

        // id of the train that's assoceated to our gamepad.
        private UInt16 trainaddr = 0;
        // value that holds our pre loop speed, there for not to loop unessecary massages
        private double oldSpeed = 0;

        /// <summary>
        /// Left/right state last applied to the turnouts: -1 until the first change, then 0 or 1,
        /// and also the value sent with each turnout.
        /// </summary>
        private int oldDir = -1;
        private int newDir = -1;
        private System.Windows.Forms.Label label2;
        private System.ComponentModel.IContainer components = null;

        public Joy(ushort trainId, IntPtr pipe, System.Windows.Forms.ListBox turnOutCollection) {
            InitializeComponent();
            trainIDLabel.Text = "You are controlling train " + trainId;
            ptrHandle.Text = "Using pipe " + pipe + " to DCCMan";
            trainaddr = trainId;
            pipeHandle = pipe;
            turnoutListbox = turnOutCollection;
            // The interval is set here, but the timer starts only after a controller is selected.
            pollTimer.Interval = 200;


            try {
                // Enumerate game controllers (named joystick)

                Microsoft.DirectX.DirectInput.DeviceList devices = Microsoft.DirectX.DirectInput.Manager.GetDevices(
                    Microsoft.DirectX.DirectInput.DeviceClass.GameControl,
                    Microsoft.DirectX.DirectInput.EnumDevicesFlags.AttachedOnly);
                if (devices.Count > 0) {
                    string[] joyNames = new string[devices.Count];

                    int count = 0;
                    foreach (Microsoft.DirectX.DirectInput.DeviceInstance device in devices) {
                        // A Device is opened for each attached controller just to read its name,
                        // disposing the previous one, so after the loop joystick holds the last
                        // device, which stays in use if the later name lookup finds no match.
                        if (joystick != null) joystick.Dispose();
                        joystick = new Microsoft.DirectX.DirectInput.Device(device.InstanceGuid);
                        joystick.SetCooperativeLevel(this.Handle, Microsoft.DirectX.DirectInput.CooperativeLevelFlags.NonExclusive | Microsoft.DirectX.DirectInput.CooperativeLevelFlags.Background);

                        joyNames[count] = joystick.DeviceInformation.InstanceName;
                        deviceListBox.Items.Add(joyNames[count]);
                        count++;
                    }

                    // Highlights the first name so the select button works without a click in the
                    // list.
                    deviceListBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        private void deviceListBox_DoubleClick(object sender, EventArgs e) {
            try {
                // Enumerate game controllers (named joystick)
                Microsoft.DirectX.DirectInput.DeviceList devices = Microsoft.DirectX.DirectInput.Manager.GetDevices(
                    Microsoft.DirectX.DirectInput.DeviceClass.GameControl,
                    Microsoft.DirectX.DirectInput.EnumDevicesFlags.AttachedOnly);
                if (devices.Count > 0) {
                    foreach (Microsoft.DirectX.DirectInput.DeviceInstance device in devices) {
                        // The selected text is compared to each instance name; if two controllers
                        // share a name, the last match wins.
                        if (Convert.ToString(deviceListBox.SelectedItem) == device.InstanceName) {
                            if (joystick != null) joystick.Dispose();
                            joystick = new Microsoft.DirectX.DirectInput.Device(device.InstanceGuid);
                            joystick.SetCooperativeLevel(this.Handle, Microsoft.DirectX.DirectInput.CooperativeLevelFlags.NonExclusive | Microsoft.DirectX.DirectInput.CooperativeLevelFlags.Background);

                        }
                    }
                }

                System.Windows.Forms.MessageBox.Show("Using " + joystick.DeviceInformation.InstanceName);

                // Should be a valid device
                joystick.SetDataFormat(Microsoft.DirectX.DirectInput.DeviceDataFormat.Joystick);

                // DirectInput needs the data format set before Acquire, so these two calls must
                // stay in this order.
                joystick.Acquire();

                pollTimer.Start();
            }
            catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        private void joystickSelectButton_Click(object sender, EventArgs e) {
            deviceListBox_DoubleClick(sender, e);
        }

        /// <summary>
        /// Display state is reset at the start of each tick so only what this poll reads is shown.
        /// </summary>
        private void pollTimer_Tick(object sender, EventArgs e) {
            int speedMultiplier = 7;
            label2.Text = "Normal Speed";
            label2.ForeColor = System.Drawing.Color.Black; 

            statusBox.Items.Clear();
            buttonStatusBox.Items.Clear();

            button1.Checked = false;
            button2.Checked = false;
            button3.Checked = false;
            button4.Checked = false;

            // A pad that is unplugged or has lost its input fails the poll; the polling stops
            // until the pad is selected again.
            try {
                joystick.Poll();
            }
            catch (Exception ex) {
                pollTimer.Stop();
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                return;
            }

            // Get joystick state
            Microsoft.DirectX.DirectInput.JoystickState state = joystick.CurrentJoystickState;

            statusBox.Items.Add("x: " + state.X + " y: " + state.Y + " z: " + state.Z);

            xStrengthBar.Value = state.X;
            // Z is used when it is above 32768 and above Y, or below 32767 and below Y; otherwise
            // Y is used. For example, Y 32767 with Z 50000 gives Z, and Y 60000 with Z 50000 gives
            // Y. The value is negated to fit the bar's range of -65535 to 0.
            if (state.Z > 32768 && state.Z > state.Y || state.Z < 32767 && state.Z < state.Y) {
                yzStrengthBar.Value = -1 * state.Z;
            }
            else {
                yzStrengthBar.Value = -1 * state.Y;

            }

            buttonStatusBox.Items.Add(state.GetButtons()[0] + " " + state.GetButtons()[1] + " " + state.GetButtons()[2] + " " + state.GetButtons()[3]);

            if (state.GetButtons()[0] > 0) button1.Checked = true;
            if (state.GetButtons()[1] > 0) button2.Checked = true;
            if (state.GetButtons()[2] > 0) button3.Checked = true;
            if (state.GetButtons()[3] > 0) button4.Checked = true;

            if ((state.GetButtons()[7] > 0) || (state.GetButtons()[6] > 0)) {
                label2.Text = "Fast Speed";
                label2.ForeColor = System.Drawing.Color.Red;
                // Holding button 6 or 7 doubles the top speed step from 7 to 14.
                speedMultiplier = 14;
            }

            // Undoes the negation and scales the axis to about 0..2, with 1 at the midpoint: 0
            // gives 0, 32767 gives 1, and 65535 gives about 2.00006.
            double trainSpeed = (double)yzStrengthBar.Value / (-32767);
            // don't loop for nothing
            if (oldSpeed != trainSpeed) {
                oldSpeed = trainSpeed;
                // Below 1 runs direction 1 at (1 - t) * multiplier; otherwise direction 0 at (t -
                // 1) * multiplier, truncated by the cast. Axis 16383 gives t about 0.5 and speed
                // 3, axis 65535 in fast mode gives 14, and the midpoint gives 0.
                if (trainSpeed < 1) {
                    TOS_SetTrainSpeedDCC(trainaddr, (uint)((1 - trainSpeed) * speedMultiplier), 1, pipeHandle);
                }
                else {
                    TOS_SetTrainSpeedDCC(trainaddr, (uint)((trainSpeed - 1) * speedMultiplier), 0, pipeHandle);
                }
            }

            // Check left right
            newDir = -1;
            // An X of exactly 32767 leaves newDir at -1, which the check below ignores, so the
            // last state is kept.
            if (state.X < 32767) newDir = 0;
            else if (state.X > 32767) newDir = 1;
            // If a difference move all the turnouts, one by one on the turnout timer
            if (oldDir != newDir && newDir != -1) {
                // Shows the previous state before it is overwritten.
                speedLabel.Text = oldDir.ToString();
                // Clearing first drops any addresses not yet sent for the old state; each list
                // item is parsed as an unsigned number.
                turnoutQueue.Clear();
                for (int j = 0; j < turnoutListbox.Items.Count; j++) {
                    turnoutQueue.Enqueue(Convert.ToUInt32(turnoutListbox.Items[j].ToString()));
                }
                oldDir = newDir;
                // The timer is stopped and the tick is called directly, so the first turnout is
                // set at once and the next one 167 ms later.
                turnoutTimer.Stop();
                turnoutTimer_Tick(sender, e);
            }

        }

        private void turnoutTimer_Tick(object sender, EventArgs e) {
            // Sends one address per tick with the current state as the value, and keeps the timer
            // running only while addresses remain, so an empty queue stops it.
            if (turnoutQueue.Count > 0) TOS_SetTurnout(turnoutQueue.Dequeue(), (byte)oldDir, pipeHandle);
            turnoutTimer.Enabled = turnoutQueue.Count > 0;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            // The acquired controller is released here as well; the timers are disposed along with
            // components.
            if (disposing && (joystick != null)) {
                joystick.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Joy));
            this.deviceListBox = new System.Windows.Forms.ListBox();
            this.statusBox = new System.Windows.Forms.ListBox();
            this.pollTimer = new System.Windows.Forms.Timer(this.components);
            this.turnoutTimer = new System.Windows.Forms.Timer(this.components);
            this.joystickSelectButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.xStrengthBar = new System.Windows.Forms.TrackBar();
            this.yzStrengthBar = new System.Windows.Forms.TrackBar();
            this.button1 = new System.Windows.Forms.RadioButton();
            this.button2 = new System.Windows.Forms.RadioButton();
            this.button3 = new System.Windows.Forms.RadioButton();
            this.button4 = new System.Windows.Forms.RadioButton();
            this.buttonStatusBox = new System.Windows.Forms.ListBox();
            this.trainIDLabel = new System.Windows.Forms.Label();
            this.ptrHandle = new System.Windows.Forms.Label();
            this.speedLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.xStrengthBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.yzStrengthBar)).BeginInit();
            this.SuspendLayout();
            // 
            // deviceListBox
            // 
            this.deviceListBox.FormattingEnabled = true;
            this.deviceListBox.Location = new System.Drawing.Point(9, 8);
            this.deviceListBox.Name = "deviceListBox";
            this.deviceListBox.Size = new System.Drawing.Size(281, 43);
            this.deviceListBox.TabIndex = 0;
            this.deviceListBox.DoubleClick += new System.EventHandler(this.deviceListBox_DoubleClick);
            // 
            // statusBox
            // 
            this.statusBox.FormattingEnabled = true;
            this.statusBox.Location = new System.Drawing.Point(87, 89);
            this.statusBox.Name = "statusBox";
            this.statusBox.Size = new System.Drawing.Size(203, 17);
            this.statusBox.TabIndex = 1;
            // 
            // pollTimer
            // 
            this.pollTimer.Tick += new System.EventHandler(this.pollTimer_Tick);
            // 
            // turnoutTimer
            // 
            this.turnoutTimer.Interval = 167;
            this.turnoutTimer.Tick += new System.EventHandler(this.turnoutTimer_Tick);
            // 
            // joystickSelectButton
            // 
            this.joystickSelectButton.Location = new System.Drawing.Point(9, 57);
            this.joystickSelectButton.Name = "joystickSelectButton";
            this.joystickSelectButton.Size = new System.Drawing.Size(281, 26);
            this.joystickSelectButton.TabIndex = 2;
            this.joystickSelectButton.Text = "Select Highlighted Gamepad";
            this.joystickSelectButton.UseVisualStyleBackColor = true;
            this.joystickSelectButton.Click += new System.EventHandler(this.joystickSelectButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 90);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(69, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Raw Polling: ";
            // 
            // xStrengthBar
            // 
            this.xStrengthBar.Location = new System.Drawing.Point(41, 304);
            this.xStrengthBar.Maximum = 65535;
            this.xStrengthBar.Name = "xStrengthBar";
            this.xStrengthBar.Size = new System.Drawing.Size(249, 45);
            this.xStrengthBar.TabIndex = 4;
            this.xStrengthBar.TickFrequency = 1000;
            this.xStrengthBar.TickStyle = System.Windows.Forms.TickStyle.Both;
            // 
            // yzStrengthBar
            // 
            this.yzStrengthBar.Location = new System.Drawing.Point(9, 106);
            this.yzStrengthBar.Maximum = 0;
            this.yzStrengthBar.Minimum = -65535;
            this.yzStrengthBar.Name = "yzStrengthBar";
            this.yzStrengthBar.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.yzStrengthBar.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.yzStrengthBar.RightToLeftLayout = true;
            this.yzStrengthBar.Size = new System.Drawing.Size(45, 214);
            this.yzStrengthBar.TabIndex = 5;
            this.yzStrengthBar.TickFrequency = 1000;
            this.yzStrengthBar.TickStyle = System.Windows.Forms.TickStyle.Both;
            // 
            // button1
            // 
            this.button1.AutoSize = true;
            this.button1.Location = new System.Drawing.Point(81, 212);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(61, 17);
            this.button1.TabIndex = 6;
            this.button1.TabStop = true;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.AutoSize = true;
            this.button2.Location = new System.Drawing.Point(81, 235);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(61, 17);
            this.button2.TabIndex = 7;
            this.button2.TabStop = true;
            this.button2.Text = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // button3
            // 
            this.button3.AutoSize = true;
            this.button3.Location = new System.Drawing.Point(81, 258);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(61, 17);
            this.button3.TabIndex = 8;
            this.button3.TabStop = true;
            this.button3.Text = "button3";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // button4
            // 
            this.button4.AutoSize = true;
            this.button4.Location = new System.Drawing.Point(81, 281);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(61, 17);
            this.button4.TabIndex = 9;
            this.button4.TabStop = true;
            this.button4.Text = "button4";
            this.button4.UseVisualStyleBackColor = true;
            // 
            // buttonStatusBox
            // 
            this.buttonStatusBox.FormattingEnabled = true;
            this.buttonStatusBox.Location = new System.Drawing.Point(87, 113);
            this.buttonStatusBox.Name = "buttonStatusBox";
            this.buttonStatusBox.Size = new System.Drawing.Size(202, 17);
            this.buttonStatusBox.TabIndex = 10;
            // 
            // trainIDLabel
            // 
            this.trainIDLabel.AutoSize = true;
            this.trainIDLabel.Location = new System.Drawing.Point(86, 152);
            this.trainIDLabel.Name = "trainIDLabel";
            this.trainIDLabel.Size = new System.Drawing.Size(13, 13);
            this.trainIDLabel.TabIndex = 11;
            this.trainIDLabel.Text = "--";
            // 
            // ptrHandle
            // 
            this.ptrHandle.AutoSize = true;
            this.ptrHandle.Location = new System.Drawing.Point(86, 174);
            this.ptrHandle.Name = "ptrHandle";
            this.ptrHandle.Size = new System.Drawing.Size(13, 13);
            this.ptrHandle.TabIndex = 12;
            this.ptrHandle.Text = "--";
            // 
            // speedLabel
            // 
            this.speedLabel.AutoSize = true;
            this.speedLabel.Location = new System.Drawing.Point(6, 323);
            this.speedLabel.Name = "speedLabel";
            this.speedLabel.Size = new System.Drawing.Size(13, 13);
            this.speedLabel.TabIndex = 13;
            this.speedLabel.Text = "--";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(181, 284);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(13, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "--";
            // 
            // Joy
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(302, 361);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.speedLabel);
            this.Controls.Add(this.ptrHandle);
            this.Controls.Add(this.trainIDLabel);
            this.Controls.Add(this.buttonStatusBox);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.yzStrengthBar);
            this.Controls.Add(this.xStrengthBar);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.joystickSelectButton);
            this.Controls.Add(this.statusBox);
            this.Controls.Add(this.deviceListBox);
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            this.Name = "Joy";
            this.Text = "Joystick Control";
            ((System.ComponentModel.ISupportInitialize)(this.xStrengthBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.yzStrengthBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
