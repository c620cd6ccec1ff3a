using System.Linq;
using System.Windows.Forms;
using JoystickControl;
using Xunit;

namespace Tests {
    public class JoystickTests {
        private static Joy Open(params string[] files) {
            Ui.Start(files);
            Joy joy = new Joy();
            joy.Show();
            Ui.Wait(100);
            return joy;
        }

        [Fact]
        public void SelectedPadIsPolledOnEveryTick() {
            using (Joy joy = Open("joysticks.txt", "Pad One,32767,32767,32767\nPad Two,100,0,65535,128,0,0,128,0,128\n")) {
                ListBox devices = Ui.Get<ListBox>(joy, "deviceListBox");
                Assert.Equal(new[] { "Pad One", "Pad Two" }, devices.Items.Cast<string>());
                Assert.Equal(0, devices.SelectedIndex);
                devices.SelectedIndex = 1;
                Ui.Press(joy, "joystickSelectButton");
                Ui.Wait(200);
                Assert.Equal("Using Pad Two", Ui.Messages.Single());
                Assert.Equal("x: 100 y: 0 z: 65535", Ui.Get<ListBox>(joy, "statusBox").Items[0]);
                Assert.Equal(100, Ui.Get<TrackBar>(joy, "xStrengthBar").Value);
                Assert.Equal(-65535, Ui.Get<TrackBar>(joy, "yzStrengthBar").Value);
                Assert.Equal("128 0 0 128", Ui.Get<ListBox>(joy, "buttonStatusBox").Items[0]);
                Assert.StartsWith("128  0  0  128  0  128  0  ", (string)Ui.Get<ListBox>(joy, "buttonListbox").Items[0]);
                Assert.True(Ui.Get<RadioButton>(joy, "button4").Checked);

                System.IO.File.WriteAllText("joysticks.txt", "Pad Two,32767,20000,32767\n");
                Ui.Wait(200);
                Assert.Equal("x: 32767 y: 20000 z: 32767", Ui.Get<ListBox>(joy, "statusBox").Items[0]);
                Assert.Equal(-20000, Ui.Get<TrackBar>(joy, "yzStrengthBar").Value);
                Assert.False(Ui.Get<RadioButton>(joy, "button4").Checked);

                System.IO.File.Delete("joysticks.txt");
                Ui.Wait(200);
                Assert.Contains("no longer attached", Ui.Messages.Last());
                Assert.False(Ui.Get<Timer>(joy, "pollTimer").Enabled);
            }
        }

        [Fact]
        public void WithNoPadSelectingShowsTheErrorAndNothingPolls() {
            using (Joy joy = Open()) {
                Assert.Empty(Ui.Get<ListBox>(joy, "deviceListBox").Items);
                Ui.Press(joy, "joystickSelectButton");
                Assert.Contains("NullReferenceException", Ui.Messages.Single());
                Assert.False(Ui.Get<Timer>(joy, "pollTimer").Enabled);
            }
        }
    }
}
