/*
 * Reads text commands from standard input one line at a time and turns them into projector power,
 * LED on/off and LED current calls on a ProjectorController. Before the loop starts, it powers the
 * projector on and switches the LEDs off. It prints "OK" after every line it handles, including
 * lines it does not recognise, and it exits when the input stream ends.
 */
using System;
using Ddp343xLibrary;


namespace ConsoleApp1
{
    class Program
    {
        static void Main(string[] args)
        {
     
            ProjectorController controller = new ProjectorController();
            controller.ProjectorOn(true);
            controller.LedOn(false);

            System.Console.WriteLine("OK");

            while (true)
            {


                string line = System.Console.In.ReadLine();
                // ReadLine returns null only at end of input, so this is the program's only normal
                // exit.
                if (line == null)
                    return;
                System.Console.WriteLine("RX: " + line);
                switch (line)
                {
                    case "PROJECTORON":
                        controller.ProjectorOn(true);
                        break;
                    case "PROJECTOROFF":
                        controller.ProjectorOn(false);
                        break;
                    case "LEDON":
                        controller.LedOn(true);
                        break;

                    case "LEDOFF":
                        controller.LedOn(false);
                        break;

                    default:
                        {
                            // Every line that matches no exact command is echoed a second time,
                            // whether or not it is a brightness command.
                            System.Console.WriteLine(line);
                            if (line.StartsWith("BRIGHTNESS"))
                            {
                                int intensity;
                                // "BRIGHTNESS" is 10 characters, so the rest of the line is
                                // parsed: "BRIGHTNESS 120" gives " 120", which int.TryParse
                                // accepts as 120 because leading whitespace is allowed by default.
                                // "BRIGHTNESS" on its own gives an empty string, which fails to
                                // parse.
                                if (!int.TryParse(line.Substring(10), out intensity))
                                {
                                    System.Console.WriteLine("Invalid brightness value");
                                    // This break leaves the switch, not the loop, so "OK" is still
                                    // printed after the error message.
                                    break;
                                }
                                System.Console.WriteLine(intensity);
                                controller.SetLEDIntensity(intensity);
                                
                            }
                            break;
                        }
                }
                System.Console.WriteLine("OK");



            }
        }
    }
}
