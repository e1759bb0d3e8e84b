/*
 * Holds listener prefix, printer name and copies, with defaults before settings load.
 */
using System.Web;
namespace httpPrintServer
{
	public class settingStruct{
		public string prefString = "http://*:8082/";
		public string PrinterName = "null";
		public short Copies;
	}
}
