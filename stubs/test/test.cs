// Stand-in for test.exe, which the CCR window starts beside DCCMan.exe and kills when it closes;
// nothing in CCR talks to it, so it only stays running until it is killed.
using System.Threading;

namespace test {
    static class Program {
        static void Main() {
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
