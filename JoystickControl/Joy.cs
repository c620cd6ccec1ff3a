/*
 * Lists the attached DirectInput game controllers in a Windows Forms window, lets the user pick
 * one, then polls it on a timer and shows its axes and buttons. The constructor fills the device
 * list. A double-click or the select button opens the device whose name matches the selected
 * entry, sets its data format, acquires it and starts the timer. Each tick polls that device and
 * rebuilds the display from its current state. The joystick field is shared by all these steps. It
 * is disposed whenever it is replaced, and again with the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;

// Tutorial: How to use joystick

namespace JoystickControl
{
      public class Joy : System.Windows.Forms.Form
      {
            /// <summary>
            /// Holds the single open device. Each handler disposes the previous device before
            /// assigning a new one here.
            /// </summary>
            Microsoft.DirectX.DirectInput.Device joystick = null;


            #region Designer generated Code
            private System.Windows.Forms.ListBox deviceListBox;
            private System.Windows.Forms.ListBox statusBox;
            private System.Windows.Forms.Timer pollTimer;
            private System.Windows.Forms.Button joystickSelectButton;
            private System.Windows.Forms.Label label1;
            /// <summary>
            /// Shows the X axis with a range of 0 to 65535, set in InitializeComponent. The tick
            /// assigns X to this bar directly.
            /// </summary>
            private System.Windows.Forms.TrackBar xStrengthBar;
            /// <summary>
            /// Vertical bar with a range of -65535 to 0. The tick writes a negated Y or Z, so a raw
            /// 0 sits at the top and 65535 at the bottom.
            /// </summary>
            private System.Windows.Forms.TrackBar yzStrengthBar;
            private System.Windows.Forms.RadioButton button1;
            private System.Windows.Forms.RadioButton button2;
            private System.Windows.Forms.RadioButton button3;
            private System.Windows.Forms.RadioButton button4;
            private System.Windows.Forms.ListBox buttonStatusBox;
            private System.Windows.Forms.ListBox buttonListbox;

      /// <summary>
      /// Releases the designer components and the device only when disposing is true, not on a
      /// finalizer pass.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
                if (joystick != null) joystick.Dispose();
            }
            base.Dispose( disposing );
      }

      private void InitializeComponent()
      {
            this.components = new System.ComponentModel.Container();
            this.deviceListBox = new System.Windows.Forms.ListBox();
            this.statusBox = new System.Windows.Forms.ListBox();
            this.pollTimer = new System.Windows.Forms.Timer(this.components);
            this.joystickSelectButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.xStrengthBar = new System.Windows.Forms.TrackBar();
            this.yzStrengthBar = new System.Windows.Forms.TrackBar();
            this.button1 = new System.Windows.Forms.RadioButton();
            this.button2 = new System.Windows.Forms.RadioButton();
            this.button3 = new System.Windows.Forms.RadioButton();
            this.button4 = new System.Windows.Forms.RadioButton();
            this.buttonStatusBox = new System.Windows.Forms.ListBox();
            this.buttonListbox = new System.Windows.Forms.ListBox();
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
            // buttonListbox
            // 
            this.buttonListbox.FormattingEnabled = true;
            this.buttonListbox.Location = new System.Drawing.Point(61, 148);
            this.buttonListbox.Name = "buttonListbox";
            this.buttonListbox.Size = new System.Drawing.Size(350, 56);
            this.buttonListbox.TabIndex = 11;
            // 
            // Joy
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(423, 361);
            this.Controls.Add(this.buttonListbox);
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
            this.Name = "Joy";
            this.Text = "Form1";
            ((System.ComponentModel.ISupportInitialize)(this.xStrengthBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.yzStrengthBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

      }

      #endregion

            private System.ComponentModel.IContainer components = null;

            public Joy()
            {
            //
            // Required for Windows Form Designer support
            //
                  InitializeComponent();

                  // A 50 ms interval gives about twenty refreshes a second. The timer only starts
                  // once a device is selected.
                  pollTimer.Interval = 50;

                  // Enumerate joysticks in the system.
                  try
                  {
                        // AttachedOnly limits the list to controllers that are currently plugged
                        // in. With none attached, the list stays empty and nothing is opened.
                        DeviceList gameControllerList = Manager.GetDevices(DeviceClass.GameControl,EnumDevicesFlags.AttachedOnly);
                        if(gameControllerList.Count > 0)
                        {
                              string[] joystickNames=new string[gameControllerList.Count];
                              int j=0;
                              foreach(Microsoft.DirectX.DirectInput.DeviceInstance deviceInstance in gameControllerList)
                              {
                                    // Create he device.
                                    if (joystick != null) joystick.Dispose();
                                    // Each device is opened here only to read its instance name.
                                    // After the loop, joystick holds the last enumerated device,
                                    // and the earlier ones have been disposed.
                                    joystick = new Microsoft.DirectX.DirectInput.Device(deviceInstance.InstanceGuid);

                                    // Set the cooperative level to let DInput know how this device should
                                    // interact with the system and with other DInput applications.
                                    joystick.SetCooperativeLevel(this.Handle, CooperativeLevelFlags.Background | CooperativeLevelFlags.NonExclusive);
                                    joystickNames[j] = joystick.DeviceInformation.InstanceName;
                                    deviceListBox.Items.Add(joystickNames[j]);
                                    j++;
                              }
                              // Highlights the first entry so the select button works without a
                              // click in the list.
                              deviceListBox.SelectedIndex=0;
                        }
                  
                  }
                  catch(Exception ex) 
                  {
                        // Any failure is shown as the full exception text. The form still opens,
                        // showing whatever names were added before the failure.
                        MessageBox.Show(ex.ToString());
                  }      
            }

            private void deviceListBox_DoubleClick(object sender, System.EventArgs e)
            {
                  // Enumerate joysticks in the system.
                  try
                  {
                        DeviceList gameControllerList = Manager.GetDevices(DeviceClass.GameControl,EnumDevicesFlags.AttachedOnly);
                        if(gameControllerList.Count > 0)
                        {
                              foreach(Microsoft.DirectX.DirectInput.DeviceInstance deviceInstance in gameControllerList)
                              {
                                    // Devices are matched by instance name. If two pads share a
                                    // name, the later one wins. With nothing selected, joystick
                                    // keeps the device opened earlier.
                                    if(deviceListBox.SelectedItem!=null && deviceListBox.SelectedItem.ToString()==deviceInstance.InstanceName)
                                    {
                                    // Create he device.
                                          if (joystick != null) joystick.Dispose();
                                          joystick = new Microsoft.DirectX.DirectInput.Device(deviceInstance.InstanceGuid);

                                    // Set the cooperative level to let DInput know how this device should
                                    // interact with the system and with other DInput applications.
                                          joystick.SetCooperativeLevel(this.Handle, CooperativeLevelFlags.NonExclusive | CooperativeLevelFlags.Background);
                                     }
                              }
                        }
                        // If no device was ever opened, joystick is null here, and the exception
                        // lands in the catch below.
                        MessageBox.Show("Using "+joystick.DeviceInformation.InstanceName);
                  
                        // The data format must be set before Acquire. The Joystick format is what
                        // makes CurrentJoystickState available in the tick.
                        joystick.SetDataFormat(Microsoft.DirectX.DirectInput.DeviceDataFormat.Joystick);
                        joystick.Acquire();
                        pollTimer.Start();
                  }
                  catch(Exception x) 
                  {
                        MessageBox.Show(x.ToString());
                  }
            }

            private void joystickSelectButton_Click(object sender, System.EventArgs e)
            {
                  // The button shares the double-click logic, so both act on the highlighted
                  // entry.
                  deviceListBox_DoubleClick(sender,e);
            }

            private void pollTimer_Tick(object sender, System.EventArgs e)
            {
                  // Clearing first keeps one line per box and unmarks released buttons on each
                  // tick.
                  statusBox.Items.Clear();
                  buttonStatusBox.Items.Clear();
                  buttonListbox.Items.Clear();
                  button1.Checked=false;
                  button2.Checked=false;
                  button3.Checked=false;
                  button4.Checked=false;

                  // Poll refreshes the device before its current state is read. A pad that is
                  // unplugged or has lost its input fails it; the polling stops until the pad is
                  // selected again.
                  try
                  {
                        joystick.Poll();
                  }
                  catch(Exception x)
                  {
                        pollTimer.Stop();
                        MessageBox.Show(x.ToString());
                        return;
                  }

                  Microsoft.DirectX.DirectInput.JoystickState s = joystick.CurrentJoystickState;
                  statusBox.Items.Add("x: "+s.X+" y: "+s.Y+" z: "+s.Z);
                  xStrengthBar.Value=s.X;
                  
                  // Shows Z when it is past centre and beyond Y in the same direction, otherwise
                  // Y. For example, with Y=32767 and Z=60000 the bar gets -60000. With Y=60000 and
                  // Z=40000, Z is not beyond Y, so the bar gets -60000 from Y.
                  if(s.Z>32768 && s.Z>s.Y || s.Z<32767 && s.Z<s.Y)
                        yzStrengthBar.Value=-1*s.Z;
                  else
                        yzStrengthBar.Value=-1*s.Y;
                  // Shows the first four button values. A value above zero counts as pressed in
                  // the checks below.
                  buttonStatusBox.Items.Add(s.GetButtons()[0].ToString()+" "+s.GetButtons()[1].ToString()+" "+s.GetButtons()[2].ToString()+" "+s.GetButtons()[3].ToString());
                  string buttonList="";
                  // Lists every button the state reports, separated by two spaces.
                  for(int i=0;i<s.GetButtons().Length;i++)
                  {
                        buttonList=buttonList+s.GetButtons()[i].ToString()+"  ";
                  }
                  buttonListbox.Items.Add(buttonList);

                  // The radio buttons keep the default AutoCheck, so checking one unchecks the
                  // others on the form. When several buttons are held, only the highest-numbered
                  // one stays marked.
                  if(s.GetButtons()[0]>0)
                        button1.Checked=true;
                  if(s.GetButtons()[1]>0)
                        button2.Checked=true;
                  if(s.GetButtons()[2]>0)
                        button3.Checked=true;
                  if(s.GetButtons()[3]>0)
                        button4.Checked=true;

                  
            }
      }
}
