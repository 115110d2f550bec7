/*
 * Holds the configuration properties and backing fields of a print component controller. Each
 * property reads or writes a private field or a base-class member while holding m_oLock, with the
 * thread culture switched through m_oCultureController. Setters check ranges, encoded byte
 * lengths, alphanumeric content and allowed enum members, and throw ArgumentOutOfRangeException or
 * ArgumentException on a bad value. Setting, Protocol, Timeout, CloudAuthSettings and
 * CloudAuthProxy refuse a different value while m_oCommunication is non-null, and a change to
 * Setting, Timeout or either cloud string clears m_bCloudAuthSuccess. Changing LayoutFile or
 * PrnData drops the cached print data list, and the fields also hold connection parameters,
 * logging state and the asynchronous output queue.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Management;
using TELRIVIA.MLComponent;
using TELRIVIA.MLV5.Common.CloudPrinter;
using TELRIVIA.MLV5.Common.Data;
using TELRIVIA.MLV5.Common.Print;
using TELRIVIA.MLV5.Common.Printer;

namespace TELRIVIA.MLV5.Common.Component
{
	internal partial class ComponentController : ComponentControllerBase
	{
		#region Event

		public event OutputStatusDelegate OutputStatus;
		public event ExOutputStatusDelegate ExOutputStatus;
		public event SendDataStatusDelegate SendDataStatus;
		public event RecvStatusDelegate RecvStatus;
		public event CutStatusDelegate CutStatus;
		public event CancelStatusDelegate CancelStatus;

		#endregion

		/// <summary>
		/// Every property in this class except IsPortOpened, CurrentSettingDrivername,
		/// HasPrintHistoryHandler, PrintHistoryHandler, CloudAPIResult and Version dereferences
		/// this controller, so it must be assigned before any of those properties is touched.
		/// </summary>
		protected CultureController			m_oCultureController;

		//プロパティ //////////////////////////////////
		public string Setting
		{
			get
			{
				// Every locked property here has the same shape: take m_oLock, switch the culture,
				// do the work, and in finally restore the culture only when the switch returned
				// true. A getter that returns or a setter that throws still leaves the thread's
				// culture as it was.
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return this.ConvertNullString(this.m_sSetting);
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// While a communication object exists the setting is frozen. A different
						// value throws InvalidOperationException before anything is stored, but
						// reassigning the current value passes and changes nothing.
						if (this.m_oCommunication != null && this.m_sSetting != value)
						{
							throw new System.InvalidOperationException("The communication parameter cannot be changed when the port is opened.");
						}
						string sOldValue = this.m_sSetting;
						this.m_sSetting = this.ConvertNullString(value);
						// Only a real change clears m_bCloudAuthSuccess, so a previous successful
						// cloud authentication no longer counts once the communication setting
						// differs.
						if (!this.m_sSetting.Equals(sOldValue))
						{
							this.m_bCloudAuthSuccess											= false;
						}
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		public Protocols Protocol
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return this.m_eProtocol;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// The open-port check runs before enum validation, so with a port open any
						// different value, valid or not, is reported as InvalidOperationException.
						if (this.m_oCommunication != null && this.m_eProtocol != value)
						{
							throw new System.InvalidOperationException("The value of Protocol property cannot be changed when the port is opened.");
						}
						// Only Status3 and Status4 are accepted. Any other enum member, or an
						// integer cast to the enum, throws.
						if (value != Protocols.Status3 && value != Protocols.Status4)
						{
							throw new System.ArgumentOutOfRangeException("Protocol", "The value of Protocol property is invalid.");
						}
						this.m_eProtocol									= value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		public int Timeout
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return this.m_nTimeout;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Checks run in order: open port, then range, then store. Example with
						// Timeout 30 and a port open: setting 0 throws InvalidOperationException,
						// not the range error. With the port closed, 61 throws
						// ArgumentOutOfRangeException and leaves 30 in place.
						if (this.m_oCommunication != null && this.m_nTimeout != value)
						{
							throw new System.InvalidOperationException("The value of Timeout property cannot be changed when the port is opened.");
						}
						if (value < 1 || 60 < value)
						{
							throw new System.ArgumentOutOfRangeException("Timeout", "The value of Timeout property is invalid. This property must be within the range from 1 to 60.");
						}
						// Example: changing 30 to 45 clears m_bCloudAuthSuccess before storing 45.
						// Setting 30 again keeps the flag.
						if (m_nTimeout != value)
						{
							m_bCloudAuthSuccess								= false;
						}
						this.m_nTimeout										= value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		public bool ExOutputAckCheck
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return this.m_bExOutputAckCheck;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// No validation and no open-port check; the flag can be changed at any
						// time.
						this.m_bExOutputAckCheck							= value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		public int StatusID
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return this.m_nStatusID;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// StatusID has no open-port check, so it can change while connected; only
						// the 0 to 99 bounds are enforced, inclusive at both ends.
						if (value < 0 || 99 < value)
						{
							throw new System.ArgumentOutOfRangeException("StatusID", "The value of StatusID property is invalid. This property must be within the range from 0 to 99.");
						}
						this.m_nStatusID = value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		//JobName
		public string JobName
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return ConvertNullString(this.m_sJobName);
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Null or empty skips the length check. The limit counts encoded bytes
						// from m_oMLEncoding.Encoding, not characters: 16 one-byte characters
						// pass, a 17th throws, and characters the encoding writes in several bytes
						// use the limit up faster.
						if (!String.IsNullOrEmpty(value))
						{
							int nByteCount = this.m_oMLEncoding.Encoding.GetByteCount(value);
							if (nByteCount > 16)
							{
								throw new ArgumentException("The value of JobName property is invalid. The length of this property must be within 16 bytes.", "JobName");
							}
						}
						this.m_sJobName = this.ConvertNullString(value);
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		public override string LayoutFile
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Reads through to the base class; this override adds only the lock and
						// the culture switch.
						return base.LayoutFile;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}

			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// The base setter runs first, so if it throws, the print data and its
						// split list are left as they were.
						base.LayoutFile = value;
						// After a new layout is accepted, print data and the split list assigned
						// for the earlier layout are discarded, so the caller must supply print
						// data again.
						this.m_sPrnData = String.Empty;
						this.m_oPrnDataArray = null;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		public override string PrnData
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return base.PrnData;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}

			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						base.PrnData = value;
						// The split list in m_oPrnDataArray is dropped whenever new print data is
						// stored, so it never stays paired with older data.
						this.m_oPrnDataArray = null;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}

		public PrnDataTypes PrnDataType
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return this.m_ePrnDataType;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Only Tsv, Csv and Prn are accepted. Undefined enum values cast from
						// integers throw.
						if (value != PrnDataTypes.Tsv && value != PrnDataTypes.Csv && value != PrnDataTypes.Prn)
						{
							throw new System.ArgumentOutOfRangeException("PrnDataType", "The value of PrnDataType property is invalid.");
						}
						this.m_ePrnDataType = value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		public string Darkness
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return ConvertNullString(this.m_sDarkness);
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						const string SYSTEM_SET = "S";
						// Null, empty and the literal "S" are stored without checks. Anything else
						// is split on commas into at most two parts, and each part must be
						// non-empty and pass IsNumericAlpha.
						if (!String.IsNullOrEmpty(value) && value != SYSTEM_SET)
						{
							string[] arrayDarkness = value.Split(new char[] { ',' });
							// Examples: "1,2,3" has three parts and throws
							// ArgumentOutOfRangeException; "5," has an empty second part and
							// throws ArgumentException; "5" and "5,A" pass if IsNumericAlpha
							// accepts each part.
							if (arrayDarkness.Length > 2)
							{
								throw new System.ArgumentOutOfRangeException("Darkness", "The value of Darkness property is invalid.");
							}
							// Split on a non-empty string always yields at least one element, so
							// the first part is always checked.
							if (arrayDarkness.Length >= 1)
							{
								if (String.IsNullOrEmpty(arrayDarkness[0]) || !this.m_oMLEncoding.IsNumericAlpha(arrayDarkness[0]))
								{
									throw new ArgumentException("The value of Darkness property is invalid. This property must be alphanumeric.", "Darkness");
								}
							}
							if (arrayDarkness.Length >= 2)
							{
								if (String.IsNullOrEmpty(arrayDarkness[1]) || !this.m_oMLEncoding.IsNumericAlpha(arrayDarkness[1]))
								{
									throw new ArgumentException("The value of Darkness property is invalid. This property must be alphanumeric.", "Darkness");
								}
							}
						}
						this.m_sDarkness = this.ConvertNullString(value);
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		public string Speed
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return ConvertNullString(this.m_sSpeed);
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						const string SYSTEM_SET = "S";
						// "S", null and empty bypass both checks. Otherwise the value is limited
						// to two encoded bytes and must pass IsNumericAlpha: "10" fits, "100" is
						// three bytes and throws ArgumentOutOfRangeException.
						if (!String.IsNullOrEmpty(value) && value != SYSTEM_SET)
						{

							if (this.m_oMLEncoding.Encoding.GetByteCount(value) > 2)
							{
								throw new System.ArgumentOutOfRangeException("Speed", "The value of Speed property is invalid. The length of this property must be within 2 bytes.");
							}
							if (!this.m_oMLEncoding.IsNumericAlpha(value))
							{
								throw new ArgumentException("The value of Speed property is invalid. This property must be alphanumeric.", "Speed");
							}
						}
						this.m_sSpeed = this.ConvertNullString(value);
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		public string Offset
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						string strOffsetX = "";
						// Stored values above 5000 are the marker the setter writes for "S"
						// (9999.0), so they come back as "S". Other values use the format
						// "0.####": up to four decimals, trailing zeros dropped, so 1.5 gives
						// "1.5" and -2.0 gives "-2".
						if (this.m_nOffsetX > 5000.0)
						{
							strOffsetX = "S";
						}
						else
						{
							strOffsetX = this.m_nOffsetX.ToString("0.####");
						}
						string strOffsetY = "";
						if (this.m_nOffsetY > 5000.0)
						{
							strOffsetY = "S";
						}
						else
						{
							strOffsetY = this.m_nOffsetY.ToString("0.####");
						}
						// The result is always the two parts joined by one comma, e.g. "1.5,S",
						// which the setter accepts back unchanged.
						return strOffsetX + "," + strOffsetY;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// A value without a comma fails here, before splitting. All failures in
						// this setter throw ArgumentOutOfRangeException with the same message,
						// even for text that is not a number.
						if (String.IsNullOrEmpty(value) || value.IndexOf(',') == -1)
						{
							throw new System.ArgumentOutOfRangeException("Offset", "The value of Offset property is invalid. This property must be within the range from -99.9 to 99.9.");
						}
						string[] sArrayOffset = value.Split(new char[] { ',' });
						// Exactly two parts are required, so "1,2,3" is rejected while "1,"
						// reaches the loop and fails there because its empty second part does not
						// parse.
						if (sArrayOffset.Length != 2)
						{
							throw new System.ArgumentOutOfRangeException("Offset", "The value of Offset property is invalid. This property must be within the range from -99.9 to 99.9.");
						}
						double[] nArrayOffset = new double[2];
						for (int i = 0; i < 2; i++)
						{
							// Each part is trimmed, so " 1.5 , S " is read as "1.5" and "S".
							string sTempOffset	= sArrayOffset[i].Trim();
							if (sTempOffset == "S")
							{
								// 9999.0 lies outside the numeric range the setter accepts, so it
								// can only come from "S", and the getter turns anything above 5000
								// back into "S".
								nArrayOffset[i]									= 9999.0;
							}
							else
							{
								// Parsing runs inside the culture switch, so the decimal separator
								// expected is that of the culture in effect there; the getter
								// formats under the same switch, which keeps the two sides
								// consistent.
								if (!Double.TryParse(sTempOffset, out nArrayOffset[i]))
								{
									throw new System.ArgumentOutOfRangeException("Offset", "The value of Offset property is invalid. This property must be within the range from -99.9 to 99.9.");
								}
								// The bounds are inclusive: -99.9 and 99.9 pass, 100 and -100
								// throw.
								if (nArrayOffset[i] < -99.9 || 99.9 < nArrayOffset[i])
								{
									throw new System.ArgumentOutOfRangeException("Offset", "The value of Offset property is invalid. This property must be within the range from -99.9 to 99.9.");
								}
							}
						}
						// Both parts are parsed and checked before either field is written, so a
						// bad second part leaves both offsets unchanged.
						this.m_nOffsetX										= nArrayOffset[0];
						this.m_nOffsetY										= nArrayOffset[1];
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		//MultiCut
		public int MultiCut
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return this.m_nMultiCut;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Inclusive range -2 to 9999; for example -3 or 10000 throws and the
						// previous value stays.
						if (value < -2 || 9999 < value)
						{
							throw new System.ArgumentOutOfRangeException("MultiCut", "The value of MultiCut property is invalid. This property must be within the range from -2 to 9999.");
						}
						this.m_nMultiCut = value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		//SortMark
		public bool SortMark
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return this.m_bSortMark;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Stored without checks. Siwake reads and writes this same value through
						// the SortMark property.
						this.m_bSortMark									= value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		//EjectCut
		public bool EjectCut
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return this.m_bEjectCut;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						this.m_bEjectCut									= value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		//HeaderTailSetting
		public override bool HeaderTailSetting
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return base.HeaderTailSetting;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Delegates to the base member; any validation lives there, and this
						// override adds only locking and the culture switch.
						base.HeaderTailSetting								= value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		//HeaderFile
		public string HeaderFile
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						string sFilename = "";
						// A non-zero result from GetHeaderLayoutFile, whatever its cause, yields
						// an empty string, so callers cannot tell a failure from an empty name.
						// The property is read-only.
						if (this.GetHeaderLayoutFile(ref sFilename) == 0)
						{
							return sFilename;
						}
						return String.Empty;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		//TailFile
		public string TailFile
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						string sFilename = "";
						// Same rule as HeaderFile: the name is returned only when
						// GetTailLayoutFile returns 0, otherwise an empty string.
						if (this.GetTailLayoutFile(ref sFilename) == 0)
						{
							return sFilename;
						}
						return String.Empty;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		//Formoverlay
		public FormoverlayTypes Formoverlay
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return this.m_eFormoverlay;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Only these four members are accepted; an integer cast to the enum that
						// matches none of them throws.
						if (value != FormoverlayTypes.None && value != FormoverlayTypes.Save && value != FormoverlayTypes.Load && value != FormoverlayTypes.Auto)
						{
							throw new System.ArgumentOutOfRangeException("Formoverlay", "The value of Formoverlay property is invalid.");
						}
						this.m_eFormoverlay = value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		//LayoutNameCaption
		public override string LayoutNameCaption
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return base.LayoutNameCaption;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Passed straight to the base member under the lock and culture switch; no
						// checks are added here.
						base.LayoutNameCaption								= value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		//TotalQtyCaption
		public override int TotalQtyCaption
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return base.TotalQtyCaption;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						base.TotalQtyCaption								= value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		//TaxRate
		public override string TaxRate
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return base.TaxRate;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						base.TaxRate										= value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		//Version
		internal virtual string Version
		{
			get
			{
				// Returns an empty string here and is virtual, so a derived controller can supply
				// a real value. It takes no lock and does not switch the culture.
				return String.Empty;
			}
		}

		public int OutBufferCount
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						int nCount = 0;
						// The queue's own lock is taken inside m_oLock, so code that holds both
						// must take them in this order. It is held only to read Count and
						// m_bAsyncRun together.
						lock (this.m_oOutQueue)
						{
							nCount = this.m_oOutQueue.Count;
							// A job being processed is no longer in the queue but is counted as
							// one more: three queued items with m_bAsyncRun set report 4.
							if (this.m_bAsyncRun)
							{
								nCount++;
							}
						}
						return nCount;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		public OutCutTypes OutCut
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return this.m_eOutCut;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Only Off, On and None pass; any other value, including an integer cast
						// to the enum, throws ArgumentOutOfRangeException.
						if (value != OutCutTypes.Off && value != OutCutTypes.On && value != OutCutTypes.None)
						{
							throw new System.ArgumentOutOfRangeException("OutCut", "The value of OutCut property is invalid.");
						}
						this.m_eOutCut = value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		public bool Siwake
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Forwards to SortMark, whose accessor takes m_oLock again on the same
						// thread. That is allowed because C# lock is re-entrant, and the culture
						// switch and restore then nest inside this one.
						return SortMark;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						SortMark = value;
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}
		public string CloudAuthSettings
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return ConvertNullString(this.m_sCloudAuthSettings);
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Like Setting, a different value is refused while connected, and a real
						// change clears m_bCloudAuthSuccess.
						if (m_oCommunication != null && m_sCloudAuthSettings != value)
						{
							throw new System.InvalidOperationException("The cloud authentication settings parameter cannot be changed when the port is opened.");
						}
						string sOldValue = m_sCloudAuthSettings;
						m_sCloudAuthSettings = ConvertNullString(value);
						if (!m_sCloudAuthSettings.Equals(sOldValue))
						{
							m_bCloudAuthSuccess = false;
						}
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}

		public string CloudAPIResult
		{
			get 
			{ 
				// Locks but does not switch the culture; a missing result reads as an empty
				// string, not null.
				lock(m_oLock)
				{
					return (m_oCloudAPIResult == null) ? string.Empty : m_oCloudAPIResult.ToString();
				}
			}
		}

		public string CloudAuthProxy
		{
			get
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						return ConvertNullString(this.m_sCloudAuthProxy);
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
			set
			{
				lock (m_oLock)
				{
					bool blnChange = false;
					try
					{
						blnChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();
						// Same freeze-while-open and clear-on-change rule as CloudAuthSettings,
						// applied to the proxy string.
						if (m_oCommunication != null && m_sCloudAuthProxy != value)
						{
							throw new System.InvalidOperationException("The cloud authentication proxy settings parameter cannot be changed when the port is opened.");
						}
						string sOldValue = m_sCloudAuthProxy;
						m_sCloudAuthProxy = ConvertNullString(value);
						if (!this.m_sCloudAuthProxy.Equals(sOldValue))
						{
							this.m_bCloudAuthSuccess = false;
						}                        
					}
					finally
					{
						if (blnChange)
						{
							m_oCultureController.RestoreCurrentThreadCulture();
						}
					}
				}
			}
		}

		public bool IsPortOpened
		{
			// No lock is taken. A non-null m_oCommunication is the same condition that makes the
			// communication and cloud setters refuse changes.
			get { return m_oCommunication != null; }
		}

		public string CurrentSettingDrivername
		{
			// Returns the raw field without locking or null conversion, so it can be null.
			get { return m_sDrivername; }
		}

		public bool HasPrintHistoryHandler
		{
			get { return this.PrintHistoryHandler != null; }
		}

		public PrintHistoryHandler PrintHistoryHandler
		{
			get;
			set;
		}
		////////////////////////////////////////////////
		#region ComponentFields

		//通信
		private TELRIVIA.MLComponent.Protocols m_eProtocol;
		/// <summary>
		/// Kept between 1 and 60 by the Timeout setter; a change clears m_bCloudAuthSuccess.
		/// </summary>
		private int m_nTimeout;
		//プロパティ
		private bool m_bExOutputAckCheck;
		private int m_nStatusID;
		/// <summary>
		/// Cleared to null by the LayoutFile and PrnData setters whenever either changes.
		/// </summary>
		private List<string> m_oPrnDataArray;
		private TELRIVIA.MLComponent.PrnDataTypes m_ePrnDataType;
		/// <summary>
		/// Holds either a value between -99.9 and 99.9 or 9999.0 for "S"; the Offset getter uses
		/// 5000 as the dividing line.
		/// </summary>
		private double m_nOffsetX;
		private double m_nOffsetY;
		private int m_nMultiCut;
		private bool m_bSortMark;
		private bool m_bEjectCut;
		private TELRIVIA.MLComponent.FormoverlayTypes m_eFormoverlay;
		private TELRIVIA.MLComponent.OutCutTypes m_eOutCut;
		private bool m_bSync;

		//通信
		private Communication m_oCommunication;
		//通信① シリアルポート
		private string m_sPortType;
		private string m_sComPort;
		private int m_nBaudRate;
		private System.IO.Ports.Parity m_eParity;
		private int m_nDataBits;
		private System.IO.Ports.StopBits m_eStopBits;
		//通信② LAN
		private string m_sIpAddress;
		private int m_nLanPort1;
		private int m_nLanPort2;
		//通信③ 指定プリンタ
		private string m_sDrivername;
		//通信④ ファイル
		private string m_sFilename;
		private int m_nFilemode;
		//通信⑤ USB
		private string m_sPID;
		private string m_sSerialNumber;
		//通信⑥ Bluetooth
		private string m_sBluetoothDeviceAddress;
		//通信⑦ Spool
		private string m_sSpoolDocumentName;
		//通信⑧ Cloud Print
		private string m_sCloudAuthSettings;
		private string m_sClpSasAddress;
		private string m_sCloudCompanyId;
		private string m_sCloudLoginId;
		private string m_sCloudPassword;
		private string m_sCloudUserSoftwareName;
		private string m_sCloudUserSoftwareVersion;
		private CloudAPIResult m_oCloudAPIResult;
		private string m_sCloudAuthProxy;
		private string m_sClpName;
		private string m_sClpGroupName;
		private string m_sClpDeviceId;

		/// <summary>
		/// Starts false on each new instance.
		/// </summary>
		private bool m_bIsClpAuthentication = false;

		private MLEncoding m_oMLEncoding;
		private string m_sComponentFolder;
		private MLComponentSettings m_oMLComponentSettings;
		//Log
		private bool m_bIsLog;
		private string m_sLogFile;			//ログファイルを作成するとき
		private System.IO.StreamWriter m_oLogWriter;		//ログファイルを作成しないとき
		//Windwos Font Log
		private bool m_bIsWindowsFontLog;
		private string m_sWindowsFontLogFolder;
		private int m_nWinFontLogDrawingNumOfTimes;
		private WinFontLogHandler m_oWinFontLogHandler;
		//Trace Log
		private bool m_bIsEnablePrintTraceLog;
		private TraceLogHandler m_oTraceLogHandler;
		//非同期印字用
		private bool m_bStop;
		/// <summary>
		/// Guards every locked property above; Siwake relies on it being re-entrant on the same
		/// thread.
		/// </summary>
		private object m_oLock;
		/// <summary>
		/// Read together with m_oOutQueue's count by OutBufferCount, which adds one when this flag
		/// is set.
		/// </summary>
		private bool m_bAsyncRun;
		private System.ComponentModel.BackgroundWorker m_oWorker;
		private Queue<CanParam> m_oCanQueue;
		/// <summary>
		/// Locked on its own inside m_oLock when its count is read.
		/// </summary>
		private Queue<OutParam> m_oOutQueue;
		/// <summary>
		/// 印字スレッド（非同期のみ）
		/// </summary>
		private Thread m_oPrintThread;

		protected PrinterManager m_oPrinterManager;

		protected SasClpController m_oSasClpManager;

		/// <summary>
		/// Built once when the instance is created, so it records the id of the thread that
		/// constructed the controller, not the thread running later calls.
		/// </summary>
		private string m_sThreadId = "Thread-id: " + AppDomain.GetCurrentThreadId() + " ";
		/// <summary>
		/// Starts false and is reset by the Setting, Timeout, CloudAuthSettings and CloudAuthProxy
		/// setters whenever their value changes.
		/// </summary>
		private bool m_bCloudAuthSuccess = false;
		private LicenseInformation m_oLicenseInformation;
		private IComponentException m_oComponentException;
		private EnumMLWatchDividePrintJob m_eMLWatchDividePrintJob;

		#endregion

		/// <summary>
		/// 印字データリスト（印字データから分割された要素数）
		/// </summary>
		private List<string> m_lstPrnDataList = null;
	}
}
