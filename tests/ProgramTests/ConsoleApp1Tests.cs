/*
 * Exercises ConsoleApp1.ProjectorController against the Board that BoardTest resets, checking the
 * GPIO levels and the exact I2C transfer lines it leaves. The last test runs the whole program
 * with scripted standard input.
 */
using System.Linq;
using CypressLibrary;
using Xunit;

namespace ProgramTests
{
    public class ConsoleApp1Tests : BoardTest
    {
        private readonly ConsoleApp1.ProjectorController mController = new ConsoleApp1.ProjectorController();

        [Fact]
        public void ProjectorOnAndOffDriveGpio2()
        {
            mController.ProjectorOn(true);
            Assert.Equal(1, Board.Gpio[2]);
            mController.ProjectorOn(false);
            Assert.Equal(0, Board.Gpio[2]);
            Assert.Contains("System is ready !", Output.ToString());
        }

        [Fact]
        public void LedOnAndOffSwitchAllThreeColours()
        {
            mController.LedOn(true);
            mController.LedOn(false);
            // 52 07 sets all three colour bits (one bit per colour, as Ddp343xTests shows with 05
            // for red and blue), and 52 00 clears them.
            Assert.Equal(new[] { "I2C 1B write: 52 07", "I2C 1B write: 52 00" }, Board.Transfers);
        }

        [Fact]
        public void IntensityGoesToAllThreeColours()
        {
            mController.SetLEDIntensity(0x1234);
            // 0x1234 goes out little-endian as 34 12, once for each of the three colours, in a
            // single write.
            Assert.Equal("I2C 1B write: 54 34 12 34 12 34 12", Board.Transfers.Single());
        }

        [Fact]
        public void UnpluggedBridgeIsReportedByName()
        {
            Board.Plugged = false;
            mController.ProjectorOn(true);
            // The status is printed by its enum name after a newline, and no transfer reaches the
            // board.
            Assert.Contains("GPIO OPEN FAIL!!!\n(CY_ERROR_DEVICE_NOT_FOUND)", Output.ToString());
            Assert.Empty(Board.Transfers);
        }

        [Fact]
        public void ProgramStartsThenAnswersEachLine()
        {
            RunProgram(typeof(ConsoleApp1.ProjectorController), "LEDON\nBRIGHTNESS 16\nBRIGHTNESSabc\n");
            // Startup alone drives GPIO 2 high and writes 52 00 before any line is read. LEDON
            // then writes 52 07, BRIGHTNESS 16 sends 0x0010 to each colour, and BRIGHTNESSabc
            // sends nothing.
            Assert.Equal(new[] { "GPIO 2 write: 1", "I2C 1B write: 52 00", "I2C 1B write: 52 07", "I2C 1B write: 54 10 00 10 00 10 00" }, Board.Transfers);
            Assert.Contains("Invalid brightness value", Output.ToString());
            // The count of pieces minus one gives the number of times OK appears in the output.
            Assert.Equal(4, Output.ToString().Split("OK").Length - 1);
        }
    }
}
