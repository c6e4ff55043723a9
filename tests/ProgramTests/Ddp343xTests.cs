/*
 * Pins down Ddp343x's wire format: for each command, the exact bytes written to address 0x1B, or
 * to the light sensor at 0x29 or 0x39, the read that follows, and how the received bytes decode.
 * The constructor opens both sessions on the fresh board. Board.Open logs nothing, so Transfers
 * starts empty in every test, and each index counts from the first transfer of the calls under
 * test.
 */
using System.Linq;
using CypressLibrary;
using Ddp343xLibrary;
using Xunit;

namespace ProgramTests
{
    public class Ddp343xTests : BoardTest
    {
        private readonly CypressI2c mI2c = new CypressI2c();
        private readonly CypressGpio mGpio = new CypressGpio();
        private readonly Ddp343x mDdp343x;

        public Ddp343xTests()
        {
            mDdp343x = new Ddp343x(mI2c, new CypressSpi(), mGpio);
            mDdp343x.ClearLog();
            mI2c.Open(0);
            mGpio.Open(0);
        }

        [Fact]
        public void LedEnableIsOneBitPerColour()
        {
            // One bit per colour, red in bit 0, green in bit 1 and blue in bit 2, so true, false,
            // true sends 0x05.
            Assert.Equal(0, mDdp343x.SetLedOnOff(true, false, true));
            Assert.Equal("I2C 1B write: 52 05", Board.Transfers.Last());

            // 0x06 has bits 1 and 2 set, so green and blue read true and red reads false.
            Board.I2cData[0x1B] = new byte[] { 0x06 };
            bool red, green, blue;
            Assert.Equal(0, mDdp343x.GetLedOnOff(out red, out green, out blue));
            // Index 0 is the earlier set, so index 1 is the 53 command written before the read.
            Assert.Equal("I2C 1B write: 53", Board.Transfers[1]);
            Assert.False(red);
            Assert.True(green);
            Assert.True(blue);
        }

        [Fact]
        public void LedCurrentIs16BitsLittleEndian()
        {
            // Each current goes out as 16 bits little-endian. 70000 is 0x11170, and only the low
            // 16 bits, 0x1170, are sent as 70 11; 1 is sent as 01 00.
            Assert.Equal(0, mDdp343x.SetLedCurrent(0x1234, 70000, 1));
            Assert.Equal("I2C 1B write: 54 34 12 70 11 01 00", Board.Transfers.Last());

            Board.I2cData[0x1B] = new byte[] { 0x34, 0x12, 0x70, 0x11, 0x01, 0x00 };
            int red, green, blue;
            Assert.Equal(0, mDdp343x.GetLedCurrent(out red, out green, out blue));
            Assert.Equal("I2C 1B write: 55", Board.Transfers[1]);
            // The green value decodes as 0x1170, not 70000, because the high bits were never sent.
            Assert.Equal(new[] { 0x1234, 0x1170, 1 }, new[] { red, green, blue });
        }

        [Fact]
        public void PadIdWritesThePadAddressBeforeTheRead()
        {
            Board.I2cData[0x1B] = new byte[] { 0xE3 };
            byte padId;
            Assert.Equal(0, mDdp343x.GetPADId(out padId));
            Assert.Equal(0xE3, padId);
            // The pad address EB 00 00 00 01 01 is written first; only then is ED written and one
            // byte read.
            Assert.Equal(new[] { "I2C 1B write: EB 00 00 00 01 01", "I2C 1B write: ED", "I2C 1B read: E3" }, Board.Transfers);
        }

        [Fact]
        public void FirmwareVersionIsMajorMinorPatch()
        {
            Board.I2cData[0x1B] = new byte[] { 0x34, 0x12, 0x05, 0x02 };
            string fbVer;
            Assert.Equal(0, mDdp343x.GetFBVer(out fbVer));
            Assert.Equal("I2C 1B write: D9", Board.Transfers[0]);
            // Bytes 34 12 05 02 give patch 0x1234 (4660) from the first two bytes, little-endian,
            // then minor 5 and major 2, joined as major.minor.patch.
            Assert.Equal("2.5.4660", fbVer);
        }

        [Fact]
        public void TemperatureIs16BitsLittleEndian()
        {
            Board.I2cData[0x1B] = new byte[] { 0x2C, 0x01 };
            int temperature;
            Assert.Equal(0, mDdp343x.GetTemperature(out temperature));
            Assert.Equal("I2C 1B write: D6", Board.Transfers[0]);
            // 2C 01 is 0x012C, which is 300.
            Assert.Equal(300, temperature);
        }

        [Fact]
        public void ProjectorFlipIsSetAndRead()
        {
            Assert.Equal(0, mDdp343x.SetProjectorFlip(0x02));
            Board.I2cData[0x1B] = new byte[] { 0x03 };
            byte flip;
            Assert.Equal(0, mDdp343x.GetProjectorFlip(out flip));
            // The set writes 14 02; the get writes 15 and then reads one byte.
            Assert.Equal(new[] { "I2C 1B write: 14 02", "I2C 1B write: 15", "I2C 1B read: 03" }, Board.Transfers);
            Assert.Equal(0x03, flip);
        }

        [Fact]
        public void InputSourceIsWritten()
        {
            Assert.Equal(0, mDdp343x.SetInputSource(0x01));
            Assert.Equal("I2C 1B write: 05 01", Board.Transfers.Single());
        }

        /// <summary>
        /// Every pattern sends the 0B command plus six bytes; some patterns carry parameter bytes,
        /// and 0x03 sends only zeros.
        /// </summary>
        [Theory]
        [InlineData(0x81, "0B 81 70 00 FF 00 00")]
        [InlineData(0x07, "0B 07 70 04 00 04 00")]
        [InlineData(0x03, "0B 03 00 00 00 00 00")]
        public void TestPatternsCarryTheirParameters(byte pattern, string sent)
        {
            Assert.Equal(0, mDdp343x.SetTestPatterns(pattern));
            Assert.Equal("I2C 1B write: " + sent, Board.Transfers.Single());
        }

        [Fact]
        public void LightSensorAt29IsReadThenPoweredDown()
        {
            Board.I2cData[0x29] = new byte[] { 0x10, 0x02 };
            int light, type;
            Assert.Equal(0, mDdp343x.GetLight(out light, out type));
            // 10 02 decodes little-endian to 0x0210, which is 528. Sensor type 0 belongs to
            // address 0x29 and its read command B4, and the read is bracketed by A0 03 before and
            // A0 00 after.
            Assert.Equal(528, light);
            Assert.Equal(0, type);
            Assert.Equal(new[] { "I2C 29 write: A0 03", "I2C 29 write: B4", "I2C 29 read: 10 02", "I2C 29 write: A0 00" }, Board.Transfers);
        }

        [Fact]
        public void LightSensorFallsBackTo39WhenNoneAnswersAt29()
        {
            // A NAK at 0x29 makes GetLight retry at 0x39 with read command AC and report type 1;
            // 01 01 gives 257.
            Board.AbsentI2c.Add(0x29);
            Board.I2cData[0x39] = new byte[] { 0x01, 0x01 };
            int light, type;
            Assert.Equal(0, mDdp343x.GetLight(out light, out type));
            Assert.Equal(257, light);
            Assert.Equal(1, type);
            Assert.Equal(new[] { "I2C 39 write: A0 03", "I2C 39 write: AC", "I2C 39 read: 01 01", "I2C 39 write: A0 00" }, Board.Transfers);
        }

        [Fact]
        public void LightSensorReturnsAnyOtherErrorWithoutFallingBack()
        {
            Board.Plugged = false;
            int light, type;
            // Unplugged gives DEVICE_NOT_FOUND rather than a NAK, so GetLight does not retry at
            // 0x39 and sets type to 2.
            Assert.Equal(-(int)Cypress.CY_RETURN_STATUS.CY_ERROR_DEVICE_NOT_FOUND, mDdp343x.GetLight(out light, out type));
            Assert.Equal(2, type);
            Assert.DoesNotContain("SlaveAddr: 39", mDdp343x.GetLog());
        }

        [Fact]
        public void McuVersionBitsComeFromGpio6And7And15()
        {
            // The version bits come from pins 6, 7 and 15. Starting each bit at 9 shows that every
            // call overwrites its argument.
            Board.Gpio[6] = 1;
            Board.Gpio[7] = 0;
            Board.Gpio[15] = 1;
            byte bit0 = 9, bit1 = 9, bit2 = 9;
            Assert.Equal(0, mDdp343x.GetMCUVerBit0(ref bit0));
            Assert.Equal(0, mDdp343x.GetMCUVerBit1(ref bit1));
            Assert.Equal(0, mDdp343x.GetMCUVerBit2(ref bit2));
            Assert.Equal(new byte[] { 1, 0, 1 }, new[] { bit0, bit1, bit2 });
        }

        [Fact]
        public void ConfigWritesAndReadsRawBytes()
        {
            byte[] buf = { 0x05, 0x01 };
            // A last argument of 0 writes buf as raw bytes, and 1 reads len bytes into buf, which
            // then holds AA BB.
            Assert.Equal(0, mDdp343x.Ddp343x_Config(0x1B, ref buf, 2, 0));
            Board.I2cData[0x1B] = new byte[] { 0xAA, 0xBB };
            Assert.Equal(0, mDdp343x.Ddp343x_Config(0x1B, ref buf, 2, 1));
            Assert.Equal(new[] { "I2C 1B write: 05 01", "I2C 1B read: AA BB" }, Board.Transfers);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, buf);

            Board.AbsentI2c.Add(0x1B);
            // A NAK on a raw read comes back as the negative status.
            Assert.Equal(-(int)Cypress.CY_RETURN_STATUS.CY_ERROR_I2C_NAK_ERROR, mDdp343x.Ddp343x_Config(0x1B, ref buf, 2, 1));
        }

        [Fact]
        public void FailedTransferIsLoggedAndItsStatusReturned()
        {
            Board.AbsentI2c.Add(0x1B);
            int temperature;
            Assert.Equal(-(int)Cypress.CY_RETURN_STATUS.CY_ERROR_I2C_NAK_ERROR, mDdp343x.GetTemperature(out temperature));
            // A failed transfer appends " (Fail)" to its log entry before the status is returned.
            Assert.EndsWith(" (Fail)", mDdp343x.GetLog());
        }
    }
}
