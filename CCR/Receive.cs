/*
 * Shows a Windows Forms window that starts two helper programs hidden, connects to the local named
 * pipe "TOSUI", and passes that pipe's raw handle to native functions in two DLLs to drive trains
 * and turnouts and to read four sensor units. The constructor runs startUp, then connectToPipe,
 * then initDCC, and exits the application with a message if either of the first two fails. Speed
 * text boxes, the slider, the stop button and the turnout controls each build one native command
 * from control values. A 250 ms timer or a button polls the sensor units and marks changed
 * readings in blue. Closing the window stops the train before killing both helper processes, and
 * the gamepad button hands the train id, the pipe handle and the turnout list to a Joy window.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;//needed for DLLImport
using System.Text;
using System.Diagnostics;
using System.IO.Pipes;
using System.Threading;
namespace CCR
{
    /// <summary>
    /// Main GUI Code.  Handles all CCR operations.
    /// </summary>
    public class Receive : System.Windows.Forms.Form
    {
        /// <summary>
        /// Every native call takes the connected pipe's handle as its last argument. Passing ref to
        /// element 0 of a byte array gives the native side the address of the array's first byte,
        /// so it fills the whole buffer in place.
        /// </summary>
        [DllImport("tos_api.dll")]public static extern bool TOS_InitDCC(string port, IntPtr pipe);
        [DllImport("kmp_client_api.dll")] public static extern bool SendMessageToPeer(string message, ushort length, ushort code, string Destination, IntPtr pipe);
        [DllImport("tos_api.dll")]public static extern bool TOS_ReadAIU(uint address, uint input, IntPtr pipe);
        [DllImport("tos_api.dll")]public static extern bool TOS_SetTrainSpeedDCC(uint TrainAddress, uint Speed, byte direction, IntPtr pipe);
        [DllImport("tos_api.dll")]public static extern bool TOS_SetTurnout(uint Address, byte value, IntPtr pipe);
        [DllImport("kmp_client_api.dll")]public static extern int GetMessageFromPeer(ref byte From, ref uint ServiceCode, ref byte MessageData, ref uint MessageLength, IntPtr pipe);
        /// <summary>
        /// This is not connected until connectToPipe runs, and every native call and the Joy window
        /// then share its handle.
        /// </summary>
        private NamedPipeClientStream pipe = new NamedPipeClientStream(".", "TOSUI", PipeDirection.InOut);
        private string[] procs = new string[5];
        private ProcessStartInfo test = new ProcessStartInfo();
        private ProcessStartInfo DCCMan = new ProcessStartInfo();
        /// <summary>
        /// Holds the last four-value reading of each sensor unit, indexed 0 to 3 in the order of
        /// addresses 60 to 63. Each entry starts null, so the first reply from each unit counts as
        /// a change.
        /// </summary>
        private string[] aiuStatusMessage = new string[4];
        /// <summary>
        /// Holds the last turnout value taken from the check box in turnoutSwitchButton_Click.
        /// </summary>
        private byte dir = 0;
        private System.Windows.Forms.Label comPortID;
        private System.Windows.Forms.Button setTrainSpeedButton;
        private System.Windows.Forms.TextBox trainIdBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox speedBox;
        private System.Windows.Forms.CheckBox directionButton;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.Button turnoutSwitchButton;
        private System.Windows.Forms.CheckBox turnOutDirButton;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.CheckBox timerCheck;
        private System.Windows.Forms.TextBox turnOutAddBox;
        private System.Windows.Forms.Button getMessButton;
        private System.Windows.Forms.Button requestTrackUpdates;
        private System.Windows.Forms.TrackBar speedSlider;
        private System.Windows.Forms.Label speedLabel;
        private System.Windows.Forms.Label dirLabel;
        private System.Windows.Forms.Label aiuLabel1;
        private System.Windows.Forms.Label aiuLabel2;
        private System.Windows.Forms.Label aiuLabel3;
        private System.Windows.Forms.Label aiuLabel4;
        private System.Windows.Forms.TextBox aiuText1;
        private System.Windows.Forms.TextBox aiuText2;
        private System.Windows.Forms.TextBox aiuText3;
        private System.Windows.Forms.TextBox aiuText4;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton quitButton;
        private System.Windows.Forms.ToolStripButton gamepadButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button resetButton;
        private System.Windows.Forms.ListBox turnoutListBox;
        private System.Windows.Forms.Button removeTurnoutButton;
        private System.Windows.Forms.Button addTurnoutButton;
        private System.Windows.Forms.Button turnoutRightButton;
        private System.Windows.Forms.Button turnoutLeftButton;
        /// <summary>
        /// The serial port name given to the constructor, shown in the window and passed to
        /// TOS_InitDCC.
        /// </summary>
        private string port;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Set by startUp and killed in Receive_FormClosing; exe1 runs test.exe and exe2 runs
        /// DCCMan.exe.
        /// </summary>
        private Process exe1;
        private Process exe2;

        public Receive(string from)
        {
            InitializeComponent();
            port = from;
            comPortID.Text = "Using: "+port;
            trainIdBox.Text = "3";

            // The list holds strings, and Left, Right and Reset turn each one back into a number
            // with Convert.ToUInt32.
            turnoutListBox.Items.Add("1");
            turnoutListBox.Items.Add("2");
            turnoutListBox.Items.Add("150");
            turnoutListBox.Items.Add("151");
            turnoutListBox.Items.Add("152");
            turnoutListBox.Items.Add("162");

            // Selecting the first entry lets Left and Right act before the user clicks the list.
            turnoutListBox.SelectedIndex = 0;

            // The && skips connectToPipe when startUp fails, and initDCC runs only once the pipe
            // is connected, since it sends and reads over it.
            if (startUp() && connectToPipe()) 
            {
                initDCC();
            } else 
            {
                MessageBox.Show("Failure to start threads");
                Application.Exit();
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and wires the controls. The speed slider runs from -28 to 28, and both its
        /// ValueChanged and MouseCaptureChanged events send a speed. The timer's Tick handler is
        /// hooked here, while its interval is set in timerCheck_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Receive));
            this.comPortID = new System.Windows.Forms.Label();
            this.setTrainSpeedButton = new System.Windows.Forms.Button();
            this.trainIdBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.speedBox = new System.Windows.Forms.TextBox();
            this.directionButton = new System.Windows.Forms.CheckBox();
            this.stopButton = new System.Windows.Forms.Button();
            this.turnoutSwitchButton = new System.Windows.Forms.Button();
            this.turnOutDirButton = new System.Windows.Forms.CheckBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timerCheck = new System.Windows.Forms.CheckBox();
            this.turnOutAddBox = new System.Windows.Forms.TextBox();
            this.getMessButton = new System.Windows.Forms.Button();
            this.requestTrackUpdates = new System.Windows.Forms.Button();
            this.speedSlider = new System.Windows.Forms.TrackBar();
            this.speedLabel = new System.Windows.Forms.Label();
            this.dirLabel = new System.Windows.Forms.Label();
            this.aiuLabel1 = new System.Windows.Forms.Label();
            this.aiuLabel2 = new System.Windows.Forms.Label();
            this.aiuLabel3 = new System.Windows.Forms.Label();
            this.aiuLabel4 = new System.Windows.Forms.Label();
            this.aiuText1 = new System.Windows.Forms.TextBox();
            this.aiuText2 = new System.Windows.Forms.TextBox();
            this.aiuText3 = new System.Windows.Forms.TextBox();
            this.aiuText4 = new System.Windows.Forms.TextBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.quitButton = new System.Windows.Forms.ToolStripButton();
            this.gamepadButton = new System.Windows.Forms.ToolStripButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.turnoutRightButton = new System.Windows.Forms.Button();
            this.turnoutLeftButton = new System.Windows.Forms.Button();
            this.removeTurnoutButton = new System.Windows.Forms.Button();
            this.addTurnoutButton = new System.Windows.Forms.Button();
            this.turnoutListBox = new System.Windows.Forms.ListBox();
            this.resetButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.speedSlider)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // comPortID
            // 
            this.comPortID.AutoSize = true;
            this.comPortID.Location = new System.Drawing.Point(282, 6);
            this.comPortID.Name = "comPortID";
            this.comPortID.Size = new System.Drawing.Size(13, 13);
            this.comPortID.TabIndex = 0;
            this.comPortID.Text = "--";
            // 
            // setTrainSpeedButton
            // 
            this.setTrainSpeedButton.Location = new System.Drawing.Point(11, 51);
            this.setTrainSpeedButton.Name = "setTrainSpeedButton";
            this.setTrainSpeedButton.Size = new System.Drawing.Size(183, 25);
            this.setTrainSpeedButton.TabIndex = 2;
            this.setTrainSpeedButton.Text = "Set Train Speed";
            this.setTrainSpeedButton.UseVisualStyleBackColor = true;
            this.setTrainSpeedButton.Click += new System.EventHandler(this.setTrainSpeedButton_Click);
            // 
            // trainIdBox
            // 
            this.trainIdBox.Location = new System.Drawing.Point(57, 25);
            this.trainIdBox.Name = "trainIdBox";
            this.trainIdBox.Size = new System.Drawing.Size(43, 20);
            this.trainIdBox.TabIndex = 5;
            this.trainIdBox.Text = "3";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Train ID";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(106, 28);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Speed\r\n";
            // 
            // speedBox
            // 
            this.speedBox.Location = new System.Drawing.Point(150, 25);
            this.speedBox.Name = "speedBox";
            this.speedBox.Size = new System.Drawing.Size(44, 20);
            this.speedBox.TabIndex = 8;
            this.speedBox.Text = "0";
            // 
            // directionButton
            // 
            this.directionButton.AutoSize = true;
            this.directionButton.Location = new System.Drawing.Point(206, 27);
            this.directionButton.Name = "directionButton";
            this.directionButton.Size = new System.Drawing.Size(68, 17);
            this.directionButton.TabIndex = 11;
            this.directionButton.Text = "Direction";
            this.directionButton.UseVisualStyleBackColor = true;
            // 
            // stopButton
            // 
            this.stopButton.ForeColor = System.Drawing.Color.Red;
            this.stopButton.Location = new System.Drawing.Point(200, 51);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(71, 25);
            this.stopButton.TabIndex = 12;
            this.stopButton.Text = "STOP!";
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // turnoutSwitchButton
            // 
            this.turnoutSwitchButton.Location = new System.Drawing.Point(97, 46);
            this.turnoutSwitchButton.Name = "turnoutSwitchButton";
            this.turnoutSwitchButton.Size = new System.Drawing.Size(173, 24);
            this.turnoutSwitchButton.TabIndex = 13;
            this.turnoutSwitchButton.Text = "Change Turnout";
            this.turnoutSwitchButton.UseVisualStyleBackColor = true;
            this.turnoutSwitchButton.Click += new System.EventHandler(this.turnoutSwitchButton_Click);
            // 
            // turnOutDirButton
            // 
            this.turnOutDirButton.AutoSize = true;
            this.turnOutDirButton.Location = new System.Drawing.Point(206, 24);
            this.turnOutDirButton.Name = "turnOutDirButton";
            this.turnOutDirButton.Size = new System.Drawing.Size(64, 17);
            this.turnOutDirButton.TabIndex = 14;
            this.turnOutDirButton.Text = "Switch..";
            this.turnOutDirButton.UseVisualStyleBackColor = true;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timerCheck
            // 
            this.timerCheck.AutoSize = true;
            this.timerCheck.Location = new System.Drawing.Point(10, 24);
            this.timerCheck.Name = "timerCheck";
            this.timerCheck.Size = new System.Drawing.Size(48, 17);
            this.timerCheck.TabIndex = 16;
            this.timerCheck.Text = "timer";
            this.timerCheck.UseVisualStyleBackColor = true;
            this.timerCheck.Click += new System.EventHandler(this.timerCheck_Click);
            // 
            // turnOutAddBox
            // 
            this.turnOutAddBox.Location = new System.Drawing.Point(97, 22);
            this.turnOutAddBox.Name = "turnOutAddBox";
            this.turnOutAddBox.Size = new System.Drawing.Size(98, 20);
            this.turnOutAddBox.TabIndex = 17;
            // 
            // getMessButton
            // 
            this.getMessButton.Location = new System.Drawing.Point(71, 19);
            this.getMessButton.Name = "getMessButton";
            this.getMessButton.Size = new System.Drawing.Size(79, 25);
            this.getMessButton.TabIndex = 18;
            this.getMessButton.Text = "Get Message";
            this.getMessButton.UseVisualStyleBackColor = true;
            this.getMessButton.Click += new System.EventHandler(this.getMessButton_Click);
            // 
            // requestTrackUpdates
            // 
            this.requestTrackUpdates.Location = new System.Drawing.Point(156, 19);
            this.requestTrackUpdates.Name = "requestTrackUpdates";
            this.requestTrackUpdates.Size = new System.Drawing.Size(94, 25);
            this.requestTrackUpdates.TabIndex = 21;
            this.requestTrackUpdates.Text = "Request Update";
            this.requestTrackUpdates.UseVisualStyleBackColor = true;
            this.requestTrackUpdates.Click += new System.EventHandler(this.requestTrackUpdates_Click);
            // 
            // speedSlider
            // 
            this.speedSlider.Location = new System.Drawing.Point(13, 19);
            this.speedSlider.Maximum = 28;
            this.speedSlider.Minimum = -28;
            this.speedSlider.Name = "speedSlider";
            this.speedSlider.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.speedSlider.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.speedSlider.RightToLeftLayout = true;
            this.speedSlider.Size = new System.Drawing.Size(45, 406);
            this.speedSlider.TabIndex = 23;
            this.speedSlider.TickFrequency = 2;
            this.speedSlider.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.speedSlider.MouseCaptureChanged += new System.EventHandler(this.speedSlider_MouseCaptureChanged);
            this.speedSlider.ValueChanged += new System.EventHandler(this.speedSlider_ValueChanged);
            // 
            // speedLabel
            // 
            this.speedLabel.AutoSize = true;
            this.speedLabel.Location = new System.Drawing.Point(307, 6);
            this.speedLabel.Name = "speedLabel";
            this.speedLabel.Size = new System.Drawing.Size(13, 13);
            this.speedLabel.TabIndex = 24;
            this.speedLabel.Text = "--";
            // 
            // dirLabel
            // 
            this.dirLabel.AutoSize = true;
            this.dirLabel.ImageAlign = System.Drawing.ContentAlignment.TopRight;
            this.dirLabel.Location = new System.Drawing.Point(266, 6);
            this.dirLabel.Name = "dirLabel";
            this.dirLabel.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.dirLabel.Size = new System.Drawing.Size(13, 13);
            this.dirLabel.TabIndex = 25;
            this.dirLabel.Text = "--";
            // 
            // aiuLabel1
            // 
            this.aiuLabel1.AutoSize = true;
            this.aiuLabel1.Location = new System.Drawing.Point(6, 53);
            this.aiuLabel1.Name = "aiuLabel1";
            this.aiuLabel1.Size = new System.Drawing.Size(34, 13);
            this.aiuLabel1.TabIndex = 26;
            this.aiuLabel1.Text = "AIU 1";
            // 
            // aiuLabel2
            // 
            this.aiuLabel2.AutoSize = true;
            this.aiuLabel2.Location = new System.Drawing.Point(7, 79);
            this.aiuLabel2.Name = "aiuLabel2";
            this.aiuLabel2.Size = new System.Drawing.Size(34, 13);
            this.aiuLabel2.TabIndex = 27;
            this.aiuLabel2.Text = "AIU 2";
            // 
            // aiuLabel3
            // 
            this.aiuLabel3.AutoSize = true;
            this.aiuLabel3.Location = new System.Drawing.Point(6, 105);
            this.aiuLabel3.Name = "aiuLabel3";
            this.aiuLabel3.Size = new System.Drawing.Size(34, 13);
            this.aiuLabel3.TabIndex = 28;
            this.aiuLabel3.Text = "AIU 3";
            // 
            // aiuLabel4
            // 
            this.aiuLabel4.AutoSize = true;
            this.aiuLabel4.Location = new System.Drawing.Point(7, 131);
            this.aiuLabel4.Name = "aiuLabel4";
            this.aiuLabel4.Size = new System.Drawing.Size(34, 13);
            this.aiuLabel4.TabIndex = 29;
            this.aiuLabel4.Text = "AIU 4";
            // 
            // aiuText1
            // 
            this.aiuText1.Location = new System.Drawing.Point(46, 50);
            this.aiuText1.Name = "aiuText1";
            this.aiuText1.Size = new System.Drawing.Size(204, 20);
            this.aiuText1.TabIndex = 30;
            // 
            // aiuText2
            // 
            this.aiuText2.Location = new System.Drawing.Point(46, 76);
            this.aiuText2.Name = "aiuText2";
            this.aiuText2.Size = new System.Drawing.Size(204, 20);
            this.aiuText2.TabIndex = 31;
            // 
            // aiuText3
            // 
            this.aiuText3.Location = new System.Drawing.Point(46, 102);
            this.aiuText3.Name = "aiuText3";
            this.aiuText3.Size = new System.Drawing.Size(203, 20);
            this.aiuText3.TabIndex = 32;
            // 
            // aiuText4
            // 
            this.aiuText4.Location = new System.Drawing.Point(47, 128);
            this.aiuText4.Name = "aiuText4";
            this.aiuText4.Size = new System.Drawing.Size(202, 20);
            this.aiuText4.TabIndex = 33;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.quitButton,
            this.gamepadButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(384, 25);
            this.toolStrip1.TabIndex = 34;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // quitButton
            // 
            this.quitButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.quitButton.Image = ((System.Drawing.Image)(resources.GetObject("quitButton.Image")));
            this.quitButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.quitButton.Name = "quitButton";
            this.quitButton.Size = new System.Drawing.Size(31, 22);
            this.quitButton.Text = "Quit";
            this.quitButton.Click += new System.EventHandler(this.quitButton_Click);
            // 
            // gamepadButton
            // 
            this.gamepadButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.gamepadButton.Image = ((System.Drawing.Image)(resources.GetObject("gamepadButton.Image")));
            this.gamepadButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.gamepadButton.Name = "gamepadButton";
            this.gamepadButton.Size = new System.Drawing.Size(56, 22);
            this.gamepadButton.Text = "Gamepad";
            this.gamepadButton.Click += new System.EventHandler(this.gamepadButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.aiuText4);
            this.groupBox1.Controls.Add(this.aiuText3);
            this.groupBox1.Controls.Add(this.aiuText2);
            this.groupBox1.Controls.Add(this.aiuText1);
            this.groupBox1.Controls.Add(this.aiuLabel4);
            this.groupBox1.Controls.Add(this.aiuLabel3);
            this.groupBox1.Controls.Add(this.aiuLabel2);
            this.groupBox1.Controls.Add(this.aiuLabel1);
            this.groupBox1.Controls.Add(this.requestTrackUpdates);
            this.groupBox1.Controls.Add(this.getMessButton);
            this.groupBox1.Controls.Add(this.timerCheck);
            this.groupBox1.Location = new System.Drawing.Point(10, 305);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(281, 169);
            this.groupBox1.TabIndex = 35;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Track Update Manager";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.stopButton);
            this.groupBox2.Controls.Add(this.directionButton);
            this.groupBox2.Controls.Add(this.speedBox);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.trainIdBox);
            this.groupBox2.Controls.Add(this.setTrainSpeedButton);
            this.groupBox2.Location = new System.Drawing.Point(9, 27);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(282, 86);
            this.groupBox2.TabIndex = 36;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Train Management";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.turnoutRightButton);
            this.groupBox3.Controls.Add(this.turnoutLeftButton);
            this.groupBox3.Controls.Add(this.removeTurnoutButton);
            this.groupBox3.Controls.Add(this.addTurnoutButton);
            this.groupBox3.Controls.Add(this.turnoutListBox);
            this.groupBox3.Controls.Add(this.resetButton);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.turnoutSwitchButton);
            this.groupBox3.Controls.Add(this.turnOutAddBox);
            this.groupBox3.Controls.Add(this.turnOutDirButton);
            this.groupBox3.Location = new System.Drawing.Point(10, 119);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(281, 180);
            this.groupBox3.TabIndex = 37;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Turnout Management";
            // 
            // turnoutRightButton
            // 
            this.turnoutRightButton.Location = new System.Drawing.Point(191, 90);
            this.turnoutRightButton.Name = "turnoutRightButton";
            this.turnoutRightButton.Size = new System.Drawing.Size(79, 23);
            this.turnoutRightButton.TabIndex = 24;
            this.turnoutRightButton.Text = "Right";
            this.turnoutRightButton.UseVisualStyleBackColor = true;
            this.turnoutRightButton.Click += new System.EventHandler(this.turnoutRightButton_Click);
            // 
            // turnoutLeftButton
            // 
            this.turnoutLeftButton.Location = new System.Drawing.Point(97, 90);
            this.turnoutLeftButton.Name = "turnoutLeftButton";
            this.turnoutLeftButton.Size = new System.Drawing.Size(75, 23);
            this.turnoutLeftButton.TabIndex = 23;
            this.turnoutLeftButton.Text = "Left";
            this.turnoutLeftButton.UseVisualStyleBackColor = true;
            this.turnoutLeftButton.Click += new System.EventHandler(this.turnoutLeftButton_Click);
            // 
            // removeTurnoutButton
            // 
            this.removeTurnoutButton.Location = new System.Drawing.Point(97, 150);
            this.removeTurnoutButton.Name = "removeTurnoutButton";
            this.removeTurnoutButton.Size = new System.Drawing.Size(173, 24);
            this.removeTurnoutButton.TabIndex = 22;
            this.removeTurnoutButton.Text = "Remove Turnout Address";
            this.removeTurnoutButton.UseVisualStyleBackColor = true;
            this.removeTurnoutButton.Click += new System.EventHandler(this.removeTurnoutButton_Click);
            // 
            // addTurnoutButton
            // 
            this.addTurnoutButton.Location = new System.Drawing.Point(97, 119);
            this.addTurnoutButton.Name = "addTurnoutButton";
            this.addTurnoutButton.Size = new System.Drawing.Size(173, 25);
            this.addTurnoutButton.TabIndex = 21;
            this.addTurnoutButton.Text = "Add Turnout Address";
            this.addTurnoutButton.UseVisualStyleBackColor = true;
            this.addTurnoutButton.Click += new System.EventHandler(this.addTurnoutButton_Click);
            // 
            // turnoutListBox
            // 
            this.turnoutListBox.FormattingEnabled = true;
            this.turnoutListBox.Location = new System.Drawing.Point(10, 92);
            this.turnoutListBox.Name = "turnoutListBox";
            this.turnoutListBox.Size = new System.Drawing.Size(80, 82);
            this.turnoutListBox.TabIndex = 20;
            // 
            // resetButton
            // 
            this.resetButton.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.resetButton.Location = new System.Drawing.Point(10, 46);
            this.resetButton.Name = "resetButton";
            this.resetButton.Size = new System.Drawing.Size(80, 24);
            this.resetButton.TabIndex = 19;
            this.resetButton.Text = "Reset";
            this.resetButton.UseVisualStyleBackColor = true;
            this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 25);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(85, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Turnout Address";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.speedSlider);
            this.groupBox4.Location = new System.Drawing.Point(297, 28);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(76, 431);
            this.groupBox4.TabIndex = 38;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Train Slider";
            // 
            // Receive
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 500);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.dirLabel);
            this.Controls.Add(this.speedLabel);
            this.Controls.Add(this.comPortID);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Receive";
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.Text = "CCR";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Receive_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Receive_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.speedSlider)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Stops the train first, while the pipe is still open, and then kills DCCMan.exe and
        /// test.exe. Each kill sits in its own try, so a process that has exited or was never
        /// started is reported without skipping the other kill.
        /// </summary>
        private void Receive_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            stopButton_Click(sender, e);
            try
            {
                exe2.Kill();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Problem Closing Thread" + ex.ToString());
            }

            try
            {
                exe1.Kill();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Problem Closing Thread" + ex.ToString());
            }

        }

        private void Receive_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Application.Exit closes every open form, so any Joy window also closes with this
            // one.
            Application.Exit();
        }

        /// <summary>
        /// Starts test.exe and then DCCMan.exe with hidden windows. If either start throws, it
        /// returns false, and a test.exe that has already started is killed so it does not outlive
        /// the failed start-up.
        /// </summary>
        public bool startUp()
        {
            try
            {
                test.FileName = "test.exe";
                test.WindowStyle = ProcessWindowStyle.Hidden;
                exe1 = Process.Start(test);

                DCCMan.FileName = "DCCMan.exe";
                DCCMan.WindowStyle = ProcessWindowStyle.Hidden;
                exe2 = Process.Start(DCCMan);
                return true;
            }
            catch
            {
                if (exe1 != null) exe1.Kill();
                return false;
            }
        }
        private void quitButton_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
        private bool connectToPipe()
        {
            try
            {
                // Connect with no timeout blocks until the TOSUI pipe server is up; a failure is
                // reported and ends the start-up, since every later call needs the connection.
                pipe.Connect();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Problem Connecting " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Train id and speed must parse as unsigned 16-bit numbers. Text such as "abc", "-1" or
        /// "70000" throws, and the message box shows the error. The checked state becomes direction
        /// 1 and the unchecked state 0, and the ushort values widen to the uint parameters.
        /// </summary>
        private void setTrainSpeedButton_Click(object sender, EventArgs e)
        {
            try
            {
                ushort t = Convert.ToUInt16(trainIdBox.Text);
                ushort v = Convert.ToUInt16(speedBox.Text);
                byte d = Convert.ToByte(directionButton.Checked);
                TOS_SetTrainSpeedDCC(t, v, d, pipe.SafePipeHandle.DangerousGetHandle());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failure to set train speed " + ex.ToString());
            }

        }

        /// <summary>
        /// Setting the slider to 0 raises ValueChanged when the value was not already 0. For
        /// example, from -5 that handler first sends speed 0 with direction 1, and the line below
        /// then sends speed 0 again with the check box's direction.
        /// </summary>
        private void stopButton_Click(object sender, EventArgs e)
        {
            try
            {
                speedSlider.Value = 0;
                ushort t = Convert.ToUInt16(trainIdBox.Text);
                ushort v = 0;
                byte d = Convert.ToByte(directionButton.Checked);

                TOS_SetTrainSpeedDCC(t, v, d, pipe.SafePipeHandle.DangerousGetHandle());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failure to set train speed " + ex.ToString());
            }
        }

        /// <summary>
        /// The slider's sign gives the direction and its size gives the speed. At -12 it sends
        /// direction 0 and speed 12 and shows "BKWD:" 12. At 7 it sends direction 1 and speed 7 and
        /// shows "FWD:" 7, and 0 counts as forward. The handler also runs when the mouse takes or
        /// releases capture, so pressing or releasing the slider resends the current value.
        /// </summary>
        private void speedSlider_MouseCaptureChanged(object sender, EventArgs e)
        {
            try
            {
                ushort t = Convert.ToUInt16(trainIdBox.Text);

                short value = Convert.ToInt16(speedSlider.Value);
                byte d = 0;
                if (value < 0)//moving backwards
                {
                    d = 0;
                    // Negating a value in -28..-1 stays in range, so the later conversion to
                    // ushort cannot fail.
                    value = Convert.ToInt16(value * -1);
                    dirLabel.Text = "BKWD:";
                    speedLabel.Text = value.ToString();
                }
                else//moving forwards
                {
                    d = 1;
                    dirLabel.Text = "FWD:";
                    speedLabel.Text = value.ToString();
                }

                ushort v = Convert.ToUInt16(value);

                TOS_SetTrainSpeedDCC(t, v, d, pipe.SafePipeHandle.DangerousGetHandle());

            }
            catch (Exception ex)
            {
                MessageBox.Show("Failure to set train speed " + ex.ToString());
            }

        }

        /// <summary>
        /// Keyboard, wheel and programmatic changes reach the same sending code through this path,
        /// so each step of a drag sends one command.
        /// </summary>
        private void speedSlider_ValueChanged(object sender, System.EventArgs e)
        {
            speedSlider_MouseCaptureChanged(sender, e);
        }

        /// <summary>
        /// Sends the address typed in the text box, not the list selection, with value 1 when the
        /// check box is checked and 0 otherwise. A non-numeric or negative address throws and is
        /// shown.
        /// </summary>
        private void turnoutSwitchButton_Click(object sender, EventArgs e)
        {
            try
            {
                dir = Convert.ToByte(turnOutDirButton.Checked);
                TOS_SetTurnout(Convert.ToUInt32(turnOutAddBox.Text), dir,  pipe.SafePipeHandle.DangerousGetHandle());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failure to set turnout " + ex.ToString());
            }
        }

        private void turnoutLeftButton_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, as after the selected entry has been
            // removed; then nothing is sent.
            if (turnoutListBox.SelectedIndex >= 0)
                TOS_SetTurnout(Convert.ToUInt32(turnoutListBox.Items[turnoutListBox.SelectedIndex].ToString()), 0, pipe.SafePipeHandle.DangerousGetHandle());
        }

        /// <summary>
        /// Same as Left but sends value 1 for the selected address.
        /// </summary>
        private void turnoutRightButton_Click(object sender, EventArgs e)
        {
            if (turnoutListBox.SelectedIndex >= 0)
                TOS_SetTurnout(Convert.ToUInt32(turnoutListBox.Items[turnoutListBox.SelectedIndex].ToString()), 1, pipe.SafePipeHandle.DangerousGetHandle());
        }

        private void addTurnoutButton_Click(object sender, EventArgs e)
        {
            // Only text that is a turnout address is added, as typed and with no check for
            // duplicates, so Left, Right, Reset and the gamepad can send every entry.
            if (uint.TryParse(turnOutAddBox.Text, out _))
                turnoutListBox.Items.Add(turnOutAddBox.Text);
        }

        /// <summary>
        /// Removing an entry leaves no selection, which the guards in Left and Right then handle.
        /// </summary>
        private void removeTurnoutButton_Click(object sender, EventArgs e)
        {
            if (turnoutListBox.SelectedIndex >= 0)
                turnoutListBox.Items.RemoveAt(turnoutListBox.SelectedIndex);
        }

        /// <summary>
        /// Sends every listed address in list order, 200 ms apart, so the six default entries take
        /// about 1.2 s. DoEvents between sends keeps the window painting and responding during the
        /// loop.
        /// </summary>
        private void resetButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < turnoutListBox.Items.Count; i++)
            {
                // Every listed address is set to value 0, the same value the Left button sends.
                TOS_SetTurnout(Convert.ToUInt32(turnoutListBox.Items[i].ToString()), 0, pipe.SafePipeHandle.DangerousGetHandle());
                Thread.Sleep(200);
                Application.DoEvents();
            }
            
        }
        private void initDCC()
        {
            // When TOS_InitDCC returns true, the reply must be read from the peer.
            if (TOS_InitDCC(port,  pipe.SafePipeHandle.DangerousGetHandle()))
            {
                // ccf receives the peer's source field, and ccm, at 16384 bytes, receives the
                // message body, which this method does not read.
                byte[] ccf = new byte[255];
                uint len = 0;

                byte[] ccm = new byte[16384];
                uint ccmL = 0;

                // Starting at a space rather than 68 makes the loop below run at least once.
                char ccfKey = ' ';
                // Loops until the first byte of the peer's source field is the character code 68.
                // GetMessageFromPeer returns at once when nothing waits, so the tries are 10 ms
                // apart and end after 5 s, or at the first call that throws.
                int tries = 0;
                while (ccfKey != 68 && tries++ < 500)
                {
                    try
                    {
                        GetMessageFromPeer(ref ccf[0], ref len, ref ccm[0], ref ccmL,  pipe.SafePipeHandle.DangerousGetHandle());
                        ASCIIEncoding desMess = new ASCIIEncoding();
                        // Only the first byte is used; decoding as ASCII turns it into a char for
                        // the comparison with 68.
                        ccfKey = desMess.GetString(ccf)[0];
                    }
                    catch
                    {
                        MessageBox.Show("Problem obtaining DCC port state");
                        break;
                    }
                    Thread.Sleep(10);
                }
                // The reply code comes back through len, the second ref argument, not through the
                // message length; 0x1312, or no reply at all, marks a port error and 0x1311 a
                // success, and any other value shows no message at all.
                if (ccfKey != 68 || len == 0x1312)//port error in DCC
                {
                    MessageBox.Show(port + " was not able to be initialized correctly and interface will not function");
                    MessageBox.Show("Make sure you have the correct serial port number, or possibly change the port number (Device manager)");
                }
                else if (len == 0x1311)//port success in DCC
                {
                    MessageBox.Show(port + " was properly initialized: " +  pipe.SafePipeHandle.DangerousGetHandle().ToString());
                }
            }
            else MessageBox.Show(port + " could not be initialized (TOS_InitDCC failed)");
        }
        /// <summary>
        /// Checking the box starts polling every 250 ms, and clearing it stops polling. Ticks run
        /// on the UI thread, so each poll holds the window until its reads finish.
        /// </summary>
        private void timerCheck_Click(object sender, EventArgs e)
        {
            try
            {
                if (timerCheck.Checked)
                {
                    timer1.Interval = 250;
                    timer1.Start();
                }
                else if (!timerCheck.Checked)
                {
                    timer1.Stop();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to run timer" + ex.ToString());
            }
        }

        /// <summary>
        /// Reads one peer message and shows three things in turn: the reply code returned through
        /// len, the source field as text, and byte 1 of the message as a number. Byte 1 is the byte
        /// timer1_Tick reads as the sensor unit address.
        /// </summary>
        private void getMessButton_Click(object sender, EventArgs e)
        {
            byte[] ccf = new byte[255];
            uint len = 0;

            byte[] ccm = new byte[16];
            uint ccmL = 0;


            try
            {
                GetMessageFromPeer(ref ccf[0], ref len, ref ccm[0], ref ccmL,  pipe.SafePipeHandle.DangerousGetHandle());
                ASCIIEncoding desMess = new ASCIIEncoding();
                String stri = desMess.GetString(ccf);
                // Code page 28591 is Latin-1, which maps each byte to the char of the same value,
                // so hex[1] gives the byte's number unchanged.
                Encoding hexco = Encoding.GetEncoding(28591);
                Char[] hex = hexco.GetChars(ccm);
                MessageBox.Show(len.ToString());
                MessageBox.Show(stri);
                int hexa = hex[1];
                MessageBox.Show(hexa.ToString());
            }
            catch (Exception ex) { MessageBox.Show(ex.ToString()); }
        }


        /// <summary>
        /// Runs one poll on demand through the same code as a timer tick, whether or not the timer
        /// is running.
        /// </summary>
        private void requestTrackUpdates_Click(object sender, EventArgs e)
        {
            timer1_Tick(sender, e);
        }

        /// <summary>
        /// Polls sensor units 60, 61, 62 and 63, shown in boxes 1 to 4. It sends a read request to
        /// each unit twice, eight requests in all, and then reads replies. Byte 1 of each reply
        /// names the unit, and bytes 2 to 5 are its four values, shown as decimals separated by
        /// spaces.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {//every time this is updated, the sensors should be updated
            int[] aiuAddresses = new int[4];
            aiuAddresses[0] = 60;
            aiuAddresses[1] = 61;
            aiuAddresses[2] = 62;
            aiuAddresses[3] = 63;

            byte[] ccf = new byte[255];
            uint len = 0;
            int num = 0;
            int intr = 0;

            byte[] ccm = new byte[16];
            uint ccmL = 0;
            string status;
            // A box turns blue when its values differ from those before this tick, so the second
            // reply of a unit in the same tick does not undo the first one's mark.
            string[] tickStartStatus = (string[])aiuStatusMessage.Clone();
            for (int i = 0; i < aiuAddresses.Length; i++)
            {
                // Both request loops are identical, so each unit gets two requests, and later
                // replies overwrite earlier ones in the box.
                TOS_ReadAIU((uint)aiuAddresses[i], 1,  pipe.SafePipeHandle.DangerousGetHandle());
            }
            for (int i = 0; i < aiuAddresses.Length; i++)
            {
                TOS_ReadAIU((uint)aiuAddresses[i], 1,  pipe.SafePipeHandle.DangerousGetHandle());
            }

            // The loop reads at least 8 times, one per request sent, and keeps reading while the
            // last call returned a positive number.
            do
            {
                intr++;
                len = 0;
                // A fresh zeroed buffer on each pass means a read that writes nothing leaves byte
                // 1 at 0. That matches none of 60 to 63, so no box changes.
                ccm = new byte[16];
                ccmL = 0;

                try
                {
                    num = GetMessageFromPeer(ref ccf[0], ref len, ref ccm[0], ref ccmL,  pipe.SafePipeHandle.DangerousGetHandle());//aius

                    // Latin-1 keeps every byte value, where ASCII turns those above 127 into 63.
                    Encoding hexco = Encoding.GetEncoding(28591);
                    Char[] hex = hexco.GetChars(ccm);
                    for (int i = 0; i < aiuAddresses.Length; i++)
                    {
                        // Worked example: a reply body of 0, 61, 0, 4, 0, 0 gives from = 61, which
                        // matches index 1, so box 2 shows "0 4 0 0".
                        int from = hex[1];
                        if (from == aiuAddresses[i])//read the message of sensors from that aiu
                        {
                            if (i == 0)//aiu 1
                            {
                                // Each value is a byte, so it prints as 0 to 255.
                                status = (int)hex[2] + " " + (int)hex[3] + " " + (int)hex[4] + " " + (int)hex[5];
                                aiuText1.Text = status;
                                // A box turns blue only on the tick where its four values differ
                                // from those stored before it and goes back to white on the next
                                // tick without a change, so a change stays visible for one 250 ms
                                // tick while the timer runs.
                                if (status != tickStartStatus[i])
                                {//update the contents and color of the box to notify a change in state
                                    aiuStatusMessage[i] = status;
                                    aiuText1.BackColor = System.Drawing.Color.Blue;
                                }
                                else aiuText1.BackColor = System.Drawing.Color.White;

                            }
                            if (i == 1)//aiu 2
                            {
                                status = (int)hex[2] + " " + (int)hex[3] + " " + (int)hex[4] + " " + (int)hex[5];
                                aiuText2.Text = status;
                                if (status != tickStartStatus[i])
                                {
                                    aiuStatusMessage[i] = status;
                                    aiuText2.BackColor = System.Drawing.Color.Blue;
                                }
                                else aiuText2.BackColor = System.Drawing.Color.White;
                            }

                            if (i == 2)//aiu 3
                            {
                                status = (int)hex[2] + " " + (int)hex[3] + " " + (int)hex[4] + " " + (int)hex[5];
                                aiuText3.Text = status;
                                if (status != tickStartStatus[i])
                                {
                                    aiuStatusMessage[i] = status;
                                    aiuText3.BackColor = System.Drawing.Color.Blue;
                                }
                                else aiuText3.BackColor = System.Drawing.Color.White;
                            }

                            if (i == 3)//aiu4
                            {
                                status = (int)hex[2] + " " + (int)hex[3] + " " + (int)hex[4] + " " + (int)hex[5];
                                aiuText4.Text = status;
                                if (status != tickStartStatus[i])
                                {
                                    aiuStatusMessage[i] = status;
                                    aiuText4.BackColor = System.Drawing.Color.Blue;
                                }
                                else aiuText4.BackColor = System.Drawing.Color.White;
                            }
                        }
                    }
                }

                catch (Exception ex) { MessageBox.Show(ex.ToString()); }
            } while (num > 0 ||  intr < 8);


        }

        /// <summary>
        /// Stops the current train first. It then opens a Joy window that shares this window's pipe
        /// handle and turnout list, so turnouts added or removed here are the ones the gamepad
        /// window can reach.
        /// </summary>
        private void gamepadButton_Click(object sender, EventArgs e)
        {
            stopButton_Click(sender, e);
            Joy newThr = new Joy(Convert.ToUInt16(trainIdBox.Text),  pipe.SafePipeHandle.DangerousGetHandle(), turnoutListBox);
            newThr.Show();
        }
    }
}
