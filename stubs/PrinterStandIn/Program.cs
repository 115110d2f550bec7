// Console program of the label-printer stand-in (README, "Stand-ins"), for runs by hand:
//   mono PrinterStandIn.exe [status4] [ack|nak|none|silent|close] [port [status port] | COMn]
// Defaults: Status3, ack, port 1024 (Status4: ports 1024 and 1025, mode none; on COMn: ack).
using System;
using System.Collections.Generic;
using System.Threading;

namespace TELRIVIA.Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            List<string> oArgs = new List<string>(args);
            bool bStatus4 = oArgs.Remove("status4");
            oArgs.Remove("status3");
            PrinterStandIn oPrinter = new PrinterStandIn(bStatus4) { Log = Console.Out };
            string sSerial = oArgs.Find(s => s.StartsWith("COM", StringComparison.Ordinal));
            PrinterStandIn.Modes eMode;
            if (bStatus4 && sSerial == null)
            {
                oPrinter.Mode = PrinterStandIn.Modes.None;
            }
            if (oArgs.Count > 0 && !char.IsDigit(oArgs[0][0]) && Enum.TryParse(oArgs[0], true, out eMode))
            {
                oPrinter.Mode = eMode;
                oArgs.RemoveAt(0);
            }

            if (sSerial != null)
            {
                oPrinter.ServeSerial(sSerial);
                Console.WriteLine("{0} printer on ./{1}, mode {2}", bStatus4 ? "Status4" : "Status3", sSerial, oPrinter.Mode);
            }
            else
            {
                int nPort = oArgs.Count > 0 ? int.Parse(oArgs[0]) : 1024;
                int nStatusPort = oArgs.Count > 1 ? int.Parse(oArgs[1]) : (bStatus4 && oArgs.Count == 0 ? 1025 : -1);
                oPrinter.ListenTcp(nPort, nStatusPort);
                Console.WriteLine("{0} printer on 127.0.0.1:{1}{2}, mode {3}", bStatus4 ? "Status4" : "Status3", oPrinter.CommandPort,
                    nStatusPort >= 0 ? ", status on " + oPrinter.StatusPort : string.Empty, oPrinter.Mode);
            }
            Console.WriteLine("Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
