/*
 * Lists the serial port names, refreshing on first show and on demand. It then opens a Receive
 * form for the chosen port and hides itself.
 */
using System;
using System.Windows.Forms;

namespace CCR {
    public partial class PortSelect : Form {
        public PortSelect() {
            InitializeComponent();
        }

        private void PortSelect_Shown(object sender, EventArgs e) {
            refreshButton_Click(sender, e);
        }

        private void refreshButton_Click(object sender, EventArgs e) {
            availablePorts.Items.Clear();
            foreach (string s in System.IO.Ports.SerialPort.GetPortNames()) {
                availablePorts.Items.Add(s);
            }

            // Preselects the first port so the select button works without a click.
            if (availablePorts.Items.Count > 0) availablePorts.SelectedIndex = 0;
            else if (availablePorts.Items.Count <= 0) MessageBox.Show("No Ports Available");
        }

        private void portSelectButton_Click(object sender, EventArgs e) {
            if (availablePorts.SelectedIndex >= 0) {
                string availablePort = availablePorts.SelectedItem.ToString();
                Receive r = new Receive(availablePort);
                r.Show();
                // The form is hidden rather than closed; it is the form passed to Application.Run,
                // so closing it would end the application.
                Visible = false;
            }
            else MessageBox.Show("No Selection Made");
        }

        private void availablePorts_DoubleClick(object sender, EventArgs e) {
            portSelectButton_Click(sender, e);
        }
    }
}
