/*
 * Plain data holder describing one print job: id, document count, name and author.
 */
namespace TELRIVIA.MLV5.Common.Component
{
	internal class PrintJob
	{
		
		public int JobId { get; set; }
		
		public int DocumentCount { get; set; }
		
		public string DocumentName { get; set; }

		public string Author { get; set; }
	}
}
