/*
 * Plain data holder for a printer's device, pause and detail status plus its print jobs.
 */
using System.Collections.Generic;
namespace TELRIVIA.MLV5.Common.Component
{
	internal class PrinterDetails
	{
		
		public int DeviceStatus { get; set; }
		
		public int PauseStatus { get; set; }
		
		public string DetailStatus { get; set; }
		
		public List<PrintJob> PrintJobs { get; set; }
	}
}
