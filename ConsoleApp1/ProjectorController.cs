/*
 * Drives a DDP343x projector through a driver object that is built over Cypress I2C, SPI and GPIO
 * port objects created in the constructor. Each public operation clears the driver log, opens port
 * 0 of the bus it needs, makes one driver call and then closes the port. Power switching uses
 * GPIO, while LED on/off and LED current use I2C. Negative return codes signal failure, and
 * errorState turns them into readable status names.
 */
using System;
using Ddp343xLibrary;


namespace ConsoleApp1
{
    public class ProjectorController
    {
        private CypressLibrary.CypressI2c mCypressI2c;
        private CypressLibrary.CypressSpi mCypressSpi;
        private CypressLibrary.CypressGpio mCypressGpio;

        public ProjectorController()
        {
            mPADType = PAD_Type.CANT_DETECT_PAD_TYPE;
            _mLightSensor_Type = LightSensor_Type.NONE;
            mCypressI2c = new CypressLibrary.CypressI2c();
            mCypressSpi = new CypressLibrary.CypressSpi();
            mCypressGpio = new CypressLibrary.CypressGpio();
                                                           
            // The driver receives these same port instances, so the Open and Close calls made here
            // on the fields act on the ports the driver talks through.
            mDdp343x = new Ddp343xLibrary.Ddp343x(mCypressI2c, mCypressSpi, mCypressGpio);
            System.Console.WriteLine("inited new member");
        }

        private Ddp343xLibrary.Ddp343x mDdp343x;
        private PAD_Type mPADType;

        private LightSensor_Type _mLightSensor_Type;
        public LightSensor_Type mLightSensor_Type
        {
            get { return _mLightSensor_Type; }
            set { _mLightSensor_Type = value; }
        }

        /// <summary>
        /// Status codes arrive negative and are negated before the lookup, so a return of -3 prints
        /// the name of the CY_RETURN_STATUS member with value 3. If no member has that value,
        /// GetName returns null and the output is just "()".
        /// </summary>
        private string errorState(int ret) {
            return $"({Enum.GetName(typeof(CypressLibrary.Cypress.CY_RETURN_STATUS), -ret)})"; 
        }

        /// <summary>
        /// Reads the PAD chip ID and records the PAD type. When openI2c is false, the caller must
        /// already hold I2C port 0 open, and this method neither opens nor closes it.
        /// </summary>
        private void GetPad300xChipId(bool openI2c = true)    //3000~3004 ==> D3h, 3005 ==> E3h
        {
            byte chipId = 0;
            // The type is reset first, so an open or read failure leaves it at
            // CANT_DETECT_PAD_TYPE rather than at a stale value.
            mPADType = PAD_Type.CANT_DETECT_PAD_TYPE;
            System.Console.WriteLine("PADType : " + Enum.GetName(typeof(PAD_Type), mPADType));
            mDdp343x.ClearLog();
           
            if (openI2c)
            {
                int ret = mCypressI2c.Open(0);
                
                if (ret < 0)
                {
                    System.Console.WriteLine("I2C OPEN FAIL!!!\n" + errorState(ret));
                    return;
                }
            }

            int status = mDdp343x.GetPADId(out chipId);

            if (status < 0)
            {
                System.Console.WriteLine("I2C GetPad300xChipId FAIL!!!\n" + errorState(status));
                System.Console.WriteLine(mDdp343x.GetLog());
                return;
            }

            if (chipId == 0xD3)
            {
                mPADType = PAD_Type.PAD3000;
            }
            else if (chipId == 0xE3)
            {
                mPADType = PAD_Type.PAD3005;
            }
            else
            {
                mPADType = PAD_Type.CANT_DETECT_PAD_TYPE;
            }
            System.Console.WriteLine("PADType : " + Enum.GetName(typeof(PAD_Type), mPADType));
            System.Console.WriteLine(mDdp343x.GetLog());

            if (openI2c)
            {
                int ret = mCypressI2c.Close();
                
                if (ret < 0)
                {
                    System.Console.WriteLine("I2C CLOSE FAIL!!!\n"+ errorState(ret));
                    return ;
                }                                                                                               
                
            }
        }

        public void LedOn(bool enabled) {
            
            mDdp343x.ClearLog();

            int ret = mCypressI2c.Open(0);

            if (ret < 0) {
                System.Console.WriteLine("open I2C erro");
                return;
            }

            // The single flag is passed as all three arguments, so the three LED outputs are
            // switched together.
            ret = mDdp343x.SetLedOnOff(enabled, enabled, enabled);

            if (ret < 0) {
                System.Console.WriteLine("led open faile");
            }

            
            ret = mCypressI2c.Close();
        }

        //blocking!
        public void ProjectorOn(bool enabled)
        {
            int ret;

            mDdp343x.ClearLog();

            ret = mCypressGpio.Open(0);

            if (ret < 0)
            {
                System.Console.WriteLine("GPIO OPEN FAIL!!!\n" + errorState(ret));
                return;
            }

            // The timestamp is taken before the driver call, so the reported ready time covers the
            // switch call plus the fixed 600 ms sleep.
            DateTime currentTime = System.DateTime.Now;

            ret = mDdp343x.SetProjectorOnOff(enabled);

            if (ret < 0)
            {
                System.Console.WriteLine("GPIO SetProjector ON FAIL!!!\n" + errorState(ret));
                // GPIO is closed on this failure path as well, so the next call can open it again.
                mCypressGpio.Close();
                return;
            }

            // This fixed wait is what makes the method block the caller for at least 600 ms.
            System.Threading.Thread.Sleep(600);

            DateTime processingTime = System.DateTime.Now;
            string processingTimeSpan = (processingTime - currentTime).TotalMilliseconds.ToString();

            System.Console.WriteLine("Ready time: " + processingTimeSpan + " ms");
            ret = mCypressGpio.Close();

            System.Console.WriteLine("System is ready !");
        }
        public void SetLEDIntensity(int current) {
            int ret = mCypressI2c.Open(0);

            if (ret < 0) {
                System.Console.WriteLine("open port fail");
                return;
            }

            // The value is not range-checked here; Program passes in any integer it parses, and
            // the same value goes to all three outputs.
            ret = mDdp343x.SetLedCurrent(current, current, current);

            if (ret < 0) {
                System.Console.WriteLine("set Intensity fail");
            }

            ret = mCypressI2c.Close();

            if (ret < 0) {
                System.Console.WriteLine("close port fail");
            }
        }
        public enum LightSensor_Type {
            TSL25715,
            TSL2561,
            NONE
        };

        private enum PAD_Type {
            PAD3000,
            PAD3005,
            CANT_DETECT_PAD_TYPE
        };
    }
}
