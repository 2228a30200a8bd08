using System;
using DALTEREL;

namespace DALTEREL.Example
{
    /// <summary>
    /// The library's example: Example PORT TEXT opens the display on PORT, reads its firmware
    /// version, clears it, shows TEXT, reads the text back and closes the port.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: DALTEREL.Example PORT TEXT");
                return 2;
            }

            var display = new LineDisplay();
            display.PortName = args[0];
            display.PortOpen = true;
            Console.WriteLine("PortOpen: " + display.ResultMessage);
            if (!display.PortOpen)
                return 1;

            display.GetFirmwareVersion_A();
            Console.WriteLine("GetFirmwareVersion_A: " + display.ResultMessage + " " + display.Data);
            display.ClearDisplay_A(0, 1);
            Console.WriteLine("ClearDisplay_A: " + display.ResultMessage);
            display.SendText_A(args[1]);
            Console.WriteLine("SendText_A: " + display.ResultMessage);
            display.GetText_A();
            Console.WriteLine("GetText_A: " + display.ResultMessage + " " + display.Data);

            display.PortOpen = false;
            return 0;
        }
    }
}
