/*
 * Wraps I2C, GPIO and SPI objects from CypressLibrary to send one-byte-command messages to a
 * controller at 7-bit address 0x1B, to read a light sensor at 0x29 or 0x39, to drive and read
 * single GPIO pins, and to read SPI flash. The controller messages set LED enable and current,
 * flip, input source and test patterns, and read back the firmware version, temperature and a pad
 * identifier. Each I2C read takes two transactions: a write of the command byte, then a separate
 * read of a fixed reply length. Public methods return 0 on success or pass a negative bridge
 * result straight back. All methods share mLogString, a text trace that grows with every logged
 * command until ClearLog resets it.
 */
using System;

using System.Threading;

using CypressLibrary;

namespace Ddp343xLibrary
{
    /// <summary>
    /// Keeps only the bridge references and the log between calls; every command builds fresh
    /// buffers, so each result depends only on what the device returns at that moment.
    /// </summary>
    public class Ddp343x
    {
        //Slave address
        public const byte cSlaveAddress7bit = 0x1B;
        private const string cReadSlaveAddress = "37";
        private const string cWriteSlaveAddress = "36";

        public const byte aSlaveAddress7bit = 0x39;
        private const string aReadSlaveAddress = "73";
        private const string aWriteSlaveAddress = "72";

        public const byte newLightSensorSlaveAddress7bit = 0x29;

        // Command ID
        private enum CommandId
        {
            /// <summary>
            /// Command bytes sent as the first byte of each I2C message. Several names share one
            /// value (0xA0 twice, 0x14 twice), but members are only ever cast to byte, so two names
            /// with the same value put the same byte on the bus.
            /// </summary>
            WRITE_LED_ENABLE = 0x52,
            READ_LED_ENABLE = 0x53,

            WRITE_LED_CURRENT = 0x54,
            READ_LED_CURRENT = 0x55,

            READ_TEMPERATRUE = 0xD6,

            WRITE_TEST_PATTERNS = 0x0B,
            WRITE_INPUT_SOURCE = 0x05,
            WRITE_PROJCETOR_FLIP = 0x14,
            READ_PROJCETOR_FLIP = 0x15,

            READ_FB_VER = 0xD9,

            WRITE_PWR = 0xA0,
            /// <summary>
            /// GetLight ORs this with a register number, giving 0xA0 | 0x14 = 0xB4 as the command
            /// byte for the 0x29 sensor.
            /// </summary>
            COMMAND_REGISTER = 0xA0,
            READ_UVA_DATA = 0x14,
            READ_LIGHT = 0xAC,
            
            WRITE_EXTERNAL_PAD_ADDRESS = 0xEB,
            READ_EXTERNAL_PAD_DATA = 0xED

        }
        // Flash Command ID
        private enum Flash_CommandCode
        {
            /// <summary>
            /// Single-byte SPI flash command codes placed in the first byte of each SPI transfer by
            /// the flash helpers.
            /// </summary>
            READ_STATUS1 = 0x05,
            READ_STATUS2 = 0x35,
            READ_DATA = 0x03
        };

        private enum CommandType
        {
            /// <summary>
            /// Only selects the "Write:" or "Read:" prefix in InitLog; it never changes what goes
            /// on the bus.
            /// </summary>
            WRITE,
            READ
        };

        /// <summary>
        /// Starts as null, so GetLog returns null until a command is logged or ClearLog runs; C#
        /// concatenation treats the null as empty, so the first += still works.
        /// </summary>
        private string mLogString;

        /// <summary>
        /// The bridge objects come from the caller through the constructor and are never created,
        /// replaced or disposed here.
        /// </summary>
        private CypressI2c mCypressI2c;
        private CypressGpio mCypressGpio;
        private CypressSpi mCypressSpi;

        public Ddp343x(CypressI2c cypressI2c, CypressSpi cypressSpi, CypressGpio cypressGpio)
        {
            // No null checks: a null object only throws when a method that uses it runs, so a null
            // GPIO object does not stop the I2C methods from working.
            mCypressI2c = cypressI2c;
            mCypressSpi = cypressSpi;
            mCypressGpio = cypressGpio;
        }

        private void InitLog(CommandType type, CommandId id, byte SlaveAddress)
        {
            // Starts a new entry with a carriage return, then the 7-bit address and command byte
            // in two-digit hex; e.g. SetLedOnOff logs "\rWrite: SlaveAddr: 1B SubAddr: 52". Any
            // value other than WRITE takes the Read branch.
            switch (type)
            {
                case CommandType.WRITE:
                    mLogString += "\rWrite: SlaveAddr: " + SlaveAddress.ToString("X2") + " SubAddr: " + ((byte)id).ToString("X2");
                    break;
                case CommandType.READ:
                default:
                    mLogString += "\rRead: SlaveAddr: " + SlaveAddress.ToString("X2") + " SubAddr: " + ((byte)id).ToString("X2");
                    break;
            }
        }

        private void AppendLogSend(byte[] sendBuf)
        {
            mLogString += " Data: ";
            // Starts at index 1 because index 0 is the command byte InitLog already showed as
            // SubAddr; e.g. {0x54, 0x34, 0x12, ...} logs " Data: 34 12 ... (OK)".
            for (int i = 1; i < sendBuf.Length; i++)
            {
                mLogString += sendBuf[i].ToString("X2") + " ";
            }
            mLogString += "(OK)" ;
        }

        private void AppendLogRecv(byte[] recvBuf)
        {
            mLogString += " Data: ";
            // Logs every received byte, index 0 included, because replies carry no command byte.
            for (int i = 0; i < recvBuf.Length; i++)
            {
                mLogString += recvBuf[i].ToString("X2") + " ";
            }
            mLogString += "(OK)";
        }

        //Ddp343x_Config fuction return 0 means No Error
        public int Ddp343x_Config(byte slaveAddress, ref byte[] buf, int len, int rnw)
        {
            // Raw pass-through with no command framing and no logging, so buf must already hold
            // exactly what the device expects. Any rnw above zero reads len bytes into buf; zero
            // or negative writes len bytes. A negative bridge result is returned unchanged and any
            // non-negative result becomes 0.
            int result;
            if (rnw > 0)
                result = mCypressI2c.Read(slaveAddress, ref buf, len);
            else
                result = mCypressI2c.Write(slaveAddress, buf, len,true);
            if (result < 0)
            {
                return result;
            }
            return 0;
        }

        public string GetLog()
        {
            // Returns the whole accumulated trace without clearing it.
            return mLogString;
        }

        public void ClearLog()
        {
            mLogString = "";
        }
        /// <summary>
        /// Packs the flags into one mask, red 1, green 2, blue 4; e.g. red and blue on gives 0x05
        /// and sends {0x52, 0x05}. On failure the entry ends in " (Fail)" with no data bytes.
        /// </summary>
        public int SetLedOnOff(bool LedEnableRed, bool LedEnableGreen, bool LedEnableBlue)
        {
            Byte[] sendBuf = new byte[2];
            int result;
            int value = 0;
            InitLog(CommandType.WRITE, CommandId.WRITE_LED_ENABLE, cSlaveAddress7bit);
            if (LedEnableRed == true)
            {
                value |= 1;
            }
            if (LedEnableGreen == true)
            {
                value |= 2;
            }
            if (LedEnableBlue == true)
            {
				value |= 4;
			}
            sendBuf[0] = (byte)CommandId.WRITE_LED_ENABLE;
            sendBuf[1] = (byte)value;
            result = this.mCypressI2c.Write(cSlaveAddress7bit, sendBuf, 2,true);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            AppendLogSend(sendBuf);
            return 0;
        }

        public int GetLedOnOff(out bool outLedEnableRed, out bool outLedEnableGreen, out bool outLedEnableBlue)
        {
            Byte[] cmdBuf = new Byte[1];
            Byte[] recvBuf = new Byte[1];
            int result, writeLen, readLen;

            writeLen = 1;
            readLen = 1;
            InitLog(CommandType.READ, CommandId.READ_LED_ENABLE, cSlaveAddress7bit);
            // Cleared first so every failure path leaves all three outputs false.
            outLedEnableRed = outLedEnableGreen = outLedEnableBlue = false;

            cmdBuf[0] = (byte)CommandId.READ_LED_ENABLE;
            result = mCypressI2c.Write(cSlaveAddress7bit, cmdBuf, writeLen, true);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            result = mCypressI2c.Read(cSlaveAddress7bit, ref recvBuf, readLen);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            // Decodes with the same bit layout SetLedOnOff writes; all other bits of the reply
            // byte are ignored.
            if ((recvBuf[0] & 0x01) == 1)
            {
                outLedEnableRed = true;
            }
            else
            {
                outLedEnableRed = false;
            }
            if ((recvBuf[0] & 0x02) == 2)
            {
                outLedEnableGreen = true;
            }
            else
            {
                outLedEnableGreen = false;
            }
            if ((recvBuf[0] & 0x04) == 4)
            {
                outLedEnableBlue = true;
            }
            else
            {
				outLedEnableBlue = false;
			}
            AppendLogRecv(recvBuf);
            // Success returns the read call's non-negative result rather than 0.
            return result;
        }

        /// <summary>
        /// Each current goes out as two bytes, low byte first, after the 0x54 command, seven bytes
        /// in all. Only the low 16 bits survive: 0x1234 is sent as 34 12, 0x12345 as 45 23, and -1
        /// as FF FF.
        /// </summary>
        public int SetLedCurrent(int currentRed, int currentGreen, int currentBlue)
        {
            const int sendLength = 7;
            Byte[] sendBuf = new byte[sendLength];
            InitLog(CommandType.WRITE, CommandId.WRITE_LED_CURRENT, cSlaveAddress7bit);
            sendBuf[0] = (byte)CommandId.WRITE_LED_CURRENT;
            sendBuf[1] = (byte)(currentRed & 0xFF);
            sendBuf[2] = (byte)((currentRed >> 8) & 0xFF);
            sendBuf[3] = (byte)(currentGreen & 0xFF);
            sendBuf[4] = (byte)((currentGreen >> 8) & 0xFF);
            sendBuf[5] = (byte)(currentBlue & 0xFF);
            sendBuf[6] = (byte)((currentBlue >> 8) & 0xFF);
            int result = mCypressI2c.Write(cSlaveAddress7bit, sendBuf, sendLength, true);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            AppendLogSend(sendBuf);
            return 0;
        }

        public int GetLedCurrent(out int outCurrentRed, out int outCurrentGreen, out int outCurrentBlue)
        {
            Byte[] cmdBuf = new Byte[1];
            const int recvLength = 6;
            Byte[] recvBuf = new byte[recvLength];
            InitLog(CommandType.READ, CommandId.READ_LED_CURRENT, cSlaveAddress7bit);
            outCurrentRed = outCurrentGreen = outCurrentBlue = 0;
            cmdBuf[0] = (byte)CommandId.READ_LED_CURRENT;
            int result = mCypressI2c.Write(cSlaveAddress7bit, cmdBuf, 1, true);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }

            result = mCypressI2c.Read(cSlaveAddress7bit, ref recvBuf, recvLength);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            // Rebuilds each value low byte first, so results always lie between 0 and 65535.
            outCurrentRed = ((recvBuf[1] << 8) | (recvBuf[0]));
            outCurrentGreen = ((recvBuf[3] << 8) | (recvBuf[2]));
            outCurrentBlue = ((recvBuf[5] << 8) | (recvBuf[4]));
            AppendLogRecv(recvBuf);
            return 0;
        }

        /// <summary>
        /// Runs two logged steps: a 0xEB write carrying three zero bytes, the length and 0x01, then
        /// a 0xED command write followed by a one-byte read. padID stays 0xFF if any step fails,
        /// and success returns the read's non-negative result.
        /// </summary>
        public int GetPADId(out byte padID)
        {
            padID = 0xFF;
            const int sendLength = 6;
            Byte[] sendBuf = new byte[sendLength];
            Byte[] recvBuf = new byte[1];
            Byte[] cmdBuf = new Byte[1];
            int result;
            const int length = 1;

            InitLog(CommandType.WRITE, CommandId.WRITE_EXTERNAL_PAD_ADDRESS, cSlaveAddress7bit);
            sendBuf[0] = (byte)CommandId.WRITE_EXTERNAL_PAD_ADDRESS;
            sendBuf[1] = 0x00;
            sendBuf[2] = 0x00;
            sendBuf[3] = 0x00;
            // The same length constant also sets how many bytes the read fetches into recvBuf,
            // which is fixed at one byte.
            sendBuf[4] = length;
            sendBuf[5] = 0x01;
            result = mCypressI2c.Write(cSlaveAddress7bit, sendBuf, sendLength, true);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            // Opens a second log entry, so one successful call produces a Write line followed by a
            // Read line.
            InitLog(CommandType.READ, CommandId.READ_EXTERNAL_PAD_DATA, cSlaveAddress7bit); //forlog
            cmdBuf[0] = (byte)CommandId.READ_EXTERNAL_PAD_DATA;
            result = mCypressI2c.Write(cSlaveAddress7bit, cmdBuf, 1, true); //fill command addess
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            result = mCypressI2c.Read(cSlaveAddress7bit, ref recvBuf, length);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            padID = recvBuf[0];
            AppendLogRecv(recvBuf);
            return result;
        }

        public int GetFBVer(out string outFbVer)
        {
            Byte[] cmdBuf = new Byte[1];
            const int recvLength = 4;
            Byte[] recvBuf = new byte[recvLength];
            int intFB = 0;
            InitLog(CommandType.READ, CommandId.READ_FB_VER, cSlaveAddress7bit);
            outFbVer = "";
            cmdBuf[0] = (byte)CommandId.READ_FB_VER;
            int result = mCypressI2c.Write(cSlaveAddress7bit, cmdBuf, 1, true);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }

            result = mCypressI2c.Read(cSlaveAddress7bit, ref recvBuf, recvLength);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            AppendLogRecv(recvBuf);
            //Data
            intFB = (recvBuf[1] << 8) | recvBuf[0];
            outFbVer = recvBuf[3].ToString() + "." + recvBuf[2].ToString() + "." + intFB.ToString();
            return 0;
        }
        public int GetTemperature(out int outTemperature)
        {
            Byte[] cmdBuf = new Byte[1];
            const int recvLength = 2;
            Byte[] recvBuf = new byte[recvLength];
            InitLog(CommandType.READ, CommandId.READ_TEMPERATRUE, cSlaveAddress7bit);
            outTemperature = 0;
            cmdBuf[0] = (byte)CommandId.READ_TEMPERATRUE;
            int result = mCypressI2c.Write(cSlaveAddress7bit, cmdBuf, 1, true);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            result = mCypressI2c.Read(cSlaveAddress7bit, ref recvBuf, recvLength);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            // Little-endian 16-bit value from 0 to 65535, returned without scaling or sign
            // extension; it stays 0 on failure.
            outTemperature = (recvBuf[1] << 8) + recvBuf[0];
            AppendLogRecv(recvBuf);
            return 0;
        }

        public int GetProjectorFlip(out byte ProjectorFlip)
        {
            Byte[] cmdBuf = new Byte[1];
            Byte[] recvBuf = new Byte[1];
            InitLog(CommandType.READ, CommandId.READ_PROJCETOR_FLIP, cSlaveAddress7bit);
            ProjectorFlip = 0x00;
            cmdBuf[0] = (byte)CommandId.READ_PROJCETOR_FLIP;
            int result = mCypressI2c.Write(cSlaveAddress7bit, cmdBuf, 1, true);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            result = mCypressI2c.Read(cSlaveAddress7bit, ref recvBuf, 1);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            // Raw byte from the device; it stays 0 if either transaction fails.
            ProjectorFlip = recvBuf[0];
            AppendLogRecv(recvBuf);
            return 0;
        }

        public int SetProjectorFlip(byte ProjectorFlip)
        {
            Byte[] sendBuf = new Byte[2];
            InitLog(CommandType.WRITE, CommandId.WRITE_PROJCETOR_FLIP, cSlaveAddress7bit);
            sendBuf[0] = (byte)CommandId.WRITE_PROJCETOR_FLIP;
            // Sent unchanged, with no range check on the byte.
            sendBuf[1] = ProjectorFlip;
            int result = mCypressI2c.Write(cSlaveAddress7bit, sendBuf, 2, true);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            AppendLogSend(sendBuf);
            return 0;
        }
        
        public int SetInputSource(byte Select)
        {
            Byte[] sendBuf = new Byte[2];
            InitLog(CommandType.WRITE, CommandId.WRITE_INPUT_SOURCE, cSlaveAddress7bit);
            sendBuf[0] = (byte)CommandId.WRITE_INPUT_SOURCE;
            // The selector byte follows command 0x05 as given; values are not checked here.
            sendBuf[1] = Select;
            int result = mCypressI2c.Write(cSlaveAddress7bit, sendBuf, 2, true);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            AppendLogSend(sendBuf);
            return 0;
        }

        public int SetTestPatterns(byte PatternSel)
        {
            Byte[] sendBuf = new Byte[7];
            InitLog(CommandType.WRITE, CommandId.WRITE_TEST_PATTERNS, cSlaveAddress7bit);
            sendBuf[0] = (byte)CommandId.WRITE_TEST_PATTERNS;
            sendBuf[1] = PatternSel;
            // Bit 7 is masked off only for choosing the parameter bytes and is still sent
            // unchanged in sendBuf[1]: 0x81 and 0x01 both get 70 00 FF 00 00 and differ only in
            // that first data byte. Pattern 7 gets 70 04 00 04 00, and every other value sends
            // five zeros, so the message is always seven bytes.
            if ((PatternSel & 0x7F) == 0x01)
            {
                sendBuf[2] = 0x70;
                sendBuf[3] = 0x00;
                sendBuf[4] = 0xFF;
                sendBuf[5] = 0x00;
                sendBuf[6] = 0x00;
            }
            else if ((PatternSel & 0x7F) == 0x07)
            {
                sendBuf[2] = 0x70;
                sendBuf[3] = 0x04;
                sendBuf[4] = 0x00;
                sendBuf[5] = 0x04;
                sendBuf[6] = 0x00;
            }
            else
            {
                sendBuf[2] = 0x00;
                sendBuf[3] = 0x00;
                sendBuf[4] = 0x00;
                sendBuf[5] = 0x00;
                sendBuf[6] = 0x00;
            }

            int result = mCypressI2c.Write(cSlaveAddress7bit, sendBuf, 7, true);

            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            AppendLogSend(sendBuf);

            return 0;
        }

        public int PwrUpDwnLight(int sel, int Type)
        {
            Byte[] sendBuf = new Byte[2];
            int result;
            // Type 0 addresses the 0x29 sensor and any other Type the 0x39 sensor. sel 1 writes
            // 0x03 after command 0xA0; any other sel writes 0x00.
            if (Type == 0)
            {
                InitLog(CommandType.WRITE, CommandId.WRITE_PWR, newLightSensorSlaveAddress7bit);
                sendBuf[0] = (Byte)CommandId.WRITE_PWR;
                if (sel == 1) sendBuf[1] = 0x03;else sendBuf[1] = 0x00;

                result = mCypressI2c.Write(newLightSensorSlaveAddress7bit, sendBuf, 2, true);
                if (result < 0)
                {
                    mLogString += " (Fail)";
                    return result;
                }
                // Blocks the calling thread after power-up only, 720 ms here and 500 ms for the
                // 0x39 sensor, so each GetLight call takes at least that long; the data log is
                // appended after the wait.
                if (sel == 1) Thread.Sleep(720);
            }
            else
            {
                InitLog(CommandType.WRITE, CommandId.WRITE_PWR, aSlaveAddress7bit);
                sendBuf[0] = (Byte)CommandId.WRITE_PWR;
                if (sel == 1) sendBuf[1] = 0x03;else sendBuf[1] = 0x00;

                result = mCypressI2c.Write(aSlaveAddress7bit, sendBuf, 2, true);
                if (result < 0)
                {
                    mLogString += " (Fail)";
                    return result;
                }
                if (sel == 1) Thread.Sleep(500);
            }

            AppendLogSend(sendBuf);
            return 0;
        }

        /// <summary>
        /// Powers the chosen sensor up, reads two bytes, then powers it down; each early return
        /// skips the later power-down. Type 0 sends command 0xB4, other types 0xAC. One call logs
        /// up to three entries: power-up write, read, power-down write.
        /// </summary>
        public int GetLight(out int outLight, int Type)
        {
            Byte[] cmdBuf = new Byte[1];
            Byte[] recvBuf = new Byte[2];
            outLight = 0;
            // A failed power-up has already marked its own log entry " (Fail)", so the result is
            // returned without adding more.
            int result = PwrUpDwnLight(1,Type);
            if (result < 0)
            {
                return result;
            }
            if (Type == 0)
            {
                InitLog(CommandType.READ, CommandId.READ_UVA_DATA, newLightSensorSlaveAddress7bit);
                cmdBuf[0] = (Byte)((byte)CommandId.COMMAND_REGISTER | (byte)CommandId.READ_UVA_DATA);
                result = mCypressI2c.Write(newLightSensorSlaveAddress7bit, cmdBuf, 1, true);
                if (result < 0)
                {
                    mLogString += " (Fail)";
                    return result;
                }
                result = mCypressI2c.Read(newLightSensorSlaveAddress7bit, ref recvBuf, 2);
                if (result < 0)
                {
                    mLogString += " (Fail)";
                    return result;
                }
            }
            else
            {
                InitLog(CommandType.READ, CommandId.READ_LIGHT, aSlaveAddress7bit);
                cmdBuf[0] = (Byte)CommandId.READ_LIGHT;
                result = mCypressI2c.Write(aSlaveAddress7bit, cmdBuf, 1, true);
                if (result < 0)
                {
                    mLogString += " (Fail)";
                    return result;
                }
                result = mCypressI2c.Read(aSlaveAddress7bit, ref recvBuf, 2);
                if (result < 0)
                {
                    mLogString += " (Fail)";
                    return result;
                }
            }

            // Little-endian, e.g. reply 10 02 gives 0x0210 = 528. outLight is set before
            // power-down, so if power-down then fails the caller gets a negative result with
            // outLight already holding the reading.
            outLight = (recvBuf[1] << 8) + recvBuf[0];
            AppendLogRecv(recvBuf);

            result = PwrUpDwnLight(0,Type);
            if (result < 0)
            {
                return result;
            }

            return 0;
        }

	/// <summary>
	/// Tries the 0x29 sensor first. Only a NAK error falls back to the 0x39 sensor. Type
	/// reports which sensor answered: 0 or 1, or 2 when it returns with an error.
	/// </summary>
	public int GetLight(out int outLight, out int Type)
        {
            Type = 2;
            outLight = 0;
            
            int result = GetLight(out outLight, 0);
            // The bridge result is negated before comparing, so this matches when the lower call
            // returned the negative of the NAK status code. A NAK from any step of the first
            // attempt, power-up, command write, read or power-down, moves on to the 0x39 sensor;
            // any other negative value returns at once.
            if (-result == (int)Cypress.CY_RETURN_STATUS.CY_ERROR_I2C_NAK_ERROR)
            {
                // Repeats the full power-up, read and power-down sequence on the second sensor,
                // overwriting outLight.
                result = GetLight(out outLight, 1);
                if (result < 0)
                {
                    return result;
                }
                Type = 1;
            }
            else if (result < 0)
            {
                return result;
            }else
			{
				Type = 0;
			}
            return 0;
        }

        public int SetProjectorOnOff(bool ProjectorEnable)
        {
            int result;
            
            // Writes 1 or 0 to GPIO 2. No InitLog runs, so a failure appends " (Fail)" to whatever
            // entry was last in the log.
            byte portNum = 0x02;
            byte data = (byte)(ProjectorEnable ? 0x01 : 0x00); 
            result = mCypressGpio.Write(portNum, data);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            return 0;
        }

	    public int GetMCUVerBit0(ref byte Value)
        {
            int result;
            // GPIO 6 here; the two methods below read pins 7 and 15 the same way. Value keeps
            // whatever the read call leaves in it, and a failure mark lands on the previous log
            // entry.
            byte portNum = 0x06;
            result = mCypressGpio.Read(portNum, ref Value);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            return 0;
        }

        public int GetMCUVerBit1(ref byte Value)
        {
            int result;
            // Same pattern as GetMCUVerBit0 but reads GPIO 7.
            byte portNum = 0x07;
            result = mCypressGpio.Read(portNum, ref Value);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            return 0;
        }

        public int GetMCUVerBit2(ref byte Value)
        {
            int result;
            // Same pattern as GetMCUVerBit0 but reads GPIO 15.
            byte portNum = 0x0F;
            result = mCypressGpio.Read(portNum, ref Value);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            return 0;
        }

        private int FlashWaitIdle()
        {
            // Each transfer is full duplex: byte 0 sends READ_STATUS1 while the status arrives in
            // recvBuf[1] during the second byte, a zero left from allocation. The loop repeats
            // while either of the two low status bits is set and has no retry limit or delay, so
            // it returns only when both read zero or a transfer fails.
            const int length_cmd = 1, length_buf = 1;
            Byte[] sendBuf = new Byte[length_cmd + length_buf];
            Byte[] recvBuf = new Byte[length_cmd + length_buf];

            int result;
            do {

                sendBuf[0] = (byte)Flash_CommandCode.READ_STATUS1;
                result = this.mCypressSpi.ReadWrite(ref recvBuf, sendBuf, (length_cmd + length_buf));
                if (result < 0)
                {
                    mLogString += " (Read Status1 Register Fail)\r\n";
                    return result;
                }
            } while (((recvBuf[1]) & 0x03) > 0);
            return 0;
        }

        private int FlashBlockRead(UInt32 address, UInt32 len, ref byte[] Buf)
        {
            // Reads len bytes starting at address in chunks of at most 256, each chunk followed by
            // FlashWaitIdle. Buf must hold at least len bytes. E.g. address 0x1000 and len 600
            // give chunks of 256 at 0x1000, 256 at 0x1100 and 88 at 0x1200, filling Buf 0–255,
            // 256–511 and 512–599; len 0 returns 0 with no transfer.
            const int max_page_size = 256; 
            int length_cmd = 4;

            int length_buf = max_page_size;
            // Bytes after the four command bytes are zeros from allocation and are clocked out
            // while data is clocked in.
            Byte[] sendBuf = new Byte[length_cmd + length_buf];
            Byte[] recvBuf = new Byte[length_cmd + length_buf];
            UInt32 address_base = address;

            int result;
            while(len != 0)
            {
                mLogString += "Block Read ...\r\n";
                sendBuf[0] = (byte)Flash_CommandCode.READ_DATA;
                // Big-endian 24-bit address; bits above 23 are dropped.
                sendBuf[1] = (byte)((address >> 16) & 0xFF);
                sendBuf[2] = (byte)((address >> 8) & 0xFF);
                sendBuf[3] = (byte)(address & 0xFF);
                length_cmd = 4;
                if (len > max_page_size)
                    length_buf = max_page_size;
                else
                    length_buf = (int)len;
                result = this.mCypressSpi.ReadWrite(ref recvBuf, sendBuf, (length_cmd + length_buf));
                if (result < 0)
                {
                    mLogString += " (Flash Page Program Fail)\r\n";
                    return result;
                }
                for (int i = 0; i < length_buf; i++)
                    Buf[address - address_base + i] = recvBuf[length_cmd + i];

                //Wait Device Finished
                mLogString += "Check Status ...\r\n";
                result = FlashWaitIdle();
                if (result < 0)
                {
                    mLogString += " (Read Status1 Register Fail)\r\n";
                    return result;
                }
                // Advances by the full page even after a shorter last chunk; the loop still ends
                // because len drops to 0 on that pass.
                address += max_page_size;
                if (len > max_page_size)
                    len = len - max_page_size;
                else
					len = 0;
            }

            return 0;
        }
    }
}
