/*
 * Drives a projector board from console commands. Main builds one ProjectorController, calls
 * ReadI2C once, then reads lines from standard input, maps each recognised command to a controller
 * call, and prints "OK" after each line. The controller passes one set of Cypress I2C, SPI and
 * GPIO handles into a Ddp442x object. Each operation opens the bus it needs on index 0, makes a
 * Ddp442x call, closes the bus, and treats a negative result code as a failure. The isI2CBusy flag
 * is shared state: checkI2CBusy refreshes it over GPIO, and the I2C operations return early while
 * it is true.
 */
using CypressLibrary;
using Ddp442xLibrary;
using System;
using System.Threading;

namespace ConsoleApp2
{
    public class ProjectorController
    {
        private CypressI2c mCypressI2c;
        private CypressSpi mCypressSpi;
        private CypressGpio mCypressGpio;
        private Ddp442x mDdp442x;
        /// <summary>
        /// Written through a ref argument by GetI2CBusy. ProjectorOn sets it back to true, so
        /// SetLEDIntensity always re-reads it before using I2C.
        /// </summary>
        private bool isI2CBusy;



        /// <summary>
        /// Returns false when I2C is reported busy or when Open, GetVx1Lock or Close returns a
        /// negative code. status holds the value from GetVx1Lock, and 0 on the early busy exit. If
        /// GetVx1Lock fails, the bus is still closed before returning.
        /// </summary>
        private bool GetVx1Sync(out int status)
        {
            checkI2CBusy();
            status = 0;
            if(isI2CBusy)
            {
                return false;
            }
            int result = mCypressI2c.Open(0);
            if (result < 0)
            {
                return false;
            }
            result = mDdp442x.GetVx1Lock(ref status);
            if (result < 0)
            {
                mCypressI2c.Close();
                return false;
            }
            result = mCypressI2c.Close();
            if (result < 0)
            {
                return false;
            }
            return true;


        }

        public ProjectorController()
        {
            mCypressI2c = new CypressI2c();
            mCypressSpi = new CypressSpi();
            mCypressGpio = new CypressGpio();
            mDdp442x = new Ddp442x(mCypressI2c, mCypressSpi, mCypressGpio);
            // Starts as busy, so I2C work is refused until a GPIO read reports otherwise.
            isI2CBusy = true;
            
        }


        public void ProjectorOn(bool isEnabled)
        {
            bool actualValue = false;
            int result;
            int i = 0;

            mDdp442x.ClearLog();

            result = mCypressGpio.Open(0);


            if (result < 0)
            {
                Console.WriteLine("GPIO Communication FAIL!!!");
                return;
            }
            result = mDdp442x.SetProjectorOnOff(isEnabled);
            if (result < 0)
            {
                Console.WriteLine("Communication FAIL!!!");
                mCypressGpio.Close();
                return;
            }
            // Polls at most 30 times with a one-second sleep after every read, including the read
            // that reports ready, so it waits up to about 30 seconds. If the ASIC is still not
            // ready after that, the method continues without a message.
            while (!actualValue && i < 30)
            {
                result = mDdp442x.GetAsicReady(ref actualValue);
                if (result < 0)
                {
                    Console.WriteLine("Communication FAIL!!!");
                    mCypressGpio.Close();
                    return;
                }
                Thread.Sleep(1000);
                i++;
            }

            result = mCypressGpio.Close();


            if (result < 0)
            {
                Console.WriteLine("GPIO Communication FAIL!!!");
                return;
            }
            // Marks I2C busy after the power change, so the next I2C operation must query the flag
            // again.
            isI2CBusy = true;
         
        }

        public void ReadI2C()
        {
            // The value read here does not last: the ProjectorOn(true) call below ends by setting
            // the flag to true again.
            isI2CBusy = true;
            mDdp442x.ClearLog();
            int result = mCypressGpio.Open(0);
            result = mDdp442x.GetI2CBusy(ref isI2CBusy);
            mCypressGpio.Close();
            ProjectorOn(true);
        }
        public void checkI2CBusy()
        {
            mDdp442x.ClearLog();
            int result = mCypressGpio.Open(0);


            if (result < 0)
            {
                Console.WriteLine("GPIO Communication FAIL!!!");
                return;
            }

            result = mDdp442x.GetI2CBusy(ref isI2CBusy);
            if (result < 0)
            {
                Console.WriteLine(mDdp442x.GetLog());
                mCypressGpio.Close();
                return;
            }

            result = mCypressGpio.Close();


            if (result < 0)
            {
                Console.WriteLine("GPIO Communication FAIL!!!");
                return;
            }
            // Printed after any successful read, whatever value GetI2CBusy returned.
            Console.WriteLine("I2C is busy now!!!");
        }

        public void LedOn(bool ledEnabled)
        {
            mDdp442x.ClearLog();
            int result = mCypressGpio.Open(0);


            if (result < 0)
            {
                Console.WriteLine("GPIO Communication FAIL!!!");
                return;
            }

            result = mDdp442x.SetLedOnOff(ledEnabled);
            if (result < 0)
            {
                Console.WriteLine("Communication FAIL!!!");
                mCypressGpio.Close();
                return;
            }

            result = mCypressGpio.Close();


            if (result < 0)
            {
                Console.WriteLine("GPIO Communication FAIL!!!");
                return;
            }
        }

        public void SetLEDIntensity(int value)
        {
            // If the GPIO read fails, checkI2CBusy returns early and the flag keeps its previous
            // value.
            checkI2CBusy();
            if(isI2CBusy)
            {
                return;
            }
            int level = 0;
            try
            {
                level = value;
                // Accepts 0 or any value from 50 to 1000 inclusive. For example, 0, 50 and 1000
                // pass, while 30 and 1001 are rejected. The throw is caught just below, so a
                // rejected value only prints the message and returns.
                if ((level > 1000 || level < 50) && level != 0)
                    throw new Exception("Value is not in the range(0,50~1000)");
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                return;
            }

            Console.WriteLine("level = {0}", level);
            // The log is cleared first, so the GetLog text printed on failure comes from this
            // SetLEDDAC call.
            mDdp442x.ClearLog();
            int result = mCypressI2c.Open(0);


            if (result < 0)
            {
                Console.WriteLine("I2C Communication FAIL!!!");
                return;
            }

            result = mDdp442x.SetLEDDAC(level);
            if (result < 0)
            {
                Console.WriteLine(mDdp442x.GetLog());
                mCypressI2c.Close();
                return;
            }

            result = mCypressI2c.Close();
            if (result < 0)
            {
                Console.WriteLine("I2C Communication FAIL!!!");
            }
        }
    }


    class Program
    {
        static void Main(string[] args)
        {

            Console.WriteLine("hello");
            ProjectorController projectorController = new ProjectorController();

            // Besides querying busy state, this powers the projector on and waits for the ASIC
            // before the command loop starts.
            projectorController.ReadI2C(); 
            Console.WriteLine("OK");
            while (true)
            {
                
                string rx = Console.In.ReadLine();
                // ReadLine returns null at end of input, which ends the program.
                if (rx == null)
                    return;
                Console.WriteLine("RX: " + rx);

                // Commands must match exactly, including case and with no surrounding spaces.
                switch (rx)
                {
                    case "PROJECTORON":
                        projectorController.ProjectorOn(true);
                        break;
                    case "PROJECTOROFF":
                        projectorController.ProjectorOn(false);
                        break;
                    case "LEDON":
                        projectorController.LedOn(true);
                        break;
                    case "LEDOFF":
                        projectorController.LedOn(false);
                        break;
                    default:

                        Console.WriteLine(rx);
                        if (rx.StartsWith("BRIGHTNESS")) {
                            
                            int value;
                            // Substring(10) skips the ten-character "BRIGHTNESS" prefix.
                            // "BRIGHTNESS500" gives 500, and "BRIGHTNESS 500" also parses because
                            // int.TryParse allows surrounding whitespace by default. A bare
                            // "BRIGHTNESS" leaves an empty string, which fails to parse.
                            if (!int.TryParse(rx.Substring(10), out value))
                            {
                                Console.WriteLine("Invalid brightness value");
                                break;
                            }
                            Console.WriteLine(value);
                            projectorController.SetLEDIntensity(value);

                        }
                        break;
                }

                // Printed after every input line, including unrecognised commands and failed
                // operations.
                Console.WriteLine("OK");

            }

            

        }
    }
}
