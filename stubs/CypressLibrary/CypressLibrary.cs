// Stand-in for CypressLibrary, the vendor's .NET library for the Cypress USB-Serial bridge, and for
// the projector board behind it. No bridge or board is attached to these machines, so this plays
// both, with only the members that the project calls. There is one board per process, in the
// public static state of Board, which a test may set. Each transfer that reaches the board is
// written to standard error as one line and kept in Board.Transfers.
using System;
using System.Collections.Generic;

namespace CypressLibrary
{
    public class Cypress
    {
        public enum CY_RETURN_STATUS
        {
            CY_SUCCESS = 0,
            CY_ERROR_ACCESS_DENIED,
            CY_ERROR_DRIVER_INIT_FAILED,
            CY_ERROR_DEVICE_INFO_FETCH_FAILED,
            CY_ERROR_DRIVER_OPEN_FAILED,
            CY_ERROR_INVALID_PARAMETER,
            CY_ERROR_REQUEST_FAILED,
            CY_ERROR_DOWNLOAD_FAILED,
            CY_ERROR_FIRMWARE_INVALID_SIGNATURE,
            CY_ERROR_INVALID_FIRMWARE,
            CY_ERROR_DEVICE_NOT_FOUND,
            CY_ERROR_IO_TIMEOUT,
            CY_ERROR_PIPE_HALTED,
            CY_ERROR_BUFFER_OVERFLOW,
            CY_ERROR_INVALID_HANDLE,
            CY_ERROR_ALLOCATION_FAILED,
            CY_ERROR_I2C_DEVICE_BUSY,
            CY_ERROR_I2C_NAK_ERROR,
            CY_ERROR_I2C_ARBITRATION_ERROR,
            CY_ERROR_I2C_BUS_ERROR,
            CY_ERROR_I2C_BUS_BUSY,
            CY_ERROR_I2C_STOP_BIT_SET,
            CY_ERROR_STATUS_MONITOR_EXIST
        }
    }

    /// <summary>
    /// The board: the bridge at device index 0, plugged in unless a test unplugs it. A GPIO pin
    /// reads the level last written to it, or 1 (pulled up) when nothing wrote it. An I2C address
    /// in AbsentI2c does not acknowledge, and a read from any other fills the buffer with the bytes
    /// set for it in I2cData, zeros where none. SPI receives zeros.
    /// </summary>
    public static class Board
    {
        public static bool Plugged;
        public static Dictionary<byte, byte> Gpio;
        public static HashSet<byte> AbsentI2c;
        public static Dictionary<byte, byte[]> I2cData;
        public static List<string> Transfers;

        static Board()
        {
            Reset();
        }

        public static void Reset()
        {
            Plugged = true;
            Gpio = new Dictionary<byte, byte>();
            AbsentI2c = new HashSet<byte>();
            I2cData = new Dictionary<byte, byte[]>();
            Transfers = new List<string>();
        }

        internal static int Open(int deviceIndex)
        {
            if (deviceIndex != 0)
                return -(int)Cypress.CY_RETURN_STATUS.CY_ERROR_DEVICE_NOT_FOUND;
            return Reach(null);
        }

        internal static int Reach(byte? i2cAddress)
        {
            if (!Plugged)
                return -(int)Cypress.CY_RETURN_STATUS.CY_ERROR_DEVICE_NOT_FOUND;
            if (i2cAddress.HasValue && AbsentI2c.Contains(i2cAddress.Value))
                return -(int)Cypress.CY_RETURN_STATUS.CY_ERROR_I2C_NAK_ERROR;
            return 0;
        }

        internal static int Log(string transfer, byte[] buf, int len)
        {
            if (buf != null)
                transfer += " " + BitConverter.ToString(buf, 0, len).Replace("-", " ");
            Console.Error.WriteLine(transfer);
            Transfers.Add(transfer);
            return 0;
        }
    }

    public class CypressI2c
    {
        public int Open(int deviceIndex)
        {
            return Board.Open(deviceIndex);
        }

        public int Close()
        {
            return 0;
        }

        public int Write(byte slaveAddress, byte[] buf, int len, bool stop)
        {
            int result = Board.Reach(slaveAddress);
            if (result < 0)
                return result;
            return Board.Log("I2C " + slaveAddress.ToString("X2") + " write:", buf, len);
        }

        public int Read(byte slaveAddress, ref byte[] buf, int len)
        {
            int result = Board.Reach(slaveAddress);
            if (result < 0)
                return result;
            byte[] data;
            Board.I2cData.TryGetValue(slaveAddress, out data);
            for (int i = 0; i < len; i++)
                buf[i] = (data != null && i < data.Length) ? data[i] : (byte)0;
            return Board.Log("I2C " + slaveAddress.ToString("X2") + " read:", buf, len);
        }
    }

    public class CypressGpio
    {
        public int Open(int deviceIndex)
        {
            return Board.Open(deviceIndex);
        }

        public int Close()
        {
            return 0;
        }

        public int Read(byte pin, ref byte value)
        {
            int result = Board.Reach(null);
            if (result < 0)
                return result;
            if (!Board.Gpio.TryGetValue(pin, out value))
                value = 1;
            return Board.Log("GPIO " + pin + " read: " + value, null, 0);
        }

        public int Write(byte pin, byte value)
        {
            int result = Board.Reach(null);
            if (result < 0)
                return result;
            Board.Gpio[pin] = value;
            return Board.Log("GPIO " + pin + " write: " + value, null, 0);
        }
    }

    public class CypressSpi
    {
        public int ReadWrite(ref byte[] recvBuf, byte[] sendBuf, int len)
        {
            int result = Board.Reach(null);
            if (result < 0)
                return result;
            Array.Clear(recvBuf, 0, len);
            return Board.Log("SPI write:", sendBuf, len);
        }
    }
}
