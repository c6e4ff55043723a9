/*
 * Exercises ConsoleApp2.ProjectorController. Unlike ConsoleApp1, it switches the LEDs through GPIO
 * 3 and sends intensity as one 16-bit value. That write is guarded by the busy line on GPIO 4, and
 * powering on waits on the ready line on GPIO 5.
 */
using System.Linq;
using CypressLibrary;
using Xunit;

namespace ProgramTests
{
    public class ConsoleApp2Tests : BoardTest
    {
        private readonly ConsoleApp2.ProjectorController mController = new ConsoleApp2.ProjectorController();

        [Fact]
        public void ProjectorOnReturnsOnceTheAsicIsReady()
        {
            mController.ProjectorOn(true);
            // GPIO 5 reads 1 because nothing wrote it and unwritten pins read as pulled up, so a
            // single ready read is enough.
            Assert.Equal(new[] { "GPIO 2 write: 1", "GPIO 5 read: 1" }, Board.Transfers);
            mController.ProjectorOn(false);
            Assert.Equal(0, Board.Gpio[2]);
        }

        [Fact]
        public void LedOnAndOffDriveGpio3()
        {
            mController.LedOn(true);
            Assert.Equal(1, Board.Gpio[3]);
            mController.LedOn(false);
            Assert.Equal(0, Board.Gpio[3]);
        }

        [Fact]
        public void IntensityIsWrittenOnlyWhileTheBusIsFree()
        {
            mController.SetLEDIntensity(500);
            // 500 is 0x01F4 and goes out as F4 01. Last is used because the busy read on GPIO 4
            // comes first.
            Assert.Equal("I2C 1B write: 54 F4 01", Board.Transfers.Last());

            Board.Transfers.Clear();
            // 0 on pin 4 means the bus is busy, so the busy read is the only transfer and no write
            // follows.
            Board.Gpio[4] = 0;
            mController.SetLEDIntensity(500);
            Assert.Equal(new[] { "GPIO 4 read: 0" }, Board.Transfers);
        }

        [Fact]
        public void IntensityOutOfRangeIsRefused()
        {
            // 30 lies between 0 and 50, outside both allowed ranges, so nothing is sent over I2C.
            mController.SetLEDIntensity(30);
            Assert.Contains("Value is not in the range(0,50~1000)", Output.ToString());
            Assert.DoesNotContain(Board.Transfers, transfer => transfer.StartsWith("I2C"));
        }

        [Fact]
        public void UnpluggedBridgeIsReported()
        {
            Board.Plugged = false;
            mController.LedOn(true);
            Assert.Contains("GPIO Communication FAIL!!!", Output.ToString());
        }

        [Fact]
        public void ProgramStartsThenAnswersEachLine()
        {
            RunProgram(typeof(ConsoleApp2.ProjectorController), "LEDON\nBRIGHTNESSabc\n");
            // Startup reads the busy line, powers the projector and waits for ready. LEDON writes
            // GPIO 3, and the bad brightness line sends nothing.
            Assert.Equal(new[] { "GPIO 4 read: 1", "GPIO 2 write: 1", "GPIO 5 read: 1", "GPIO 3 write: 1" }, Board.Transfers);
            string output = Output.ToString();
            Assert.StartsWith("hello", output);
            Assert.Contains("Invalid brightness value", output);
            // Counts how many times OK appears in the output: the number of pieces minus one.
            Assert.Equal(3, output.Split("OK").Length - 1);
        }
    }
}
