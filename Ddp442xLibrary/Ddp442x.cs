using System;

using CypressLibrary;

namespace Ddp442xLibrary
{
    /// <summary>
    /// Wraps a display controller reached over one I2C bridge, plus the GPIO lines that power the
    /// projector and the LEDs and report bus use and ASIC readiness. Public methods return 0 on
    /// success or the negative bridge result on the first failing transfer, and each I2C call
    /// appends its transfer to a running log.
    /// </summary>
    public class Ddp442x
    {
        //Slave address
        public const byte cSlaveAddress7bit = 0x1B;

        //GPIO pins
        public const byte cProjectorOnOffPin = 0x02;
        public const byte cLedOnOffPin = 0x03;
        /// <summary>
        /// Pulled up; the board holds it at 0 while it uses the bus.
        /// </summary>
        public const byte cI2CBusyPin = 0x04;
        public const byte cAsicReadyPin = 0x05;

        // Command ID
        private enum CommandId
        {
            WRITE_LED_CURRENT = 0x54,

            READ_VX1_LOCK = 0xC5
        }

        private enum CommandType
        {
            WRITE,
            READ
        };

        private string mLogString;

        private CypressI2c mCypressI2c;
        private CypressGpio mCypressGpio;

        // The SPI bridge is taken as Ddp343x takes it; nothing here uses it.
        public Ddp442x(CypressI2c cypressI2c, CypressSpi cypressSpi, CypressGpio cypressGpio)
        {
            mCypressI2c = cypressI2c;
            mCypressGpio = cypressGpio;
        }

        private void InitLog(CommandType type, CommandId id, byte SlaveAddress)
        {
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
            // Byte 0 is the command ID, which InitLog already logged as SubAddr.
            for (int i = 1; i < sendBuf.Length; i++)
            {
                mLogString += sendBuf[i].ToString("X2") + " ";
            }
            mLogString += "(OK)";
        }

        private void AppendLogRecv(byte[] recvBuf)
        {
            mLogString += " Data: ";
            for (int i = 0; i < recvBuf.Length; i++)
            {
                mLogString += recvBuf[i].ToString("X2") + " ";
            }
            mLogString += "(OK)";
        }

        public string GetLog()
        {
            return mLogString;
        }

        public void ClearLog()
        {
            mLogString = "";
        }

        public int SetLEDDAC(int level)
        {
            const int sendLength = 3;
            Byte[] sendBuf = new byte[sendLength];
            InitLog(CommandType.WRITE, CommandId.WRITE_LED_CURRENT, cSlaveAddress7bit);
            sendBuf[0] = (byte)CommandId.WRITE_LED_CURRENT;
            // The level goes little-endian as 16 bits. For example, 500 sends F4 01.
            sendBuf[1] = (byte)(level & 0xFF);
            sendBuf[2] = (byte)((level >> 8) & 0xFF);
            int result = mCypressI2c.Write(cSlaveAddress7bit, sendBuf, sendLength, true);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            AppendLogSend(sendBuf);
            return 0;
        }

        public int GetVx1Lock(ref int status)
        {
            Byte[] cmdBuf = new Byte[1];
            Byte[] recvBuf = new Byte[1];
            InitLog(CommandType.READ, CommandId.READ_VX1_LOCK, cSlaveAddress7bit);
            cmdBuf[0] = (byte)CommandId.READ_VX1_LOCK;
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
            status = recvBuf[0];
            AppendLogRecv(recvBuf);
            return 0;
        }

        public int SetProjectorOnOff(bool ProjectorEnable)
        {
            byte data = (byte)(ProjectorEnable ? 0x01 : 0x00);
            int result = mCypressGpio.Write(cProjectorOnOffPin, data);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            return 0;
        }

        public int SetLedOnOff(bool LedEnable)
        {
            byte data = (byte)(LedEnable ? 0x01 : 0x00);
            int result = mCypressGpio.Write(cLedOnOffPin, data);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            return 0;
        }

        /// <summary>
        /// A failed read leaves Busy as it was.
        /// </summary>
        public int GetI2CBusy(ref bool Busy)
        {
            byte value = 0;
            int result = mCypressGpio.Read(cI2CBusyPin, ref value);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            Busy = (value == 0);
            return 0;
        }

        public int GetAsicReady(ref bool Ready)
        {
            byte value = 0;
            int result = mCypressGpio.Read(cAsicReadyPin, ref value);
            if (result < 0)
            {
                mLogString += " (Fail)";
                return result;
            }
            Ready = (value == 1);
            return 0;
        }
    }
}
