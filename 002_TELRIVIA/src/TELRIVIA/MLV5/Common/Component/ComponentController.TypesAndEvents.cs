/*
 * Declares the private constants, parameter classes and handler delegates that ComponentController
 * uses, and routes progress reports to its public status events. Each report arrives with
 * ProgressPercentage set to one of the Const.Event codes and UserState set to the matching
 * payload. ProgressChanged turns that pair into a call to the OutputStatus, ExOutputStatus,
 * SendDataStatus, RecvStatus, CutStatus or CancelStatus event. The payload type is fixed per code:
 * OutputStatusParam, SendDataStatusParam or RecvStatusParam for those three events, and a boxed
 * int for the ex-output, cut and cancel codes.
 */
using System.ComponentModel;
using System.Data;
using System.Drawing.Text;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TELRIVIA.MLComponent;
using TELRIVIA.MLSoft.Component.Utility;
using TELRIVIA.MLV5.Common.App.Data;
using TELRIVIA.MLV5.Common.Component;
using TELRIVIA.MLV5.Common.Design;
using TELRIVIA.MLV5.Common.File;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Input;
using TELRIVIA.MLV5.Common.Input.Data;
using TELRIVIA.MLV5.Common.Print;
using TELRIVIA.MLV5.Common.Printer;
namespace TELRIVIA.MLV5.Common.Component
{
	internal partial class ComponentController : ComponentControllerBase
	{
		
		/// <summary>
		/// Identifies which operation an OutParam describes; every member has an explicit number,
		/// so reordering the members does not change their values.
		/// </summary>
		private enum MethodTypes
		{
			Output = 0,
			OutputHeader = 1,
			OutputTail = 2,
			ExOutput = 3,
			ExOutputB = 4,
			SendStringData = 5,
			SendRawData = 6,
			GetStatus = 7,
			Cut = 8
		}
		
		private class Const : TELRIVIA.MLComponent.ConstBase
		{
			
			/// <summary>
			/// Event codes carried in ProgressChangedEventArgs.ProgressPercentage instead of a real
			/// percentage; ProgressChanged compares against these, so each code must stay distinct.
			/// </summary>
			public struct Event
			{
				public const int OutputStatus = 1;
				public const int ExOutputStatus = 2;
				public const int SendDataStatus = 3;
				public const int RecvStatus = 4;
				public const int CutStatus = 5;
				public const int CancelStatus = 6;
			}
			
			public struct InputFields
			{
				
				/// <summary>
				/// Input check kinds encoded as strings; the values jump from 5 to 10, so they do
				/// not form a contiguous range.
				/// </summary>
				public struct CheckType
				{
					
					public const string None = "0";
					
					public const string Numeric = "1";

					
					public const string Alpha = "2";
					
					public const string AlphaNumeric = "3";
					
					public const string SingleByte = "4";
					
					public const string MultiByte = "5";
					
					public const string Date = "10";
					
					public const string Hex = "11";
					
					public const string CODE39 = "12";
					
					public const string CODEBER_NW7 = "13";
				}

				
				public struct Clear
				{
					
					public const string Off = "0";
					
					public const string On = "1";
				}
				
				public struct EnableState
				{
					
					public const string Enable = "0";
					
					public const string Disable = "1";
					
					public const string Hidden = "2";
				}
				
				/// <summary>
				/// Delimiter settings as compile-time constants: comma separator, double-quote
				/// character, and both quoting flags off.
				/// </summary>
				public struct Format
				{
					public const char DelimitedChar = ',';
					
					public const char QuotedChar = '"';
					
					public const bool HasFieldsEnclosedInQuotes = false;
					
					public const bool AddQuateMarkAllField = false;
				}
				
				public struct HeaderOrRow
				{
					
					public const string Header = "0";
					
					public const string Row = "1";
				}
				
				public struct IME
				{
					
					public const string Off = "0";
					
					public const string On = "1";
				}
				
				public struct OtherCheckType
				{
					
					public const string None = "0";
					
					public const string CheckDigit = "1";
					
					public const string CheckTable = "2";
					
					public const string PriceRound = "3";
					
					public const string DateRange = "4";
					
					public const string Special = "5";
					
					public const string Condition = "6";
				}
				
				public struct SortCut
				{
					
					public const string Off = "0";
					
					public const string On = "1";
				}
			}


		}

		
		/// <summary>
		/// Static, so the lock object and the cached settings below are shared by every
		/// ComponentController instance in the process.
		/// </summary>
		private static object m_oSyncCommonSettings = new object();
		
		private static CommonSettings m_oCommonSettings = null;
		
		private class CanParam
		{
		}
		
		/// <summary>
		/// Bundles the arguments of one operation: MethodType selects the operation, and the other
		/// properties carry either output parameters or a string or byte command with its input
		/// data type, length and end character.
		/// </summary>
		private class OutParam
		{
			
			public ComponentController.MethodTypes MethodType { get; set; }
			
			public ComponentController.OutputParam OutputParam { get; set; }
			
			public string StringCommand { get; set; }
			
			public byte[] ByteCommand { get; set; }
			
			public int InputDataType { get; set; }
			
			public int Length { get; set; }
			
			public string EndChar { get; set; }
		}
		
		/// <summary>
		/// Carries one print request's output type and parameters in, and its integer result back
		/// out.
		/// </summary>
		private class PrintThreadArgArgument
		{
			
			public ComponentControllerBase.OutputTypes OutputType { get; set; }

			public ComponentController.OutputParam OutputParam { get; set; }

			public int Result { get; set; }
		}

		
		private class OutputParam : OutputParamBase
		{
			
			public PrnDataTypes PrnDataType { get; set; }
			
			public FormoverlayTypes Formoverlay { get; set; }
			
			public OutCutTypes OutCutType { get; set; }
		}
		
		public delegate void CancelStatusDelegate(int Result);
		
		public delegate void CutStatusDelegate(int Result);
		
		public delegate void ExOutputStatusDelegate(int Result);
		
		/// <summary>
		/// Payload for Const.Event.SendDataStatus; InputDataType decides how ProgressChanged turns
		/// InputData into the object handed to the SendDataStatus event.
		/// </summary>
		private class SendDataStatusParam
		{
			
			public int Result { get; set; }

			public int InputDataType { get; set; }

			public byte[] InputData { get; set; }
		}
		
		private class OutputStatusParam
		{
			
			public int StatusID { get; set; }
			
			public string JobName { get; set; }

			public int Result { get; set; }
		}
		
		public delegate void OutputStatusDelegate(int StatusID, string JobName, int Result);
		
		public delegate void RecvStatusDelegate(string Status, int Result);
		
		private class RecvStatusParam
		{
			public string Status { get; set; }

			public int Result { get; set; }
		}
		
		public delegate void SendDataStatusDelegate(int Result, object InputData);
		
		/// <summary>
		/// Dispatches a progress report to one status event: ProgressPercentage selects the event
		/// and UserState supplies its arguments. When the matching event has no subscribers, the
		/// report is dropped, and an unrecognised code is ignored.
		/// </summary>
		private void ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (e.ProgressPercentage == Const.Event.OutputStatus)
			{
				if (this.OutputStatus != null)
				{
					// The as cast yields null for a wrong payload type, and the property access on
					// the next line then throws NullReferenceException.
					ComponentController.OutputStatusParam outputStatusParam = e.UserState as ComponentController.OutputStatusParam;
					this.OutputStatus(outputStatusParam.StatusID, outputStatusParam.JobName, outputStatusParam.Result);
					return;
				}
            } else if (e.ProgressPercentage == Const.Event.ExOutputStatus) {
                if (ExOutputStatus != null) {
                    // UserState must be a boxed int here; any other type makes the unboxing cast
                    // throw InvalidCastException.
                    ExOutputStatus((int) e.UserState);
                    return;
                }
            }
            else if (e.ProgressPercentage == Const.Event.SendDataStatus)
			{
				if (this.SendDataStatus != null)
				{
					ComponentController.SendDataStatusParam sendDataStatusParam = e.UserState as ComponentController.SendDataStatusParam;
					object inputData;
					// Example: InputDataType 0 decodes the bytes into a string with the
					// controller's MLEncoding, and 2 turns them into a hex string via LibString.
					// Any other value, such as 1, passes the byte array through unchanged.
					if (sendDataStatusParam.InputDataType == 0)
					{
						inputData = this.m_oMLEncoding.Encoding.GetString(sendDataStatusParam.InputData);
					}
					else if (sendDataStatusParam.InputDataType == 2)
					{
						inputData = LibString.ToHexStringFromBytes(sendDataStatusParam.InputData);
					}
					else
					{
						inputData = sendDataStatusParam.InputData;
					}
					this.SendDataStatus(sendDataStatusParam.Result, inputData);
					return;
				}
				
            } else if (e.ProgressPercentage == Const.Event.RecvStatus) {
                if (RecvStatus != null) {
                    ComponentController.RecvStatusParam recvStatusParam = e.UserState as ComponentController.RecvStatusParam;
                    this.RecvStatus(recvStatusParam.Status, recvStatusParam.Result);
                    return;
                }
            }
            else if (e.ProgressPercentage == Const.Event.CutStatus) {
                if (CutStatus != null) {
                    this.CutStatus((int) e.UserState);
                    return;
                }
            }
            else if (e.ProgressPercentage == Const.Event.CancelStatus) {
                if (CancelStatus != null) {
                    this.CancelStatus((int) e.UserState);
                }
            }
        }
		
		private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
		}
		
	}
}
