/*
 * Public entry points of the component controller for output control, layout queries, print data
 * editing, licence checks, Bluetooth pairing, and printer listing and spool status. Every method
 * but GetStatus takes m_oLock, so these calls never overlap. Each also switches the thread culture
 * through m_oCultureController and restores it in a finally block, but only when the switch
 * reported a change. Layout queries fetch the loaded layout via GetLayoutFile and refuse files
 * newer than the application supports when IsFileForwardCompatibleError is set. Print data is held
 * either as the text m_sPrnData or as the list m_oPrnDataArray, and each setter clears the other
 * form. Local printer queries read the print spooler through System.Printing, while cloud printer
 * queries go through m_oSasClpManager and record each API outcome with SetCloudAPIResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using TELRIVIA.MLV5.Common.App;
using TELRIVIA.MLV5.Common.App.Authenticate;
using TELRIVIA.MLV5.Common.Authenticate;
using TELRIVIA.MLV5.Common.CloudPrinter;
using TELRIVIA.MLV5.Common.Data;
using TELRIVIA.MLV5.Common.Design;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Input;
using TELRIVIA.MLV5.Common.Input.Data;
using TELRIVIA.MLV5.Common.Print;
using TELRIVIA.MLV5.Common.Printer;
using TELRIVIA.MLV5.Common.Transfer.Sas;
using TELRIVIA.MLV5.Common.Transfer.SasClp;

namespace TELRIVIA.MLV5.Common.Component
{
	/// <summary>
	/// インターフェイス
	/// </summary>
	internal partial class ComponentController : ComponentControllerBase
	{
		#region publicメソッド

		/// <summary>
		/// ステータス取得
		/// </summary>
		/// <returns></returns>
		public string GetStatus()
		{
			string sStatus = string.Empty;
			// Delegates to the ref overload. A nonzero code is handed to m_oComponentException
			// together with its converted message, and sStatus is returned as the overload left it
			// whenever control comes back here.
			int nRet = GetStatus(ref sStatus);
			if (nRet != 0)
			{
				m_oComponentException.ExceptionExecute(nRet, ConvertMLComponentExceptionMessage(nRet));
			}

			return sStatus;
		}
		/// <summary>
		/// 排出
		/// </summary>
		/// <returns></returns>
		public int Cut()
		{
			// m_oLock serialises this call with the other public methods here that take it, so
			// layout, print data and queue state are not read and changed at the same time.
			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					// The flag records whether the culture was actually switched. The outer
					// finally restores the culture only in that case, so a call that made no
					// switch does not undo one.
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					int nRet = 0;
					// nRet is declared outside this try so that the finally can log the code of
					// whichever branch returned.
					try
					{
						// 通信管理クラスチェック
						if (m_oCommunication == null)
						{
							// Without an open communication object nothing can be sent, so the
							// call fails before any output parameters are built.
							nRet = Const.Error.COMMUNICATION_UNOPEN;
							return nRet;
						}
						// The same parameter object serves both modes: in sync mode it runs at
						// once through CutPrc, and otherwise it is wrapped in an OutParam tagged
						// MethodTypes.Cut for the output queue.
						ComponentController.OutputParam oParam = this.CreateOutputParam();
						if (m_bSync)
						{
							nRet = CutPrc(oParam);
							return nRet;
						}
						else
						{
							ComponentController.OutParam oOutParam = new ComponentController.OutParam();

							oOutParam.MethodType = ComponentController.MethodTypes.Cut;
							oOutParam.OutputParam = oParam;

							// The queue is locked separately while enqueuing. The async branch
							// returns 0 straight away, so the outcome of the cut itself is not
							// reported to this caller.
							lock (m_oOutQueue)
							{
								m_oOutQueue.Enqueue(oOutParam);
							}
							return nRet;
						}
					}
					finally
					{
						if (m_bIsLog)
						{
							// Only synchronous calls are logged, because in async mode nRet is
							// just the 0 of the enqueue. A sync call made without communication
							// still logs COMMUNICATION_UNOPEN.
							if (m_bSync)
							{
								string[] sLogParam = { GetNowtimeString(), "Cut", nRet.ToString() };
								WriteLogfile(m_sLogFile, sLogParam);
							}
						}
					}
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		/// <summary>
		/// キャンセル
		/// </summary>
		/// <returns></returns>
		public int SendCancel()
		{
			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					int nRet = 0;
					try
					{
						// 通信管理クラスチェック
						if (m_oCommunication == null)
						{
							nRet = Const.Error.COMMUNICATION_UNOPEN;
							return nRet;
						}
						// Works like Cut: sync mode runs SendCancelPrc directly, while async mode
						// enqueues an empty CanParam onto m_oCanQueue and returns 0.
						if (m_bSync)
						{
							nRet = SendCancelPrc();
							return nRet;
						}
						else
						{
							ComponentController.CanParam oCanParam = new ComponentController.CanParam();
							lock (m_oCanQueue)
							{
								m_oCanQueue.Enqueue(oCanParam);
							}
							return nRet;
						}
					}
					finally
					{
						if (m_bIsLog)
						{
							if (m_bSync)
							{
								string[] sLogParam = { GetNowtimeString(), "SendCancel", nRet.ToString() };
								WriteLogfile(m_sLogFile, sLogParam);
							}
						}
					}
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		/// <summary>
		/// プリンタ情報の取得
		/// </summary>
		/// <returns>プリンタ名</returns>
		public string GetPrinter()
		{
			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					// This method returns an empty string rather than an error code when no layout
					// or design settings are loaded, so callers cannot tell this case from the
					// version refusal below.
					MLFile oMLFile = GetLayoutFile();
					// レイアウトファイルクラスチェック
					if (oMLFile == null || oMLFile.DesignSettings == null)
					{
						return string.Empty;
					}
					EnumMLFileFormat fileType = EnumMLFileFormat.MLV5;
					// On a failed parse, TryParse sets fileType to the enum's default value. In
					// every case, only a creator name that parses to MLV6 switches the comparison
					// to the MLV6 pair of version numbers.
					Enum.TryParse<EnumMLFileFormat>(oMLFile.CreatorProductName, out fileType);

					int oAppFileVersion = MLFile.ApplicationFileVersion;
					int oFileVersion = oMLFile.FileVersion;
					if (fileType == EnumMLFileFormat.MLV6)
					{
						oAppFileVersion = MLFile.ApplicationFileVersionMLV6;
						oFileVersion = oMLFile.MLFileVersion;
					}
					// Example: an application version of 5 against a file version of 6 is refused
					// only when IsFileForwardCompatibleError is set. With the flag off, the newer
					// file is read anyway.
					if (oAppFileVersion < oFileVersion && m_oMLComponentSettings.IsFileForwardCompatibleError)
					{
						return string.Empty;
					}
					// Colour printer layouts report their driver name; all other layouts report
					// the printer model stored in the design settings.
					if (oMLFile.DesignSettings.DeviceType == EnumDeviceType.ColorPrinter)
					{
						return oMLFile.DesignSettings.ColorPrinterSettings.DriverName;
					}
					else
					{
						return oMLFile.DesignSettings.PrinterModel;
					}
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		/// <summary>
		/// Wraps the base check in the same lock and culture switch as the other entry points, so
		/// it never overlaps another call that takes m_oLock.
		/// </summary>
		public override bool IsColorPrinter()
		{
			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					return base.IsColorPrinter();
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		/// <summary>
		/// Same wrapper as IsColorPrinter, here around the base IsMLV5Layout check.
		/// </summary>
		public override bool IsMLV5Layout()
		{
			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					return base.IsMLV5Layout();
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		/// <summary>
		/// ヘッドレイアウトファイルのファイル名を取得
		/// </summary>
		/// <returns></returns>
		public int GetHeaderLayoutFile(ref string HeadLayout)
		{
			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					// Every failure path sets HeadLayout to empty before returning, so the caller
					// never receives the value it passed in.
					MLFile oMLFile = GetLayoutFile();
					// レイアウトファイルクラスチェック
					if (oMLFile == null)
					{
						HeadLayout = string.Empty;
						return Const.Error.CODE_LOAD_LAYOUT;
					}

					// A layout without header output is reported with the same CODE_LOAD_LAYOUT as
					// a missing layout.
					if (!oMLFile.InputSettings.PrintOperationSettings.HeaderTailSettings.HasHeaderOutput)
					{
						HeadLayout = string.Empty;
						return Const.Error.CODE_LOAD_LAYOUT;
					}
					EnumMLFileFormat fileType = EnumMLFileFormat.MLV5;
					Enum.TryParse<EnumMLFileFormat>(oMLFile.CreatorProductName, out fileType);

					int oAppFileVersion = MLFile.ApplicationFileVersion;
					int oFileVersion = oMLFile.FileVersion;
					if (fileType == EnumMLFileFormat.MLV6)
					{
						oAppFileVersion = MLFile.ApplicationFileVersionMLV6;
						oFileVersion = oMLFile.MLFileVersion;
					}
					// Here a file newer than supported returns CODE_INVALID_FILEVER, whereas
					// GetPrinter answers the same case with an empty string.
					if (oAppFileVersion < oFileVersion && m_oMLComponentSettings.IsFileForwardCompatibleError)
					{
						HeadLayout = string.Empty;
						return Const.Error.CODE_INVALID_FILEVER;
					}

					try
					{
						string sHeadLayout = oMLFile.InputSettings.PrintOperationSettings.HeaderTailSettings.HeaderFileName;

						// A relative header name is resolved against the full path of the current
						// layout file. Empty names and rooted paths pass through unchanged, and an
						// empty name still returns SUCCEED.
						if (!string.IsNullOrEmpty(sHeadLayout) && !Path.IsPathRooted(sHeadLayout))
						{
							sHeadLayout = LibString.GetRootedPathFromBasePath(GetLayoutFullPath(m_sLayoutFile), sHeadLayout);
						}

						HeadLayout = sHeadLayout;
						return Const.Error.SUCCEED;
					}
					catch
					{
						// Any exception while reading the settings or building the path becomes
						// CODE_LOAD_LAYOUT.
						HeadLayout = string.Empty;
						return Const.Error.CODE_LOAD_LAYOUT;
					}
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		/// <summary>
		/// テールレイアウトファイルのファイル名を取得
		/// </summary>
		/// <returns></returns>
		public int GetTailLayoutFile(ref string TailLayout)
		{
			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					// Same steps as GetHeaderLayoutFile, but driven by HasTailOutput and
					// TailFileName; a change to one method usually needs the same change in the
					// other.
					MLFile oMLFile = GetLayoutFile();
					// レイアウトファイルクラスチェック
					if (oMLFile == null)
					{
						TailLayout = string.Empty;
						return Const.Error.CODE_LOAD_LAYOUT;
					}

					if (!oMLFile.InputSettings.PrintOperationSettings.HeaderTailSettings.HasTailOutput)
					{
						TailLayout = string.Empty;
						return Const.Error.CODE_LOAD_LAYOUT;
					}
					EnumMLFileFormat fileType = EnumMLFileFormat.MLV5;
					Enum.TryParse<EnumMLFileFormat>(oMLFile.CreatorProductName, out fileType);

					int oAppFileVersion = MLFile.ApplicationFileVersion;
					int oFileVersion = oMLFile.FileVersion;
					if (fileType == EnumMLFileFormat.MLV6)
					{
						oAppFileVersion = MLFile.ApplicationFileVersionMLV6;
						oFileVersion = oMLFile.MLFileVersion;
					}
					if (oAppFileVersion < oFileVersion && m_oMLComponentSettings.IsFileForwardCompatibleError)
					{
						TailLayout = string.Empty;
						return Const.Error.CODE_INVALID_FILEVER;
					}

					try
					{
						string sTailLayout = oMLFile.InputSettings.PrintOperationSettings.HeaderTailSettings.TailFileName;

						// A relative tail name is rooted against the layout file's full path, as
						// for the header.
						if (!string.IsNullOrEmpty(sTailLayout) && !Path.IsPathRooted(sTailLayout))
						{
							sTailLayout = LibString.GetRootedPathFromBasePath(GetLayoutFullPath(m_sLayoutFile), sTailLayout);
						}

						TailLayout = sTailLayout;
						return Const.Error.SUCCEED;
					}
					catch
					{
						TailLayout = string.Empty;
						return Const.Error.CODE_LOAD_LAYOUT;
					}
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		/// <summary>
		/// 入力項目の情報を取得する。
		/// </summary>
		/// <param name="InputCount">入力項目数を示す長整数型の変数。</param>
		/// <param name="InputStatus">
		/// 配列の要素は文字列型を格納している。
		/// 格納されている文字列は複数の情報で構築されている。
		/// 入力項目ごとに文字列が存在する。
		/// 入力項目ID（GUID/英数字）、入力項目名、DB情報（2バイト文字に文字コード指定がされているか/0:いいえ、1:はい）、DB情報（2バイト文字コード指定）、DB情報（パス）、DB情報（ファイル名）
		/// </param>
		/// <returns>戻り値(Err)</returns>
		public int GetInputFields(ref int InputCount, ref Object InputStatus)
		{
			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					// The outputs are reset first, so every error return leaves InputCount at 0
					// and InputStatus null.
					InputCount = 0;
					InputStatus = null;
					List<string> oList = new List<string>();
					MLFile oMLFile = GetLayoutFile();
					// レイアウトファイルクラスチェック
					if (oMLFile == null)
					{
						return Const.Error.CODE_LOAD_LAYOUT;
					}
					EnumMLFileFormat fileType = EnumMLFileFormat.MLV5;
					Enum.TryParse<EnumMLFileFormat>(oMLFile.CreatorProductName, out fileType);

					int oAppFileVersion = MLFile.ApplicationFileVersion;
					int oFileVersion = oMLFile.FileVersion;
					if (fileType == EnumMLFileFormat.MLV6)
					{
						oAppFileVersion = MLFile.ApplicationFileVersionMLV6;
						oFileVersion = oMLFile.MLFileVersion;
					}
					if (oAppFileVersion < oFileVersion && m_oMLComponentSettings.IsFileForwardCompatibleError)
					{
						return Const.Error.CODE_INVALID_FILEVER;
					}
					// Only objects of type Input are listed, in InputOrder, and each is described
					// by one string from GetInputFieldInfo. The cast with as gives that helper the
					// typed object.
					foreach (Input.Data.Input oInput in oMLFile.InputSettings.InputObjects.Where(oObject => oObject.InputObjectType == EnumInputObjectType.Input).OrderBy(oObject => oObject.InputOrder).Select(oObject => (oObject as Input.Data.Input)))
					{
						oList.Add(GetInputFieldInfo(oInput));
					}
					InputCount = oList.Count;
					// InputStatus is a string array boxed as object, and InputCount equals its
					// length. A layout with no input items returns SUCCEED with 0 and an empty
					// array.
					InputStatus = oList.ToArray();
					return Const.Error.SUCCEED;
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		/// <summary>
		/// 印字データ項目に印字データをセットする。
		/// </summary>
		/// <param name="Name">印字データ項目名。</param>
		/// <param name="Data">印字データ。</param>
		/// <returns>戻り値(Err)</returns>
		public int SetPrnDataField(string Name, string Data)
		{
			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					MLFile oMLFile = GetLayoutFile();
					// レイアウトファイルクラスチェック
					if (oMLFile == null)
					{
						return Const.Error.CODE_LOAD_LAYOUT;
					}
					EnumMLFileFormat fileType = EnumMLFileFormat.MLV5;
					Enum.TryParse<EnumMLFileFormat>(oMLFile.CreatorProductName, out fileType);

					int oAppFileVersion = MLFile.ApplicationFileVersion;
					int oFileVersion = oMLFile.FileVersion;
					if (fileType == EnumMLFileFormat.MLV6)
					{
						oAppFileVersion = MLFile.ApplicationFileVersionMLV6;
						oFileVersion = oMLFile.MLFileVersion;
					}
					if (oAppFileVersion < oFileVersion && m_oMLComponentSettings.IsFileForwardCompatibleError)
					{
						return Const.Error.CODE_INVALID_FILEVER;
					}
					// The field map built from all input objects gives, for each object ID, the
					// line index that object occupies in the print data.
					PrintFieldInfos oPrintFieldInfos = PrintFieldInfos.Create(oMLFile.InputSettings.InputObjects);

					// If several inputs share the name, the one with the lowest InputOrder is
					// chosen; names must match exactly, as == compares them.
					Input.Data.Input oInput = oMLFile.InputSettings.InputObjects
						.Where(oObject => oObject.InputObjectType == EnumInputObjectType.Input && oObject.Name == Name)
						.OrderBy(oObject => oObject.InputOrder)
						.Select(oObject => (oObject as Input.Data.Input))
						.FirstOrDefault();
					// An unknown name, or a name whose input has no entry in the field map,
					// returns CODE_LOAD_LAYOUT.
					if (oInput == null)
					{
						return Const.Error.CODE_LOAD_LAYOUT;
					}
					int oLineNo = 0;
					if (!oPrintFieldInfos.Fields.ContainsKey(oInput.ObjectID))
					{
						return Const.Error.CODE_LOAD_LAYOUT;
					}
					oLineNo = oPrintFieldInfos.Fields[oInput.ObjectID];

					// The current text is split into lines according to m_ePrnDataType, and
					// ArrayToString below joins them back using the same type.
					string[] PrnDataArray = StringToArray(m_sPrnData, m_ePrnDataType);
					// 改行コードが存在しないため、PrintFieldInfos.Create()で登録されていない。
					// PrnDataは存在しない行はAddする場合と、PrnDataArray.Length >= nLineNoで置換するパターンがあるので、
					// ここではAddするようにし、サイズだけ合わせる。
					// PrnDataで改行数分のデータがあり、改行のみした場合は、PrnDataArray.Length = nLineNoとなるので、置換するようにしている。
					// 生文字列(0文字)と改行で改行したデータではデータが変わる。
					int oPrnDataArrayLastNo = 0;
					if (PrnDataArray == null)
					{
						PrnDataArray = new string[oLineNo + 1];           // 0行目から登録するため、oLineNo + 1
						for (int Cnt = 0; Cnt < PrnDataArray.Length; Cnt++)
						{
							PrnDataArray[Cnt] = string.Empty;
						}
					}
					else
					{
						oPrnDataArrayLastNo = PrnDataArray.Length;
						if (oPrnDataArrayLastNo < oLineNo + 1)
						{
							Array.Resize(ref PrnDataArray, oLineNo + 1);  // 0行目から登録するため、oLineNo + 1
						}
					}
					for (int Cnt = oPrnDataArrayLastNo; Cnt <= oLineNo; Cnt++)
					{
						PrnDataArray[Cnt] = string.Empty;
					}

					// Only the target line is replaced; every other line keeps its data.
					PrnDataArray[oLineNo] = Data;

					m_sPrnData = ArrayToString(PrnDataArray, (ComponentControllerBase.PrnDataTypesBase)m_ePrnDataType);
					// Clearing the array form leaves the rebuilt text as the only current copy of
					// the print data.
					m_oPrnDataArray = null;
					return Const.Error.SUCCEED;
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		/// <summary>
		/// プリンタコマンドの印刷データ部分を文字列の配列で取得する。
		/// </summary>
		/// <returns>取得したプリンタコマンド。</returns>
		public string[] GetPrnDataArray()
		{
			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					// Returns null when SetPrnDataField has cleared the array form. Otherwise
					// ToArray gives the caller a new array, so edits to it do not reach
					// m_oPrnDataArray.
					if (m_oPrnDataArray == null)
					{
						return null;
					}
					return m_oPrnDataArray.ToArray();
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		/// <summary>
		/// プリンタコマンドの印刷データ部分を文字列の配列から設定する。
		/// </summary>
		/// <param name="PrnDataArray">プリンタコマンドの印刷データ部分の配列。</param>
		/// <returns>戻り値(Err)</returns>
		public int SetPrnDataArray(ref string[] PrnDataArray)
		{
			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					// The elements are copied into a new list, so later changes to the caller's
					// array do not affect the stored data. A null argument leaves any earlier list
					// in place but still clears the text form below.
					if (PrnDataArray != null)
					{
						m_oPrnDataArray = new List<string>();
						foreach (string sData in PrnDataArray)
						{
							m_oPrnDataArray.Add(sData);
						}
					}
					// Clearing the text makes the array the current form of the print data.
					m_sPrnData = string.Empty;
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
				// The result is always SUCCEED; this line is reached only when nothing above
				// threw.
				return Const.Error.SUCCEED;
			}
		}

		/// <summary>
		/// 認証処理
		/// </summary>
		/// <returns>戻り値(Err)</returns>
		public int Authenticate(string Key, string LocalPath)
		{
			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					// The previous licence is dropped first, so every failed check leaves the
					// controller with no licence information.
					m_oLicenseInformation = null;

					// ライセンスファイルのパス取得（true：見つからない場合は例外）
					string sLocalPath;
					try
					{
						// Any exception while locating the licence file maps to NotExistFile.
						sLocalPath = this.GetAuthenticateFilePath(LocalPath);
					}
					catch
					{
						return this.ConvertAuthenticateResult(EnumAuthenticateResult.NotExistFile);
					}

					// ライセンスファイルの読み込みと暗号化されたコードの復元
					LicenseInformation oLicenseInformation;
					// Any result other than OK from Reader.Read is converted and returned straight
					// away.
					EnumAuthenticateResult oResult = Reader.Read(sLocalPath, out oLicenseInformation);
					int nRet = this.ConvertAuthenticateResult(oResult);
					if (oResult != EnumAuthenticateResult.OK)
					{
						return nRet;
					}

					// 比較対象のアプリケーション名
					string sAppName;
					try
					{
						// If the application name cannot be determined, the licence is treated as
						// belonging to another application.
						sAppName = this.GetAuthenticateAppName();
					}
					catch
					{
						return this.ConvertAuthenticateResult(EnumAuthenticateResult.MismatchedApplication);
					}

					// 有効期限及びアプリケーション名の確認
					oResult = oLicenseInformation.DoValidate(Key, sAppName);
					// Only an OK result from DoValidate stores the licence in
					// m_oLicenseInformation; any other result leaves the field null.
					if (oResult == EnumAuthenticateResult.OK)
					{
						m_oLicenseInformation = oLicenseInformation;
					}

					return ConvertAuthenticateResult(oResult); ;
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		/// <summary>
		/// Bluetooth使用可能なプリンタ情報の取得
		/// </summary>
		/// <param name="Timeout">
		/// タイムアウトミリ秒数
		/// 無制限の場合-1
		/// </param>
		/// <returns>使用可能なプリンタ情報</returns>
		public object EnumerateBluetoothDevices(int Timeout)
		{
			object oBluetoothList = null;

			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					// The static enumeration runs under m_oLock and the switched culture, and its
					// result is returned untouched.
					oBluetoothList = CommunicationBluetooth.EnumerateBluetoothDevices(Timeout);
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}

			return oBluetoothList;
		}

		/// <summary>
		/// Bluetooth機器と認証
		/// </summary>
		/// <param name="Address">Bluetoothデバイスアドレス</param>
		/// <param name="PIN">SSPペアリング時はNULL</param>
		/// <param name="Timeout">
		/// タイムアウトミリ秒数
		/// 無制限の場合-1
		/// </param>
		/// <returns>
		/// 0：正常
		/// 1以上：通信エラー（上記以外の値で正常に返ってくることはありません）
		/// </returns>
		public int AuthenticateBluetoothDevice(string Address, string PIN, int Timeout)
		{
			int nRet = 0;

			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					// Pairing is refused with COMMUNICATION_OPENED while a communication object is
					// open.
					if (m_oCommunication != null)
					{
						// 通信管理クラスが使用中の場合
						return Const.Error.COMMUNICATION_OPENED;
					}

					nRet = CommunicationBluetooth.Authenticate(Address, PIN, Timeout);
					// Zero passes through as success; any other raw Bluetooth code is translated
					// by ConvertCommunicationError into this component's error codes.
					if (nRet != 0)
					{
						nRet = ConvertCommunicationError(nRet);
					}
				}
				finally
				{
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}

			return nRet;
		}
		/// <summary>
		/// 印刷ドライバーの一覧取得
		/// </summary>
		/// <param name="PrinterDriverType">
		/// 0:印刷ドライバー(自社ドライバー名)
		/// 1:印刷ドライバー(すべて)
		/// 2:クラウドプリンタ
		/// </param>
		/// <param name="DriverNameList">ドライバー名の一覧(呼び出し)</param>
		/// <returns>
		/// 0:正常
		/// エラーコード
		/// </returns>
		public int GetDriverNameList(int PrinterDriverType, ref string DriverNameList)
		{
			// nRet is assigned before every return, so the finally logs the actual outcome.
			int nRet = Const.Error.SUCCEED;

			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					// Types outside the range 0 to 2 are rejected before any spooler or cloud
					// access.
					if (PrinterDriverType < 0 || 2 < PrinterDriverType)
					{
						//印刷ドライバータイプ エラー
						nRet = Const.Error.CODE_PRINTER_INVALID_DRIVERTYPE;
						return nRet;
					}

					List<string> oDriverList = new List<string>();
					if (PrinterDriverType == 0 || PrinterDriverType == 1)
					{
						try
						{
							// スプーラー情報の取得
							using LocalPrintServer oPrintServer = new LocalPrintServer();
							using PrintQueueCollection oPrintQueues = oPrintServer.GetPrintQueues();
							// Both spooler objects are disposed at the end of the try block by
							// their using declarations. Each queue's Name is listed: type 0 keeps
							// only queues whose driver IsTelriviaPrinterDriver accepts, and type 1
							// keeps them all.
							foreach (PrintQueue oPrintQueue in oPrintQueues)
							{
								string sDriverName = oPrintQueue.Name;
								// プリンタドライバー種別に「すべて」が指定されている場合、または自社ドライバーの場合
								if (PrinterDriverType != 0 || m_oPrinterManager.IsTelriviaPrinterDriver(oPrintQueue.QueueDriver.Name))
								{
									oDriverList.Add(sDriverName);
								}
							}
						}
						catch (Exception)
						{
							//管理オブジェクト エラー
							nRet = Const.Error.CODE_INVALID_GETDRVNAMELIST;
							// Any failure while reading the spooler, including one inside the
							// driver check, yields CODE_INVALID_GETDRVNAMELIST and leaves
							// DriverNameList unchanged.
							return nRet;
						}
					}
					else if (PrinterDriverType == 2)
					{
						try
						{
							// SetSasClpManager prepares m_oSasClpManager; if it returns a nonzero
							// code, that code is returned before any cloud call.
							nRet = SetSasClpManager();
							if (nRet != Const.Error.SUCCEED)
							{
								return nRet;
							}

							try
							{
								// The printer list is fetched into m_oSasClpManager.Data. The
								// finally records the response status with SetCloudAPIResult
								// whether the call succeeded, timed out or threw, and records an
								// empty status when no response was stored.
								m_oSasClpManager.GetPrintersOnlyPrinterList(m_sThreadId, true, false);
							}
							catch (TimeoutException)
							{
								nRet = Const.Error.CODE_SAS_TIMEOUT;
								return nRet;
							}
							finally
							{
								if (m_oSasClpManager.Data.PrintersResponse != null)
								{
									SetCloudAPIResult(m_oSasClpManager.Data.PrintersResponse.Status.ToString(), string.Empty, false);
								}
								else
								{
									SetCloudAPIResult(string.Empty, string.Empty, false);
								}
							}

							List<SasClpDataPrinter> oPrinters = m_oSasClpManager.Data.Printers;
							if (oPrinters != null && oPrinters.Any())
							{
								foreach (SasClpDataPrinter oPrinter in oPrinters)
								{
									// CloudPrinterは自社ドライバーのみ
									oDriverList.Add(string.Format("NAME=/{0}/{1}|DEVICEID={2}", oPrinter.GroupName, oPrinter.PrinterName, oPrinter.DeviceId));
								}
							}
						}
						catch (Exception oEx)
						{
							// Non-timeout exceptions arrive here after the inner finally has run.
							// A SasException records its status and detail, a WebException records
							// a no-access result, and any other exception is written to the event
							// log as a warning.
							LastError = oEx;
							SasException oSasEx = oEx as SasException;
							if (oSasEx != null)
							{
								// CloudPrinter通信エラー
								nRet = Const.Error.CODE_SAS_ERROR;
								SetCloudAPIResult(oSasEx.ErrorResponse.Status.ToString(), oSasEx.DetailMessage, false);
							}
							else if (oEx is WebException)
							{
								// CloudPrinterアクセスエラー
								nRet = Const.Error.CODE_SAS_EXCEPTION;
								SetCloudAPIResult(string.Empty, string.Empty, true);
							}
							else
							{
								//その他の例外
								nRet = Const.Error.CODE_UNKNOWN_ERROR1;
								MLComponent.EventLog.TryWriteEntry(this.LastError, System.Diagnostics.EventLogEntryType.Warning);
							}
							return nRet;
						}
					}
					// Entries are joined with commas; if no printer matches, the result is an
					// empty string with SUCCEED.
					DriverNameList = string.Join(",", oDriverList);
					return nRet;
				}
				finally
				{
					// Logging happens in the finally, so early returns for a bad type or a failure
					// are logged too, before the culture is restored.
					if (m_bIsLog)
					{
						string[] sLogParam = { GetNowtimeString(), "GetDriverNameList", nRet.ToString() };
						WriteLogfile(m_sLogFile, sLogParam);
					}
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		/// <summary>
		/// スプール状態の取得
		/// </summary>
		/// <param name="PrinterDriverType">
		/// 0:印刷ドライバー(自社ドライバー名)
		/// 1:印刷ドライバー(すべて)
		/// 2:クラウドプリンタ
		/// </param>
		/// <param name="PrinterDriverName">
		/// PrinterDriverType:0,1 → プリンタドライバー名
		/// PrinterDriverType:2 → ドメイン\\プリンタグループ名\\プリンタ名 or DEVICEID=XXXXXXXXXXXXXX
		///  例　ドメイン\\プリンタグループ名\\プリンタ名 ：EXAMPLE\\GROUP0001\\PRINTER_01
		///  例　DEVICEID=XXXXXXXXXXXXXX                 ：DEVICEID=0000000000000001
		/// </param>
		/// <param name="PrinterSpoolStatus">スプール状態(呼び出し)</param>
		/// <returns>
		/// 0:正常
		/// エラーコード
		/// </returns>
		public int GetPrinterSpoolStatus(int PrinterDriverType, string PrinterDriverName, ref string PrinterSpoolStatus)
		{
			int nRet = Const.Error.SUCCEED;

			lock (m_oLock)
			{
				bool oIsChangeCulture = false;
				try
				{
					oIsChangeCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

					if (PrinterDriverType < 0 || 2 < PrinterDriverType)
					{
						//印刷ドライバータイプ エラー
						nRet = Const.Error.CODE_PRINTER_INVALID_DRIVERTYPE;
						return nRet;
					}
					// Blank or whitespace-only names are rejected before the type-specific lookup.
					if (string.IsNullOrWhiteSpace(PrinterDriverName))
					{
						//印刷ドライバー名 エラー
						nRet = Const.Error.CODE_PRINTER_UNSPECIFIED_DRIVERNAME;
						return nRet;
					}

					if (PrinterDriverType == 0 || PrinterDriverType == 1)
					{
						List<PrintJob> oPrintJobs = new List<PrintJob>();
						// 指定されたプリンタドライバー名をキーのプリンタドライバー情報取得
						int nQueueRet;
						using PrintQueue oPrintQueue = GetPrintQueue(PrinterDriverName, out nQueueRet);
						// If GetPrintQueue finds no queue but reports SUCCEED, the result becomes
						// CODE_PRINTER_NOTFOUND_DRIVERNAME; any other code from it is returned
						// unchanged.
						if (oPrintQueue == null)
						{
							nRet = (nQueueRet == Const.Error.SUCCEED) ? Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME : nQueueRet;
							return nRet;
						}
						else if (PrinterDriverType == 0 && !m_oPrinterManager.IsTelriviaPrinterDriver(oPrintQueue.QueueDriver.Name))
						{
							//プリンタドライバー 自社ドライバー以外 エラー
							nRet = Const.Error.CODE_PRINTER_SPECIFIEDDRIVERNAME_NOT_SATOPRINTER;
							return nRet;
						}
						// Refresh reloads the queue's properties, so the job list and status below
						// reflect the spooler at this moment rather than when the queue was
						// obtained.
						oPrintQueue.Refresh();
						using PrintJobInfoCollection oPrintJobInfos = oPrintQueue.GetPrintJobInfoCollection();
						foreach (PrintSystemJobInfo oPrintSystemJobInfo in oPrintJobInfos)
						{

							// Each spooler job maps to one PrintJob, and DocumentCount takes the
							// job's page count.
							oPrintJobs.Add(new PrintJob
							{
								JobId = oPrintSystemJobInfo.JobIdentifier,
								Author = oPrintSystemJobInfo.Submitter,
								DocumentCount = oPrintSystemJobInfo.NumberOfPages,
								DocumentName = oPrintSystemJobInfo.Name
							});
						}

						// PauseStatus is 1 when the queue is paused. DeviceStatus is 0 when the
						// queue is not available and 1 otherwise. DetailStatus is the QueueStatus
						// flags as text, and the whole object is returned as JSON.
						PrinterDetails oPrinterDetails = new PrinterDetails()
						{
							PauseStatus = (oPrintQueue.IsPaused) ? 1 : 0,
							DeviceStatus = (oPrintQueue.IsNotAvailable) ? 0 : 1,
							DetailStatus = oPrintQueue.QueueStatus.ToString(),
							PrintJobs = oPrintJobs
						};
						PrinterSpoolStatus = JsonConvert.SerializeObject(oPrinterDetails);
						return nRet;
					}
					else
					{
						//プリンタドライバー名から情報を取得
						string sClpPrinterName;
						string sClpGroupName;
						int nDeviceId;

						// The name is split into printer name, group name and device ID; the
						// selection below treats a device ID of -1 as not given.
						if (!this.AnalyzeCloudPrinterDriverName(PrinterDriverName, out sClpPrinterName, out sClpGroupName, out nDeviceId))
						{
							// 指定されたドライバーの形式が正しくない
							nRet = Const.Error.CODE_PRINTER_INVALID_DRIVERNAME;
							return nRet;
						}

						try
						{
							nRet = SetSasClpManager();
							if (nRet != Const.Error.SUCCEED)
							{
								return nRet;
							}
							try
							{
								// The finally turns the stored response or access exception into
								// one SetCloudAPIResult call. A SasException supplies its status
								// and detail, and any other non-web exception supplies its
								// message. A WebException clears the detail and flags no access,
								// clearing the status only when it carries a response.
								m_oSasClpManager.GetPrintersOnlyPrinterList(m_sThreadId, true, false);
							}
							catch (TimeoutException)
							{
								nRet = Const.Error.CODE_SAS_TIMEOUT;
								return nRet;
							}
							finally
							{
								string sStatus = (m_oSasClpManager.Data.PrintersResponse != null) ? m_oSasClpManager.Data.PrintersResponse.Status.ToString() : string.Empty;
								string sDetailMessage = string.Empty;
								bool bIsNotAccess = false;
								if (m_oSasClpManager.GetSasAccessException != null)
								{
									Exception oAccessEx = m_oSasClpManager.GetSasAccessException;
									SasException oSasEx = oAccessEx as SasException;
									if (oSasEx != null)
									{
										sStatus = oSasEx.ErrorResponse.Status.ToString();
										sDetailMessage = oSasEx.DetailMessage;
									}
									else
									{
										WebException oWebEx = oAccessEx as WebException;
										if (oWebEx != null)
										{
											HttpWebResponse oResponse = (HttpWebResponse)oWebEx.Response;
											if (oResponse != null)
											{
												sStatus = string.Empty;
											}
											sDetailMessage = string.Empty;
											bIsNotAccess = true;
										}
										else
										{
											sStatus = string.Empty;
											sDetailMessage = oAccessEx.Message;
										}
									}
								}
								SetCloudAPIResult(sStatus, sDetailMessage, bIsNotAccess);
							}

							List<SasClpDataPrinter> oPrinters = m_oSasClpManager.Data.Printers;
							// An empty cloud list, or no match below, yields
							// CODE_PRINTER_NOTFOUND_DRIVERNAME.
							if (oPrinters != null && oPrinters.Any())
							{
								SasClpDataPrinter oSelectPrinter;
								if (!string.IsNullOrWhiteSpace(sClpPrinterName))
								{
									// Printer names must match exactly, including case, and a null
									// name on the cloud side compares as empty.
									var oSelectPrinters = oPrinters.Where(p => string.Equals(sClpPrinterName, p.PrinterName ?? ""));
									if (oSelectPrinters.Count() == 0)
									{
										nRet = Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME;
										return nRet;
									}
									// With a group given, the first printer of that name in that
									// group is taken, and a missing group gives null. Without a
									// group, the first printer of that name wins; for example, P1
									// in groups G1 and G2 selects whichever comes first in the
									// list.
									if (!string.IsNullOrWhiteSpace(sClpGroupName))
									{
										oSelectPrinter = oSelectPrinters.FirstOrDefault(p => string.Equals(sClpGroupName, p.GroupName ?? ""));
									}
									else
									{
										oSelectPrinter = oSelectPrinters.ElementAt(0);
									}
								}
								else if (nDeviceId != -1)
								{
									// Without a printer name, the device ID alone selects the
									// printer; with neither a name nor an ID, nothing is selected.
									oSelectPrinter = oPrinters.FirstOrDefault(p => p.DeviceId == nDeviceId);
								}
								else
								{
									oSelectPrinter = null;
								}

								if (oSelectPrinter != null)
								{
									PrintersDeviceIdResponse oPrinterJob;
									try
									{
										// The jobs for the chosen device are fetched. The finally
										// then reads the response back by device ID and reports
										// the outcome the same way as for the list request above.
										m_oSasClpManager.GetPrinterJobs(m_sThreadId, oSelectPrinter.DeviceId, false);
									}
									catch (TimeoutException)
									{
										nRet = Const.Error.CODE_SAS_TIMEOUT;
										return nRet;
									}
									finally
									{
										oPrinterJob = m_oSasClpManager.Data.PrintersDeviceIdResponse(oSelectPrinter.DeviceId);
										string sStatus = (oPrinterJob != null) ? oPrinterJob.Status.ToString() : string.Empty;
										string sDetailMessage = string.Empty;
										bool bIsNotAccess = false;
										if (m_oSasClpManager.GetSasAccessException != null)
										{
											Exception oAccessEx = m_oSasClpManager.GetSasAccessException;
											SasException oSasEx = oAccessEx as SasException;
											if (oSasEx != null)
											{
												sStatus = oSasEx.ErrorResponse.Status.ToString();
												sDetailMessage = oSasEx.DetailMessage;
											}
											else
											{
												WebException oWebEx = oAccessEx as WebException;
												if (oWebEx != null)
												{
													HttpWebResponse oResponse = (HttpWebResponse)oWebEx.Response;
													if (oResponse != null)
													{
														sStatus = string.Empty;
													}
													sDetailMessage = string.Empty;
													bIsNotAccess = true;
												}
												else
												{
													sStatus = string.Empty;
													sDetailMessage = oAccessEx.Message;
												}
											}
										}
										SetCloudAPIResult(sStatus, sDetailMessage, bIsNotAccess);
									}
									// If no job response was stored and nothing threw, nRet stays
									// SUCCEED and PrinterSpoolStatus keeps the caller's value.
									if (oPrinterJob != null)
									{
										List<PrintJob> oPrintJobs = new List<PrintJob>();
										foreach (PrintRequestResponsePrintReq oPrintReq in oPrinterJob.print_reqs)
										{
											// Cloud jobs carry no submitter, and each counts as
											// one document.
											oPrintJobs.Add(new PrintJob
											{
												JobId = oPrintReq.print_req_id,
												Author = string.Empty,
												DocumentCount = 1,
												DocumentName = oPrintReq.document_name
											});
										}

										// The cloud status values are copied as the service
										// reports them, unlike the local branch, which derives
										// them from queue flags.
										PrinterDetails oPrinterDetails = new PrinterDetails()
										{
											PauseStatus = oPrinterJob.pause_status,
											DeviceStatus = oPrinterJob.device_status,
											DetailStatus = oPrinterJob.detail_status,
											PrintJobs = oPrintJobs
										};
										PrinterSpoolStatus = JsonConvert.SerializeObject(oPrinterDetails);
									}
								}
								else
								{
									nRet = Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME;
									return nRet;
								}
							}
							else
							{
								nRet = Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME;
								return nRet;
							}
						}
						catch (Exception oEx)
						{
							this.LastError = oEx;
							// Here the WebException test comes first, so a SasException gets
							// CODE_SAS_ERROR only when it is also a WebException. Anything else
							// becomes CODE_UNKNOWN_ERROR1 and is logged as a warning. Timeouts
							// never arrive here, because they have already returned above.
							if (oEx is WebException)
							{
								// CloudPrinter通信エラー
								nRet = oEx is SasException ? Const.Error.CODE_SAS_ERROR : Const.Error.CODE_SAS_EXCEPTION;
							}
							else
							{
								//その他の例外
								nRet = Const.Error.CODE_UNKNOWN_ERROR1;
								MLComponent.EventLog.TryWriteEntry(this.LastError, System.Diagnostics.EventLogEntryType.Warning);
							}
							return nRet;
						}
					}
					return nRet;
				}
				finally
				{
					// As in GetDriverNameList, every outcome, validation failures included, is
					// logged before the culture is restored.
					if (m_bIsLog)
					{
						string[] sLogParam = { GetNowtimeString(), "GetPrinterSpoolStatus", nRet.ToString() };
						WriteLogfile(m_sLogFile, sLogParam);
					}
					if (oIsChangeCulture)
					{
						m_oCultureController.RestoreCurrentThreadCulture();
					}
				}
			}
		}

		#endregion
	}
}
