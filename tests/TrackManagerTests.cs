using System;
using System.IO;
using System.Linq;
using WindowsFormsApplication2;
using Xunit;

namespace Tests {
    public class TrackManagerTests {
        [Fact]
        public void FormReadsTheEighteenPiecesOfTheShippedFile() {
            Ui.Start();
            using (Form1 form = new Form1()) {
                Assert.False(form.IsDisposed);
                TrackPiece[] pieces = form.TrackManagerInit(18);
                Assert.Empty(Ui.Messages);
                Assert.Equal(18, pieces.Length);
                string[] rows = File.ReadAllLines("trackmanager.txt");
                for (int i = 0; i < 18; i++) {
                    TrackPiece p = pieces[i];
                    Assert.Equal(rows[i], string.Join(",", p.clockw1, p.clockw2, p.cntclockw1, p.cntclockw2, p.toid, p.splim, p.length, p.tostate, p.cwendpt, p.cntcwendpt));
                }
            }
        }

        [Fact]
        public void WithTheFileMissingTheFormSaysSoAndCloses() {
            Ui.Start();
            Environment.CurrentDirectory = Path.GetTempPath();
            Form1 form = new Form1();
            Assert.Equal("Initialization of track components failed", Ui.Messages.Single());
            Assert.True(form.IsDisposed);
        }
    }
}
