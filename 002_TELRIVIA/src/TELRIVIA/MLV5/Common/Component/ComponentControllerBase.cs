/*
 * Holds the state and helpers shared by the component controllers. These are validated layout,
 * print data, caption and tax rate properties, a cached layout loader, resource-based loading of
 * common settings and printer managers, and writers that turn delimited print data into print-file
 * records in a memory-mapped file. GetLayoutFile caches the parsed layout by full path and last
 * write time, and IsColorPrinter and IsMLV5Layout read through that cache. CreatePrintFile opens
 * one view stream, parses the layout's input fields, then calls WritePrintFile for each data row.
 * WritePrintFile splits the row by data type, builds a quoted CSV record and adds its print
 * quantity to the running total. The ComponentType given to the constructor decides the static
 * printer-manager setup and how an empty print quantity is written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using TELRIVIA.MLComponent;
using TELRIVIA.MLSoft.Component.Utility;
using TELRIVIA.MLV5.Common.App.Data;
using TELRIVIA.MLV5.Common.Component;
using TELRIVIA.MLV5.Common.Design;
using TELRIVIA.MLV5.Common.File;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Input;
using TELRIVIA.MLV5.Common.Print;
using TELRIVIA.MLV5.Common.Printer;
using EnumComponentType = TELRIVIA.MLComponent.EnumComponentType;
namespace TELRIVIA.MLV5.Common.Component
{
	[System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.Guid("47D27CDD-3F13-45CC-B4BB-5F36543BA004")]
	internal abstract class ComponentControllerBase
	{
        private class Const : ConstBase
        {
        }
		
		protected enum PrnDataTypesBase
		{
			Tsv,
			Csv,
			Prn
		}
		
		protected enum OutputTypes
		{
			Layout,
			Header,
			Tail
		}
		
		protected bool m_bHeaderTailSetting;
		
		protected string m_sLayoutNameCaption = string.Empty;

		protected int m_nTotalQtyCaption;
		
		protected string m_sOpenLayout;

		/// <summary>
		/// Cached layout parsed by GetLayoutFile; it is valid only together with m_sOpenLayout and
		/// m_dtWriteTime, which GetLayoutFile sets and clears as a group.
		/// </summary>
		protected MLFile m_oLayoutFile;
		
		protected DateTime? m_dtWriteTime;
		
		/// <summary>
		/// Replaced with a new empty array on every GetLayoutFile cache miss, even when the reload
		/// then fails.
		/// </summary>
		protected ArrayOfMLFileInfo m_oGlobalHeadTailFileInfos;
		
		protected ArrayOfMLFileInfo m_oGlobalTableFileInfos;
		
		protected ArrayOfMLFileInfo m_oGlobalCheckTableFileInfos;
		
		protected string m_sPrnData = string.Empty;
		
		protected string m_sLayoutFile = string.Empty;
		
		protected string m_sTaxRate = string.Empty;
		
		/// <summary>
		/// Fixed at construction; it drives LoadPrinterManager's static setup and WritePrintFile's
		/// handling of an empty print quantity.
		/// </summary>
		private readonly EnumComponentType m_eComponentType = EnumComponentType.MLComponent;
		
		public ComponentControllerBase(EnumComponentType ComponentType)
		{
			this.m_eComponentType = ComponentType;
		}
		
		public virtual string LayoutFile
		{
			get
			{
				return this.ConvertNullString(this.m_sLayoutFile);
			}
			set
			{
				// Assigning the current value returns before validation, so setting an empty
				// string while the field is still empty does not throw. Setting null does throw,
				// because null differs from the stored empty string.
				if (this.m_sLayoutFile == value)
				{
					return;
				}
				// Only the .mllayx extension is accepted, compared case-insensitively: Form.MLLAYX
				// passes, while Form.txt or a name with no extension throws ArgumentException.
				if (string.IsNullOrEmpty(value) || Path.GetExtension(value).ToLower() != ".mllayx")
				{
					throw new ArgumentException("The value of LayoutFile property is invalid.", "LayoutFile");
				}
				this.m_sLayoutFile = this.ConvertNullString(value);
            }
        }

        /// <summary>
        /// Stores null as an empty string; no format check is made on the value.
        /// </summary>
        public virtual string PrnData {
            get {
                return ConvertNullString(m_sPrnData);
            }
            set {
                if (m_sPrnData == value) {
                    return;
                }
                this.m_sPrnData = ConvertNullString(value);
            }
        }
		
		public virtual bool HeaderTailSetting
		{
			get
			{
				return this.m_bHeaderTailSetting;
			}
			set
			{
				if (this.m_bHeaderTailSetting == value)
				{
					return;
				}
				this.m_bHeaderTailSetting = value;
			}
		}
		
		public virtual string LayoutNameCaption
		{
			get
			{
				return this.ConvertNullString(this.m_sLayoutNameCaption);
			}
			set
			{
				if (this.m_sLayoutNameCaption == value)
				{
					return;
				}
				this.m_sLayoutNameCaption = this.ConvertNullString(value);
            }
        }

        public virtual int TotalQtyCaption {
            get {
                return this.m_nTotalQtyCaption;
            }
            set {
                if (this.m_nTotalQtyCaption == value)
                {
                    return;
                }
                // Negative values throw; the field starts at 0 and never becomes negative, so the
                // equality shortcut above cannot let a negative value through.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("TotalQtyCaption", "The value of TotalQtyCaption property is invalid.");
                }
                this.m_nTotalQtyCaption = value;
            }
        }
        
        public virtual string TaxRate
        {
            get
            {
                return ConvertNullString(m_sTaxRate);
            }
            set
            {
                if (this.m_sTaxRate == value)
                {
                    return;
                }
                // Null or empty clears the rates without any checks.
                if (!string.IsNullOrEmpty(value))
                {
                    string[] array = value.Split(new char[]
                    {
                        ','
                    });
                    // At most 20 comma-separated rates are allowed, so 20 commas already fail.
                    // Empty entries, such as the middle one in 8,,10, skip the checks below but
                    // still count towards the 20.
                    if (array.Length > 20)
                    {
                        throw new ArgumentOutOfRangeException("TaxRate", "The value of TaxRate property is invalid.");
                    }
                    for (int i = 0; i < array.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(array[i]))
                        {
                            decimal dTaxRate = 0m;
                            // An entry is rejected if its SpanIncluding result over digits and '.'
                            // differs from the entry itself, so signs, spaces and letters fail.
                            string text = LibString.SpanIncluding(array[i], "0123456789.");
                            if (array[i] != text)
                            {
                                throw new ArgumentOutOfRangeException("TaxRate", "The value of TaxRate property is invalid. This property must be within the range from 0 to 99.9.");
                            }
                            int nDotIndex = text.IndexOf(".");
                            // Only one digit may follow the first dot. For example, 8.5 passes,
                            // but 8.25 fails because 4 - (1 + 1) = 2 digits follow the dot at
                            // index 1.
                            if (nDotIndex > -1 && text.Length - (nDotIndex + 1) > 1)
                            {
                                throw new ArgumentOutOfRangeException("TaxRate", "The value of TaxRate property is invalid. This property must be within the range from 0 to 99.9.");
                            }
                            if (!decimal.TryParse(text, out dTaxRate))
                            {
                                throw new ArgumentOutOfRangeException("TaxRate", "The value of TaxRate property is invalid. This property must be within the range from 0 to 99.9.");
                            }
                            // The two decimal constructors give 0.0 and 99.9 (integer 999 with
                            // scale 1); 100 parses but fails this range check.
                            if (dTaxRate < new decimal(0, 0, 0, false, 1) || dTaxRate > new decimal(999, 0, 0, false, 1))
                            {
                                throw new ArgumentOutOfRangeException("TaxRate", "The value of TaxRate property is invalid. This property must be within the range from 0 to 99.9.");
                            }
                        }
                    }
                }
                this.m_sTaxRate = this.ConvertNullString(value);
			}
		}
		
		/// <summary>
		/// Parsed print quantity of the latest row handled by WritePrintFile, recorded before an
		/// empty quantity is substituted.
		/// </summary>
		public int? LastPrintQty { get; protected set; }
		
		public Exception LastError { get; protected set; }
		
		public DateTime? LastPrintedSystemDateTime { get; protected set; }
		
		public DateTime? LastPrintedBaseDateTime { get; protected set; }
		
		/// <summary>
		/// Reset by each CreatePrintFile call; it gets one entry per row that WritePrintFile
		/// parses, including rows that are not written.
		/// </summary>
		public List<int> ListDividePrintJobPrintQtys { get; set; }
		
		public List<DividePrintJobFilePrintData> ListDividePrintJobFilePrintData { get; set; }
		
		protected EnumComponentType ComponentType
		{
			get
			{
				return this.m_eComponentType;
			}
		}
		
		/// <summary>
		/// Returns false when no layout is set or GetLayoutFile returns null; otherwise it reads
		/// the device type from the cached layout's design settings.
		/// </summary>
		public virtual bool IsColorPrinter()
		{
			bool result = false;
			if (!string.IsNullOrEmpty(this.LayoutFile))
			{
				MLFile layoutFile = this.GetLayoutFile();
				if (layoutFile != null && layoutFile.DesignSettings.DeviceType == EnumDeviceType.ColorPrinter)
				{
					result = true;
				}
			}
			return result;
		}
		
		public virtual bool IsMLV5Layout()
		{
			bool result = false;
			if (!string.IsNullOrEmpty(this.LayoutFile))
			{
				MLFile layoutFile = this.GetLayoutFile();
				if (layoutFile != null && layoutFile.IsMLV5Layout())
				{
					result = true;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Reads a binary-serialized CommonSettings embedded resource from this assembly, then
		/// applies localized strings from a second, XML resource. Any exception while reading the
		/// settings gives null. A localize resource that fails to load leaves the settings
		/// unlocalized.
		/// </summary>
		protected CommonSettings LoadCommonSettings(string sCommonSettingsPath, string sLocalizeSettingsPath)
		{
			CommonSettings commonSettings = null;
			try
			{
				using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(sCommonSettingsPath))
				{
					StreamIO streamIO = new StreamIO(manifestResourceStream, typeof(CommonSettings), FileFormat.Binary);
					commonSettings = (streamIO.Deserialize() as CommonSettings);
				}
			}
			catch
			{
				commonSettings = null;
			}
			if (commonSettings != null)
			{
				LocalizeStrings localizeStrings = LoadLocalizeStrings(sLocalizeSettingsPath);
				if (localizeStrings != null)
				{
					commonSettings.Localize(localizeStrings);
				}
			}
			return commonSettings;
		}
		
		/// <summary>
		/// Deserializes LocalizeStrings from an embedded XML resource; any exception gives null.
		/// </summary>
		private LocalizeStrings LoadLocalizeStrings(string sLocalizeSettingsPath)
		{
			LocalizeStrings result = null;
			try
			{
				using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(sLocalizeSettingsPath))
				{
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(LocalizeStrings));
					result = (xmlSerializer.Deserialize(manifestResourceStream) as LocalizeStrings);
				}
			}
			catch
			{
				result = null;
			}
			return result;
		}
		
		/// <summary>
		/// Sets static ManagerBase fields for this component type, then creates and initializes a
		/// PrinterManager; every type except MLWatch also records the executing assembly. An
		/// unsupported type throws NotSupportedException before any manager is made. Exceptions
		/// from construction or Initialize are swallowed and the error text is discarded. The
		/// caller therefore gets null if the constructor threw, and the constructed instance if
		/// Initialize threw.
		/// </summary>
		protected PrinterManager LoadPrinterManager()
		{
			PrinterManager result = null;
			switch (this.ComponentType)
			{
			case EnumComponentType.MLWatch:
				ManagerBase.ComponentType = TELRIVIA.MLV5.Common.Printer.EnumComponentType.MLWatch;
				break;
			case EnumComponentType.MLComponent:
				ManagerBase.ComponentType = TELRIVIA.MLV5.Common.Printer.EnumComponentType.MLComponent;
				ManagerBase.m_oMLComponentAssembly = Assembly.GetExecutingAssembly();
				break;
			case EnumComponentType.MLWebComponent:
				ManagerBase.ComponentType = TELRIVIA.MLV5.Common.Printer.EnumComponentType.MLWebComponent;
				ManagerBase.m_oMLWebComponentAssembly = Assembly.GetExecutingAssembly();
				break;
			case EnumComponentType.MLPreviewComponent:
				ManagerBase.ComponentType = TELRIVIA.MLV5.Common.Printer.EnumComponentType.MLPreviewComponent;
				ManagerBase.m_oMLPreviewComponentAssembly = Assembly.GetExecutingAssembly();
				break;
			default:
				throw new NotSupportedException();
			}
			try
			{
				result = new PrinterManager();
				string errorText;
				result.Initialize(out errorText);
			}
			catch
			{
			}
			return result;
		}
		
		/// <summary>
		/// Returns the cached layout when the full path matches m_sOpenLayout and the file's last
		/// write time equals the stored one; otherwise it clears the cache and reloads. A missing
		/// file, an open or load failure, or a file whose type is not Layout yields null and leaves
		/// the cache empty.
		/// </summary>
		protected MLFile GetLayoutFile()
		{
			string layoutFullPath = GetLayoutFullPath(this.m_sLayoutFile);
			DateTime? dateTime = TELRIVIA.MLV5.Common.File.Library.TryGetLastWriteTime(layoutFullPath);
			// A null stored write time never counts as a hit, so if TryGetLastWriteTime returns
			// null the file is parsed again on every call.
			if (TELRIVIA.MLV5.Common.File.Library.EqualsFilePath(this.m_sOpenLayout, layoutFullPath) && this.m_oLayoutFile != null && this.m_dtWriteTime.HasValue && this.m_dtWriteTime.Equals(dateTime))
			{
				return this.m_oLayoutFile;
			}
			this.m_sOpenLayout = "";
			this.m_oLayoutFile = null;
			this.m_dtWriteTime = null;
			this.m_oGlobalHeadTailFileInfos = new ArrayOfMLFileInfo();
			this.m_oGlobalTableFileInfos = new ArrayOfMLFileInfo();
			this.m_oGlobalCheckTableFileInfos = new ArrayOfMLFileInfo();
			FileStream fileStream = null;
			MLFile result;
			try
			{
				if (!System.IO.File.Exists(layoutFullPath))
				{
					result = null;
				}
				else
				{
					string text;
					fileStream = TELRIVIA.MLV5.Common.File.Library.OpenMLFile(layoutFullPath, EnumOpenMode.Refer, out text);
					if (fileStream == null)
					{
						result = null;
					}
					else
					{
						MLFile mLFile = TELRIVIA.MLV5.Common.File.Library.LoadMLFile(fileStream, out text);
						if (mLFile == null)
						{
							result = null;
						}
						else
						{
							if (mLFile.FileType != EnumMLPFileType.Layout)
							{
								result = null;
							}
							else
							{
								this.m_sOpenLayout = layoutFullPath;
								this.m_oLayoutFile = mLFile;
								this.m_dtWriteTime = dateTime;
								result = mLFile;
							}
						}
					}
				}
			}
			finally
			{
				// The stream is closed on every path, including after a successful load; only the
				// parsed MLFile is cached.
				if (fileStream != null)
				{
					TELRIVIA.MLV5.Common.File.Library.CloseMLFile(fileStream);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Rooted paths are returned unchanged. Relative ones are resolved against the process's
		/// current directory at call time, so the same LayoutFile value can resolve to a different
		/// file if the working directory changes.
		/// </summary>
		protected static string GetLayoutFullPath(string sPath)
		{
			if (string.IsNullOrEmpty(sPath))
			{
				return string.Empty;
			}
			if (Path.IsPathRooted(sPath))
			{
				return sPath;
			}
			string currentDirectory = Directory.GetCurrentDirectory();
			return LibString.GetRootedPathFromBaseFolder(currentDirectory, sPath);
		}
		
		/// <summary>
		/// Writes one print-file record for sPrnData into a view stream over the memory-mapped file
		/// and returns 0 or an error code; nTotalQty receives that row's effective quantity.
		/// </summary>
		protected int CreatePrintFile(ref MemoryMappedFile oMemoryMappedFile, MLFile oLayoutFile, string sPrnData, PrnDataTypesBase ePrnDataType, bool bPrintQtyCheck, out int nTotalQty)
		{
			int result = 0;
			nTotalQty = 0;
			this.ListDividePrintJobPrintQtys = new List<int>();
			try
			{
                PrintFieldInfos printFieldInfos = PrintFieldInfos.Create(oLayoutFile.InputSettings.InputObjects);
                int nHeaderCount;
                int nRowCount;
                TELRIVIA.MLV5.Common.Input.Library.ParseFieldInfos(TELRIVIA.MLV5.Common.Input.Library.CreateInputDataFieldInfos(oLayoutFile.InputSettings.InputObjects), out nHeaderCount, out nRowCount);
                TELRIVIA.MLV5.Common.Input.Data.Input printNumberObject = oLayoutFile.InputSettings.InputObjects.GetPrintNumberObject();
                // Column index of the print-number field; WritePrintFile copies that column's
                // value into the quantity slot.
                int printNumberObjectDataIndex = printFieldInfos.Fields[printNumberObject.ObjectID];
                
                MemoryMappedViewStream oWriter = null;
                try {
                    oWriter = oMemoryMappedFile.CreateViewStream();
                    if (nHeaderCount > 0 && nRowCount == 0)
                    {
                        int nResult = this.WritePrintFile(ref oMemoryMappedFile, ref oWriter, 1, 0, printNumberObjectDataIndex, printFieldInfos, sPrnData, ePrnDataType, bPrintQtyCheck, true, ref nTotalQty);
                        if (nResult != 0)
                        {
                            return nResult;
                        }
                    }
                    else
                    {
                        int nResult = this.WritePrintFile(ref oMemoryMappedFile, ref oWriter, 1, 1, printNumberObjectDataIndex, printFieldInfos, sPrnData, ePrnDataType, bPrintQtyCheck, true, ref nTotalQty);
                        if (nResult != 0)
                        {
                            return nResult;
                        }
                    }
                }
                finally {
                    if (oWriter != null) {
                        // Closing in finally releases the view even when WritePrintFile returns an
                        // error early.
                        oWriter.Close();
                    }
                }
			}
			catch (Exception lastError)
			{
				// Any exception is kept in LastError, logged as a warning and reported as
				// CODE_UNKNOWN_ERROR1.
				this.LastError = lastError;
                EventLog.TryWriteEntry(this.LastError, System.Diagnostics.EventLogEntryType.Warning);
                return Const.Error.CODE_UNKNOWN_ERROR1;
			}
			return result;
		}
		
		/// <summary>
		/// Array form: every element is parsed and counted, but eOutputType limits which elements
		/// are written. Header writes only the first, Tail only the last, and Layout all of them.
		/// Example with three rows and Tail: rows 0 and 1 add to nTotalQty and
		/// ListDividePrintJobPrintQtys, and only row 2 reaches the file. An empty array writes
		/// nothing and returns 0.
		/// </summary>
		protected int CreatePrintFile(ref MemoryMappedFile oMemoryMappedFile, MLFile oLayoutFile, string[] sPrnDataArray, PrnDataTypesBase ePrnDataType, bool bPrintQtyCheck, OutputTypes eOutputType, out int nTotalQty)
		{
			int result = 0;
			nTotalQty = 0;
			this.ListDividePrintJobPrintQtys = new List<int>();
			try
			{
                PrintFieldInfos printFieldInfos = PrintFieldInfos.Create(oLayoutFile.InputSettings.InputObjects);
                int nHeaderCount;
                int nRowCount;
                TELRIVIA.MLV5.Common.Input.Library.ParseFieldInfos(TELRIVIA.MLV5.Common.Input.Library.CreateInputDataFieldInfos(oLayoutFile.InputSettings.InputObjects), out nHeaderCount, out nRowCount);
                TELRIVIA.MLV5.Common.Input.Data.Input printNumberObject = oLayoutFile.InputSettings.InputObjects.GetPrintNumberObject();
                int printNumberObjectDataIndex = printFieldInfos.Fields[printNumberObject.ObjectID];
                
                MemoryMappedViewStream oWriter = null;
                try {
                    oWriter = oMemoryMappedFile.CreateViewStream();
                    for (int i = 0; i < sPrnDataArray.Length; i++)
                    {
                        string text = sPrnDataArray[i];
                        bool bWrite = true;
                        // Unwritten rows still go through WritePrintFile, so an empty quantity in
                        // any of them still fails when bPrintQtyCheck is set.
                        if (eOutputType == OutputTypes.Header && i != 0)
                        {
                            bWrite = false;
                        }
                        else if (eOutputType == OutputTypes.Tail && i != sPrnDataArray.Length - 1)
                        {
                            bWrite = false;
                        }
                        if (nHeaderCount > 0 && nRowCount == 0)
                        {
                            int nResult = this.WritePrintFile(ref oMemoryMappedFile, ref oWriter, 1, 0, printNumberObjectDataIndex, printFieldInfos, text, ePrnDataType, bPrintQtyCheck, bWrite, ref nTotalQty);
                            if (nResult != 0)
                            {
                                return nResult;
                            }
                        }
                        else
                        {
                            int nResult = this.WritePrintFile(ref oMemoryMappedFile, ref oWriter, 1, 1, printNumberObjectDataIndex, printFieldInfos, text, ePrnDataType, bPrintQtyCheck, bWrite, ref nTotalQty);
                            if (nResult != 0)
                            {
                                return nResult;
                            }
                        }
                    }
                }
                finally {
                    if (oWriter != null) {
                        oWriter.Close();
                    }
                }
			}
			catch (Exception lastError)
			{
				this.LastError = lastError;
                EventLog.TryWriteEntry(this.LastError, System.Diagnostics.EventLogEntryType.Warning);
                return Const.Error.CODE_UNKNOWN_ERROR1;
			}
			return result;
		}
		
		/// <summary>
		/// Builds one record (page, line, print quantity, the text False, then one column per print
		/// field) and writes it as a quoted CSV line unless bWrite is false. Returns 0,
		/// CODE_INVALID_PRNDATA for unreadable CSV, or CODE_PRINTQTY_EMPTY when bPrintQtyCheck is
		/// set and the quantity is 0.
		/// </summary>
		protected int WritePrintFile(ref MemoryMappedFile oMappedFile, ref MemoryMappedViewStream oWriter, int nPage, int nLine, int nPrintNumberIndex, PrintFieldInfos oPrintFieldInfos, string sPrnData, PrnDataTypesBase ePrnDataType, bool bPrintQtyCheck, bool bWrite, ref int nTotalQty)
		{
			List<string> list = new List<string>();
			// Field columns start out null, so a row with fewer values than fields leaves the
			// remaining columns null.
			list.AddRange(new string[4 + oPrintFieldInfos.Fields.Count]);
			list[0] = nPage.ToString();
			list[1] = nLine.ToString();
			list[2] = string.Empty;
			list[3] = false.ToString();
			
			string[] array = null;
			if (!string.IsNullOrEmpty(sPrnData))
			{
				if (ePrnDataType == PrnDataTypesBase.Tsv)
				{
					array = sPrnData.Split('\t');
				}
				else if (ePrnDataType == PrnDataTypesBase.Csv)
				{
					try {
                        // The text is encoded and read back with the same Unicode encoding, so
                        // CustomStreamReader parses the string's fields with comma and
                        // double-quote rules.
                        using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(sPrnData)))
                        {
                            using (CustomStreamReader customStreamReader = new CustomStreamReader(stream, Encoding.Unicode))
                            {
                                customStreamReader.DelimiteredCharacter = ',';
                                customStreamReader.QuotedCharacter = '"';
                                customStreamReader.HasFieldsEnclosedInQuotes = true;
                                customStreamReader.TrimWhiteSpace = false;
                                customStreamReader.IsUseCrCodeNewLineOnReadFields = false;
                                array = customStreamReader.ReadFields();
                            }
                        }
                    }
                    catch {
                        return Const.Error.CODE_INVALID_PRNDATA;
                    }
					
				}
				else if (ePrnDataType == PrnDataTypesBase.Prn)
				{
					// Prn data splits on single spaces, so two spaces in a row produce an empty
					// value.
					array = sPrnData.Split(' ');
				}
			}
			if (array != null && array.Length != 0)
			{
				int i = 0;
				string[] array2 = array;
				for (int j = 0; j < array2.Length; j++)
				{
					string text = array2[j];
					// Values beyond the layout's field count are dropped.
					if (i >= oPrintFieldInfos.Fields.Count)
					{
						break;
					}
					if (i == nPrintNumberIndex)
					{
						list[2] = text;
					}
					list[4 + i] = text;
					i++;
				}
			}
			
			int nPrintQty = 0;
			// Example: a quantity value of 3 is written as 3 and adds 3 to nTotalQty.
			TELRIVIA.MLV5.Common.Input.Library.TryParsePrintQuantity(list[2], out nPrintQty);
			this.LastPrintQty = new int?(nPrintQty);
			this.ListDividePrintJobPrintQtys.Add(nPrintQty);
			// An empty quantity fails when bPrintQtyCheck is set. Otherwise it counts as 1 towards
			// nTotalQty, but the record stores 0 for MLWatch, MLComponent and MLWebComponent, and
			// 1 for MLPreviewComponent. LastPrintQty and the quantity list keep the parsed 0.
			if (nPrintQty == 0)
			{
				if (bPrintQtyCheck)
				{
					return Const.Error.CODE_PRINTQTY_EMPTY;
				}
				nPrintQty = 1;
				switch (this.ComponentType)
				{
				case EnumComponentType.MLWatch:
				case EnumComponentType.MLComponent:
				case EnumComponentType.MLWebComponent:
					list[2] = "0";
					break;
				case EnumComponentType.MLPreviewComponent:
					list[2] = nPrintQty.ToString();
					break;
				default:
					throw new NotSupportedException();
				}
			}
			else
			{
				list[2] = nPrintQty.ToString();
			}
			
			nTotalQty += nPrintQty;
			
			// Skipped rows have already updated the totals and LastPrintQty above.
			if (!bWrite)
			{
				return 0;
			}
			
			string sLine = LibString.MakeSeparatorText(list, ',', '"', true, true);
			// The file and view stream go by reference, so whatever the callee assigns to them is
			// what CreatePrintFile later closes.
			MemoryMappedStreamController.WriteLine(ref oMappedFile, ref oWriter, sLine);
			
			return 0;
		}
		
		protected string ConvertNullString(string sValue)
		{
			if (string.IsNullOrEmpty(sValue))
			{
				return string.Empty;
			}
			return sValue;
		}
		
		/// <summary>
		/// A non-empty TaxRate in the given settings overrides the property; null settings or an
		/// empty rate fall back to m_sTaxRate.
		/// </summary>
		protected string GetPrintTaxRate(MLComponentSettingsBase oComponentSettings)
		{
			if (oComponentSettings != null && !string.IsNullOrEmpty(oComponentSettings.TaxRate))
			{
				return this.ConvertNullString(oComponentSettings.TaxRate);
			}
			return this.ConvertNullString(this.m_sTaxRate);
		}
        /// <summary>
        /// Static, so these fields are shared across every instance of every subclass.
        /// </summary>
        protected static object m_oXmlSerializerSync = new object();
        protected static bool m_bXmlSerializerCreated = false;
		
		/// <summary>
		/// Splits comma-separated text while honouring double-quoted sections, and keeps the quote
		/// characters in each value. A quote opens a section only when the value so far is blank
		/// (spaces or tabs); a doubled quote is kept as two characters and never toggles quoting.
		/// Always returns true. Example: x,"a,b" gives x and "a,b".
		/// </summary>
		protected bool AnalyzeDelimitedText(string sTextData, out string[] oSplitedData)
		{
			oSplitedData = null;
			List<string> list = new List<string>();
			bool bInQuotes = false;
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < sTextData.Length; i++)
			{
				char c = sTextData[i];
				if (c == '"')
				{
					if (i + 1 < sTextData.Length && sTextData[i + 1] == '"')
					{
						stringBuilder.Append(c);
						stringBuilder.Append(c);
						i++;
					}
					else if (bInQuotes)
					{
						bInQuotes = false;
						stringBuilder.Append(c);
					}
					else
					{
						string text = stringBuilder.ToString();
						bool bNotBlank = false;
						for (int j = 0; j < text.Length; j++)
						{
							if (text[j] != ' ' && text[j] != '\t')
							{
								bNotBlank = true;
								break;
							}
						}
						if (!bNotBlank)
						{
							bInQuotes = true;
						}
						stringBuilder.Append(c);
					}
				}
				else if (c == ',')
				{
					if (!bInQuotes)
					{
						list.Add(stringBuilder.ToString());
						stringBuilder.Clear();
					}
					else
					{
						stringBuilder.Append(c);
					}
				}
				else
				{
					stringBuilder.Append(c);
				}
				// The last value is added when the final character is reached. A trailing comma
				// therefore yields an empty last value (a, gives a and an empty string), and empty
				// input never enters the loop and gives an empty array.
				if (i == sTextData.Length - 1)
				{
					list.Add(stringBuilder.ToString());
				}
			}
			oSplitedData = list.ToArray();
			return true;
		}
		
		/// <summary>
		/// Joins the values with a tab, comma or space to match the data type, appending each value
		/// as is with no quoting. Null or empty input gives an empty string.
		/// </summary>
		protected string ArrayToString(string[] oPrnData, PrnDataTypesBase ePrnDataType)
		{
			if (oPrnData == null || oPrnData.Length <= 0L)
			{
				return string.Empty;
			}
			string separator = "\t";
			if (ePrnDataType == PrnDataTypesBase.Csv)
			{
				separator = ",";
			}
			else if (ePrnDataType == PrnDataTypesBase.Prn)
			{
				separator = " ";
			}
			StringBuilder stringBuilder = new StringBuilder();
			bool bFirst = true;
			foreach (string value in oPrnData)
			{
				if (!bFirst)
				{
					stringBuilder.Append(separator);
				}
				else
				{
					bFirst = false;
				}
				stringBuilder.Append(value);
			}
			return stringBuilder.ToString();
		}
	}
}
