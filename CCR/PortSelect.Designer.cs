using System;

namespace CCR {
    public partial class PortSelect : System.Windows.Forms.Form {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortSelect));
            this.portSelectButton = new System.Windows.Forms.Button();
            this.availablePorts = new System.Windows.Forms.ListBox();
            this.refreshButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // portSelectButton
            // 
            this.portSelectButton.Location = new System.Drawing.Point(70, 113);
            this.portSelectButton.Name = "portSelectButton";
            this.portSelectButton.Size = new System.Drawing.Size(105, 26);
            this.portSelectButton.TabIndex = 0;
            this.portSelectButton.Text = "Please Select Port";
            this.portSelectButton.UseVisualStyleBackColor = true;
            this.portSelectButton.Click += new System.EventHandler(this.portSelectButton_Click);
            // 
            // availablePorts
            // 
            this.availablePorts.FormattingEnabled = true;
            this.availablePorts.Location = new System.Drawing.Point(12, 12);
            this.availablePorts.Name = "availablePorts";
            this.availablePorts.Size = new System.Drawing.Size(163, 95);
            this.availablePorts.TabIndex = 1;
            this.availablePorts.DoubleClick += new System.EventHandler(this.availablePorts_DoubleClick);
            // 
            // refreshButton
            // 
            this.refreshButton.Location = new System.Drawing.Point(12, 113);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(52, 26);
            this.refreshButton.TabIndex = 2;
            this.refreshButton.Text = "Refresh";
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // PortSelect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(185, 148);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.availablePorts);
            this.Controls.Add(this.portSelectButton);
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            this.Name = "PortSelect";
            this.Text = "Select Port";
            this.Shown += new System.EventHandler(this.PortSelect_Shown);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button portSelectButton;
        private System.Windows.Forms.ListBox availablePorts;
        private System.Windows.Forms.Button refreshButton;
    }
}
