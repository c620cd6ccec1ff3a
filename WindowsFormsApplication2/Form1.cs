/*
 * Loads track pieces from trackmanager.txt, one comma-separated row per piece, while the form is
 * being built. The constructor sets up the form, then TrackManagerInit fills an array of default
 * TrackPiece objects row by row. A read or parse failure shows a message box, closes the form and
 * still returns the array.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace WindowsFormsApplication2
{
    public class Form1 : Form
    {
        public Form1()
        {
            TrackPiece[] trackComponents;
            // Eighteen rows are read, so the file must hold at least that many lines.
            int numpieces = 18;
            InitializeComponent();

            trackComponents = TrackManagerInit(numpieces);

        }

        public TrackPiece[] TrackManagerInit(int numpieces)
        {

            TrackPiece[] trackComponents = new TrackPiece[numpieces];
            // Every slot gets a default piece first, so after a failed row the array has no nulls:
            // earlier rows keep their parsed values and later ones stay zero and empty.
            for(int i = 0;i < numpieces; i ++)
            {
                trackComponents[i] = new TrackPiece();
            }
            int j;
            string NextLine;
            string[] items;
            StreamReader sReader = null;
            try
            {
                FileStream fileStream = new FileStream("trackmanager.txt", FileMode.Open, FileAccess.Read);
                sReader = new StreamReader(fileStream);
                for (j = 0; j < numpieces; j++)
                {
                    // At end of file ReadLine returns null, so Split throws and the catch handles
                    // a short file. Fewer than ten fields, or a non-integer in the first seven,
                    // also throws. For example, the row "1,2,3,4,5,60,100,a,b,c" gives splim 60,
                    // length 100 and tostate "a".
                    NextLine = sReader.ReadLine();
                    items = NextLine.Split(',');
                    trackComponents[j].clockw1 = Convert.ToInt32(items[0]);
                    trackComponents[j].clockw2 = Convert.ToInt32(items[1]);
                    trackComponents[j].cntclockw1 = Convert.ToInt32(items[2]);
                    trackComponents[j].cntclockw2 = Convert.ToInt32(items[3]);
                    trackComponents[j].toid = Convert.ToInt32(items[4]);
                    trackComponents[j].splim = Convert.ToInt32(items[5]);
                    trackComponents[j].length = Convert.ToInt32(items[6]);
                    trackComponents[j].tostate = items[7];
                    trackComponents[j].cwendpt = items[8];
                    trackComponents[j].cntcwendpt = items[9];
                }
                // A row that throws skips these closes; the catch closes the reader, and with it
                // the file.
                sReader.Close();
                fileStream.Close();
            }
            catch
            {
                // sReader is still null if opening the file failed, so nothing is closed then.
                if (sReader != null) sReader.Close();
                MessageBox.Show("Initialization of track components failed");
                this.Close();
            }
            return trackComponents;
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "Form1";
        }
    }
    public class TrackPiece
    {
        public int clockw1, clockw2, cntclockw1, cntclockw2, toid, splim, length;
        public string tostate, cwendpt, cntcwendpt; 
        /// <summary>
        /// Pieces that are never read keep empty strings rather than nulls.
        /// </summary>
        public TrackPiece()
        {
            clockw1 = 0;
            clockw2 = 0;
            cntclockw1 = 0;
            cntclockw2 = 0;
            toid = 0;
            splim = 0;
            length = 0;
            tostate = "";
            cwendpt = "";
            cntcwendpt = "";

        }
    }
    
}
