/*
 * Drives one Ddp343x through a fixed sequence: the I2C session is opened, used for every
 * controller read and write, then closed before the GPIO session is opened for the projector power
 * line. The controller's log is read only once, at the end, so it holds the entries from both
 * sessions.
 */
using System;
using CypressLibrary;
using Ddp343xLibrary;

namespace Ddp343xExample
{
    // Opens the bridge, reads and sets a few of the board's values through Ddp343x, prints each
    // result and then the controller's log.
    class Program
    {
        static void Main(string[] args)
        {
            CypressI2c i2c = new CypressI2c();
            CypressGpio gpio = new CypressGpio();
            // The SPI bridge is built inline only to satisfy the constructor and is never opened
            // here.
            Ddp343x ddp343x = new Ddp343x(i2c, new CypressSpi(), gpio);
            // Clearing first means the log printed at the end holds only this run's entries.
            ddp343x.ClearLog();

            // The open result is printed but not checked, so the reads below still run and each
            // prints its own result.
            int result = i2c.Open(0);
            Console.WriteLine("I2C open: " + result);
            string fbVer;
            result = ddp343x.GetFBVer(out fbVer);
            Console.WriteLine("Firmware version: " + fbVer + " (" + result + ")");
            int temperature;
            result = ddp343x.GetTemperature(out temperature);
            Console.WriteLine("Temperature: " + temperature + " (" + result + ")");
            int light, sensorType;
            result = ddp343x.GetLight(out light, out sensorType);
            Console.WriteLine("Light: " + light + " from sensor type " + sensorType + " (" + result + ")");
            // Writes flip 0x02 and then reads it back; the read value prints as two hex digits.
            result = ddp343x.SetProjectorFlip(0x02);
            Console.WriteLine("Set projector flip 02: " + result);
            byte flip;
            result = ddp343x.GetProjectorFlip(out flip);
            Console.WriteLine("Projector flip: " + flip.ToString("X2") + " (" + result + ")");
            i2c.Close();

            result = gpio.Open(0);
            Console.WriteLine("GPIO open: " + result);
            result = ddp343x.SetProjectorOnOff(true);
            Console.WriteLine("Projector on: " + result);
            gpio.Close();

            // Each \r in the log becomes the platform newline, so every entry that starts with \r
            // prints on its own line.
            Console.WriteLine("Log:" + ddp343x.GetLog().Replace("\r", Environment.NewLine));
        }
    }
}
