/*
 * Implements the printer-port side of the component controller: the constructor, opening and
 * closing the port, the output calls, raw input and status queries. Every public member takes
 * m_oLock through Monitor and switches the thread to the ML culture. Its finally block restores
 * the culture only when the switch reported a change, then releases the lock. OpenPort builds a
 * Communication subclass from the parsed setting string and stores it in m_oCommunication; the
 * other calls return COMMUNICATION_UNOPEN or empty data while it is null. In synchronous mode the
 * calls run the *Prc helpers directly; otherwise they queue OutParam items on m_oOutQueue for the
 * BackgroundWorker that OpenPort starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using TELRIVIA.MLComponent;
using TELRIVIA.MLV5.Common;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.App.Authenticate;
using TELRIVIA.MLV5.Common.Print;
using TELRIVIA.MLV5.Common.Transfer.Sas;
using TELRIVIA.MLV5.Common.CloudPrinter;


namespace TELRIVIA.MLV5.Common.Component
{
	internal partial class ComponentController : ComponentControllerBase 
	{
		/// <summary>
		/// Port setting string parsed by AnalyzeSetting in OpenPort; the constructor defaults it to
		/// a LAN loopback address and it is written verbatim to the OpenPort log line.
		/// </summary>
		private string m_sSetting = string.Empty;
		private string m_sJobName = string.Empty;
		/// <summary>
		/// Darkness and speed values, both defaulted to "S" by the constructor and written into the
		/// Output, OutputHeader and OutputTail log lines.
		/// </summary>
		private string m_sDarkness = string.Empty;
		private string m_sSpeed = string.Empty;
		private string m_sVersion = string.Empty;
		private string m_sPrintTraceLogFolderPath = string.Empty;

		#region プロパティ

		/// <summary>
		/// ML分割印刷実行指示
		/// </summary>
		public EnumMLWatchDividePrintJob MLWatchDividePrintJob  
		{
			get
			{
				// Monitor.Enter sits before the try so the finally's Monitor.Exit runs only after
				// the lock is actually held.
				Monitor.Enter (m_oLock);
				bool bChange = false;
				try
				{
					// bChange records whether the culture was switched, so the finally restores it
					// only in that case and never undoes a culture this call did not set.
					bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();
					return m_eMLWatchDividePrintJob;
				}
				finally
				{
					if (bChange == true)
					{
						m_oCultureController.RestoreCurrentThreadCulture ();
					}
					Monitor.Exit (m_oLock);
				}
			}
			set
			{
				Monitor.Enter (m_oLock);
				bool bChange = false;
				try
				{
					bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();
					m_eMLWatchDividePrintJob = value;
				}
				finally
				{
					if (bChange == true)
					{
						m_oCultureController.RestoreCurrentThreadCulture ();
					}
					Monitor.Exit (m_oLock);
				}
			}
		}

		/// <summary>
        /// ML分割印刷ジョブTSVデータリスト取得用のプロパティ
		/// </summary>
		public List<string> PrnDataList     
		{
			get
			{
				Monitor.Enter (m_oLock);
				bool bChange = false;
				try
				{
					bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();
					// The caller receives the same list instance, not a copy, so changes made to
					// it later are seen by this controller.
					return m_lstPrnDataList;
				}
				finally
				{
					if (bChange == true)
					{
						m_oCultureController.RestoreCurrentThreadCulture ();
					}
					Monitor.Exit (m_oLock);
				}

			}
			set
			{
				Monitor.Enter (m_oLock);
				bool bChange = false;
				try
				{
					bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();
					m_lstPrnDataList = value;
				}
				finally
				{
					if (bChange == true)
					{
						m_oCultureController.RestoreCurrentThreadCulture ();
					}
					Monitor.Exit (m_oLock);
				}
			}
		}

        #endregion

		#region コンストラクタ

		internal ComponentController (MLComponent.EnumComponentType ComponentType, MLComponentSettings oComponentSettings, IComponentException oComponentException) : 
				base (ComponentType)
		{
			// The lock and culture controller are created before anything else because the rest of
			// the constructor runs inside them.
			m_oLock = new Object ();
			m_oCultureController = new CultureController (); ;

			Monitor.Enter (m_oLock);
			bool bChange = false;

			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				// The first construction that finds m_bXmlSerializerCreated false starts a
				// background task that builds an XmlSerializer for MLFile and then discards it;
				// setting the flag under m_oXmlSerializerSync makes later constructions skip this
				// step.
				lock (m_oXmlSerializerSync)
				{
					if (m_bXmlSerializerCreated == false)
					{
						Task.Factory.StartNew (() => {
							// The task runs on a pool thread that does not carry the culture
							// switch made above, so it sets the ML default culture itself; the
							// task is never awaited, so construction does not wait for it.
							Thread.CurrentThread.CurrentCulture = LibCulture.GetMLDefaultCulture ();
							XmlSerializer xs = new XmlSerializer (typeof (MLFile));
							return;
						});
					}

					m_bXmlSerializerCreated = true;
				}


				m_sSetting = "LAN:127.0.0.1";
				m_eProtocol = Protocols.Status3;
				// Timeout is kept in seconds; OpenPort multiplies it by 1000, so the default 3
				// becomes 3000 on the communication object.
				m_nTimeout = 3;
				m_bExOutputAckCheck = true;

				m_nStatusID = 0;
				m_sJobName = string.Empty;
				m_sLayoutFile = "Default.mllayx";
				m_sPrnData = string.Empty;
				m_oPrnDataArray = null;
				m_ePrnDataType = PrnDataTypes.Tsv;
				m_sDarkness = "S";
				m_sSpeed = "S";
				m_nOffsetX = 0;
				m_nOffsetY = 0;
				m_nMultiCut = 0;
				m_bSortMark = false;
				m_bEjectCut = false;
				m_bHeaderTailSetting = false;
				m_eFormoverlay = FormoverlayTypes.None;
				m_sLayoutNameCaption = string.Empty;
				m_nTotalQtyCaption = 0;
				m_sTaxRate = string.Empty;
				m_eOutCut = OutCutTypes.Off;
				m_bSync = true;

				m_oCommunication = null;

				m_sOpenLayout = "";
				m_oLayoutFile = null;
				m_oGlobalHeadTailFileInfos = new ArrayOfMLFileInfo ();
				m_oGlobalTableFileInfos = new ArrayOfMLFileInfo ();
				m_oGlobalCheckTableFileInfos = new ArrayOfMLFileInfo ();

				// Shift_JIS encoding used by ExInput, SendStringData and SendRawData to turn
				// received bytes into a string when Type is 0.
				m_oMLEncoding = new MLEncoding ("Shift_JIS");
				m_oComponentException = oComponentException;

				//設定値取得
				m_oMLComponentSettings = oComponentSettings;

				//共通設定値読み込み
				LoadCommonSettings ();

				//ログ出力
				m_bIsLog = m_oMLComponentSettings.IsLog;

				// With logging on, each instance gets its own file named "<ComponentType>_<new
				// GUID>.log" in LogFolder; with logging off the path stays empty and the log
				// blocks are skipped.
				if (m_bIsLog == false)
				{
					m_sLogFile = string.Empty;
				}
				else
				{
					m_sLogFile = Path.Combine (m_oMLComponentSettings.LogFolder , string.Format ("{0}_{1}.log" , ComponentType.ToString () , Guid.NewGuid ().ToString ()));
				}

				m_oLogWriter = null;

				//Windowsフォントログ出力
				m_nWinFontLogDrawingNumOfTimes = m_oMLComponentSettings.WindowsFontDrawingNumberOfTimes;
				// Windows font logging is enabled only when the drawing count is non-zero, the
				// trace flag is set and a folder is configured; failing any of these leaves the
				// folder empty.
				if (m_nWinFontLogDrawingNumOfTimes == 0)
				{
					m_bIsWindowsFontLog = false;
				}
				else
				{
					m_bIsWindowsFontLog = m_oMLComponentSettings.IsWindowsFontTraceLog;
				}

				if (m_bIsWindowsFontLog == false)
				{
					m_sWindowsFontLogFolder = string.Empty;
				}
				else
				{
					if (string.IsNullOrEmpty (m_oMLComponentSettings.WindowsFontTraceLogFolder))
					{
						m_bIsWindowsFontLog = false;
						m_sWindowsFontLogFolder = string.Empty;
					}
					else
					{
						// GetDirectoryName keeps only the parent portion of the setting:
						// "C:\logs\font" yields "C:\logs", while "C:\logs\font\" yields
						// "C:\logs\font".
						m_sWindowsFontLogFolder = Path.GetDirectoryName (m_oMLComponentSettings.WindowsFontTraceLogFolder);
					}
				}

				m_bStop = false;
				m_bAsyncRun = false;
				// The worker is only started by OpenPort in asynchronous mode; cancellation
				// support is what ClosePort uses to stop it, and the two queues are the hand-off
				// between the public calls and DoWork.
				m_oWorker = new System.ComponentModel.BackgroundWorker ();
				m_oWorker.WorkerReportsProgress = true;
				m_oWorker.WorkerSupportsCancellation = true;
				m_oWorker.DoWork += new System.ComponentModel.DoWorkEventHandler (this.DoWork);
				m_oWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler (this.ProgressChanged);
				m_oWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler (this.RunWorkerCompleted);
				m_oCanQueue = new Queue<CanParam> ();
				m_oOutQueue = new Queue<OutParam> ();

				//プリンタマネージャーをロードする
				m_oPrinterManager = LoadPrinterManager ();

				m_oSasClpManager = null;

				//スレッドIDの初期化
				m_sThreadId = string.Empty;

				m_bCloudAuthSuccess = false;

				m_sClpDeviceId = string.Empty;

				m_sSpoolDocumentName = string.Empty;
				m_sClpName = string.Empty;
				m_sCloudAuthSettings = string.Empty;
				m_oCloudAPIResult = null;
				m_bIsClpAuthentication = false;
				m_sCloudAuthProxy = string.Empty;

				// An empty SAS address in the settings falls back to a built-in default address.
				if (string.IsNullOrEmpty (m_oMLComponentSettings.SasAddress))
				{
					m_sClpSasAddress = "https://clp.cloud-storage.example/";
				}
				else
				{
					m_sClpSasAddress = m_oMLComponentSettings.SasAddress;
				}

				// Split-print mode starts as Layout with an empty data list until callers set the
				// properties above.
				m_eMLWatchDividePrintJob = EnumMLWatchDividePrintJob.Layout;
				m_lstPrnDataList = new List<string>();


			}
			finally
			{
				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}
		}

		~ComponentController () {

			// When a thread id has been assigned and a SAS manager exists, the software info
			// registered under that id is removed when the object is collected.
			if (!string.IsNullOrEmpty (m_sThreadId))
			{
				if (m_oSasClpManager == null) return;

				m_oSasClpManager.RemoveSoftwareInfo (m_sThreadId);
			}
		}

		#endregion

		#region インターフェース用メソッド

		//
		//	機能：オープン
		//

		public int OpenPort (int SyncMode)
		{
			// Returns 0 on success or an error code. The steps are: refuse a second open, parse
			// the setting, check the license where required, check protocol and port combinations,
			// build the matching Communication, open it, and only then store it and pick sync or
			// async mode.
			Monitor.Enter (m_oLock);
			bool bChange = false;
			int nReturn = 0;

			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				try
				{
					Communication oCommunication = null;

					//既にオープンしていたら異常終了
					if (m_oCommunication != null)
					{
						// A port that is already open is never replaced; ClosePort must run first.
						nReturn = Const.Error.COMMUNICATION_OPENED;
						return nReturn;
					}

					//設定値解析
					if (AnalyzeSetting (m_sSetting) == false)
					{
						nReturn = Const.Error.COMMUNICATION_SETTING;
						return nReturn;
					}

					//通信開始前の認証チェック
					if (ComponentType == EnumComponentType.MLWebComponent || (ComponentType == EnumComponentType.MLComponent && m_sPortType == "DRVX"))
					{

						// License validation applies to the web component and to the MLComponent
						// on a DRVX port; without license information the call returns 31 before
						// validating anything.
						if (m_oLicenseInformation == null) {
							// local path オブジェクトの作成失敗
							nReturn = 31;
							return nReturn;
						}

						// DRVXかどうか
						bool bIsMLWebDRVX = (m_sPortType == "DRVX" ? true : false);

						// ドライバ印刷以外の場合は、ドライバ印刷としている場合でも重ロック管理をしない（ドライバー印刷のみ運用中に重ロック管理を行う。
						EnumAuthenticateResult eAuthenticateResult = m_oLicenseInformation.DoValidate (bIsMLWebDRVX);
						// Any result other than OK is mapped by ConvertAuthenticateResult, and the
						// port stays unopened.
						if (eAuthenticateResult != EnumAuthenticateResult.OK)
						{
							//認証エラー
							nReturn = ConvertAuthenticateResult (eAuthenticateResult);
							return nReturn;
						}
					}

					//USB不正エラー
					if (m_sPortType == "USB" && m_eProtocol != Protocols.Status4)
					{
						// A USB port is accepted only with the Status4 protocol.
						nReturn = Const.Error.COMMUNICATION_PROTOCOL;
						return nReturn;
					}

					//LAN不正エラー
					if (m_sPortType == "LAN" && m_eProtocol == Protocols.Status3 && m_nLanPort2 != -1)
					{
						// A LAN port using Status3 may not have a second port number configured.
						nReturn = Const.Error.COMMUNICATION_PROTOCOL;
						return nReturn;
					}

					//通信オブジェクトのインスタンスを生成
					if (m_sPortType == "COM")
					{
						oCommunication = new CommunicationSerial (m_sComPort , m_nBaudRate , m_eParity , m_nDataBits , m_eStopBits);
					}
					else if (m_sPortType == "LAN")
					{
						CommunicationTcpIp oTcpIp = null;

						// A port value of -1 means it was not given, so the constructor overload
						// follows how many ports were set: none, only the first, or both.
						if (m_nLanPort1 == -1)
						{
							oTcpIp = new CommunicationTcpIp (m_sIpAddress);
						}
						else if (m_nLanPort2 == -1)
						{
							oTcpIp = new CommunicationTcpIp (m_sIpAddress , m_nLanPort1);
						}
						else
						{
							oTcpIp = new CommunicationTcpIp (m_sIpAddress , m_nLanPort1 , m_nLanPort2);
						}
						oCommunication = oTcpIp;
					}
					else if (m_sPortType == "DRV")
					{
						oCommunication = new CommunicationDriver (m_sDrivername) { SpoolDocumentName = m_sSpoolDocumentName };
					}
					else if (m_sPortType == "DRVX")
					{
						oCommunication = new CommunicationDocument (m_oPrinterManager , m_sDrivername);
					}
					else if (m_sPortType == "FILE")
					{
						CommunicationFile oFile = null;

						// File mode 0 overwrites the target file; any other value appends to it.
						if (m_nFilemode == 0)
						{
							oFile = new CommunicationFile (m_sFilename , CommunicationFile.WritingModes.Overwrite);
						}
						else
						{
							oFile = new CommunicationFile (m_sFilename , CommunicationFile.WritingModes.Append);
						}
						oCommunication = oFile;
					}
					else if (m_sPortType == "USB")
					{
						CommunicationUsb oUsb = null;

						// The USB overload is chosen by which of PID and serial number are set,
						// passing null for whichever one is missing.
						if (string.IsNullOrEmpty (m_sPID) == true && string.IsNullOrEmpty (m_sSerialNumber) == true)
						{
							oUsb = new CommunicationUsb ();
						}
						else if (string.IsNullOrEmpty (m_sPID) == false && string.IsNullOrEmpty (m_sSerialNumber) == true)
						{
							oUsb = new CommunicationUsb (m_sPID , null);
						}
						else if (string.IsNullOrEmpty (m_sPID) == true && string.IsNullOrEmpty (m_sSerialNumber) == false)
						{
							oUsb = new CommunicationUsb (null , m_sSerialNumber);
						}
						else
						{
							oUsb = new CommunicationUsb (m_sPID , m_sSerialNumber);
						}
						oCommunication = oUsb;
					}
					else if (m_sPortType == "BT")
					{
						oCommunication = new CommunicationBluetooth(m_sBluetoothDeviceAddress);
					}
					else if (m_sPortType == "CLP")
					{
						// Cloud printing is refused in synchronous mode (SyncMode 0) before any
						// SAS client is created.
						if (SyncMode == 0)
						{
							// 同期実行では実行できない機能です
							nReturn = Const.Error.CODE_DONOT_SUPORT;
							return nReturn;
						}

						// SAS接続クライアント作成、設定する
						int nRet = SetSasClpManager ();
						// A non-zero result from setting up the SAS client is returned unchanged
						// as this call's result.
						if (nRet != 0)
						{
							nReturn = nRet;
							return nReturn;
						}

						int iClpDeviceId = -1;
						// 文字列のClpDeviceIdを数値に変換する 失敗した場合は、値は -1 が入る
						if (!int.TryParse (m_sClpDeviceId , out iClpDeviceId))
						{
							iClpDeviceId = -1;
						}

						oCommunication = new CommunicationCloudPrinter(m_sSpoolDocumentName,m_sClpName, m_sClpGroupName, iClpDeviceId, m_sThreadId);

					}
					else
					{
						//通信コードが未定義
						nReturn = Const.Error.COMMUNICATION_DONOTDEVICE;
						return nReturn;
					}

					//ドライバーの有効化
					m_oPrinterManager.EnablePrinterDriver = (oCommunication is CommunicationDocument);
					// プロトコル
					oCommunication.Protocol = ConvertProtocols (m_eProtocol);
					// タイムアウト値
					oCommunication.TimeOut = m_nTimeout * 1000;
					
					// 通信をオープンする。
					try
					{
						// Each exception type from Open maps to its own return code; every path
						// returns before m_oCommunication is assigned, so a failed open leaves the
						// controller unopened and the call can be retried.
						oCommunication.Open ();
					}
					catch (CommunicationException)
					{
						//ポートオープンエラー
						nReturn = Const.Error.COMMUNICATION_OPEN;
						return nReturn;
					}
					catch(TimeoutException)
					{
						// クラウドプリンタ接続の際、応答が規定時間内にかえってこなかった場合は、タイムアウトにする
						nReturn = Const.Error.CODE_SAS_TIMEOUT;
						return nReturn;
					}
					catch(SasException ex)
					{
						// クラウドプリンタ接続の際、SASの例外が発生した場合
						nReturn = Const.Error.CODE_SAS_ERROR;

						// The SAS error's status and detail message are stored as the cloud API
						// result so callers can read why the connection failed.
						SetCloudAPIResult(ex.ErrorResponse.Status.ToString(),ex.DetailMessage, false);
						return nReturn;
					}
					catch(System.Net.WebException)
					{
						// A WebException is explained from the exception the SAS manager recorded,
						// if any; a SasException supplies status and detail, a plain WebException
						// only sets the HTTP-response flag, and anything else supplies just its
						// message.
						if (m_oSasClpManager.GetSasAccessException != null)
						{

							string sStatus = string.Empty;
							string sDetailMessage = string.Empty;
							bool bHttpWebResponseResult = false;

							// クラウドプリンタ接続の際 SAS の例外が発生した場合(SAS の例外が発生している場合は、以下の例外がでていると、想定できる。)
							if (m_oSasClpManager.GetSasAccessException is SasException ex)
							{
								sStatus = ex.ErrorResponse.Status.ToString();
								sDetailMessage = ex.DetailMessage;

							}
							else if(m_oSasClpManager.GetSasAccessException is System.Net.WebException ex2)
							{
								// WebException は、SasException にラップされ、発生している。
								// ここでは念のための例外処理

								if (ex2.Response is System.Net.HttpWebResponse wresponse)
								{
									sStatus = string.Empty;
								}

								sDetailMessage = string.Empty;
								bHttpWebResponseResult = true;
							}
							else
							{
								sStatus = string.Empty;
								sDetailMessage = m_oSasClpManager.GetSasAccessException.Message;

							}
							SetCloudAPIResult(sStatus, sDetailMessage, bHttpWebResponseResult);
						}

						//ポートオープンエラー
						nReturn = Const.Error.COMMUNICATION_OPEN;
						return nReturn;
					}

					// The connection is stored only after Open succeeded.
					m_oCommunication = oCommunication;

					//Layout依存のAPI情報を削除
					SetCloudAPIResult();

					//同期非同期の判定
					if (SyncMode == 0)
					{
						// SyncMode 0 makes all later output calls run inline; any other value
						// starts the worker, and those calls then only queue their work.
						m_bSync = true;
					}
					else
					{
						m_bSync = false;

						//非同期処理
						m_oWorker.RunWorkerAsync ();
					}

					return nReturn;
				}
				finally
				{
					//ログ出力
					if (this.m_bIsLog == true)
					{
						// The log finally runs on every return path, so the code it records is the
						// final nReturn; the protocol text is empty unless the protocol is Status3
						// or Status4.
						string sProtocol = string.Empty;
						if (m_eProtocol == Protocols.Status3) { sProtocol = "Status3"; }
						else if (m_eProtocol == Protocols.Status4) { sProtocol = "Status4"; }
						string[] arrLogData = new string[6] {
							GetNowtimeString(),
							"OpenPort",
							nReturn.ToString(),
							m_sSetting ,
							sProtocol ,
							m_nTimeout.ToString()
						};
						WriteLogfile(m_sLogFile , arrLogData);
					}
				}

			}
			finally
			{
				// The trace and Windows font log handlers are created only after a successful
				// open; this runs after the log line and before the lock is released.
				if (nReturn == 0)
				{
					//内部トレース書き込みのためのオブジェクト作成
					CreateTraceLogHandler ();
				}

				//Windowsフォントログ出力用のオブジェクト作成
				if (nReturn == 0)
				{
					CreateWindowsFontLogHandler ();
				}

				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}
		}

		//
		//	機能; クローズ
		//

		public int ClosePort ()
		{
			// Closes the port, stops the asynchronous worker if it is running and clears
			// m_oCommunication; the trace log handler is disposed only when the result is 0.
			Monitor.Enter (m_oLock);
			bool bChange = false;
			int nReturn = 0;
			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				try
				{
					if (m_oCommunication == null)
					{
						//未オープンエラー
						nReturn = Const.Error.COMMUNICATION_UNOPEN;
						return nReturn;
					}

					//通信をクローズする。
					if (m_oCommunication.Close () == false)
					{
						//ポートクローズエラー

						//クラウドプリンタの場合
						if(m_oCommunication is CommunicationCloudPrinter oCloudPrinter)
						{
							//クラウドプリンタが見つからねない場合
							if(oCloudPrinter.CloudPrinterFound == false)
							{
								// For a cloud printer that was not found, this returns early, so
								// m_oCommunication is not cleared on this path.
								nReturn = Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME;
								return nReturn;
							}
						}

						nReturn = Const.Error.COMMUNICATION_CLOSE;
					}
					//非同期動作状態の場合は、非同期処理を終了させる。
					if(m_bSync == false && m_oWorker != null && m_oWorker.IsBusy == true)
					{
						// m_bStop is reset, cancellation is requested, and the loop polls every
						// 100 ms until the worker is no longer busy or m_bStop has been set
						// elsewhere.
						m_bStop = false;
						m_oWorker.CancelAsync();
						while(m_oWorker.IsBusy == true && m_bStop == false)
						{
							Thread.Sleep(100);
						}
					}
					//TCP/IPの二次ポート開放処理対策
					if(m_oCommunication is CommunicationTcpIp)
					{
						//開放処理をスリープ
						Thread.Sleep(200);
					}

					//Layout依存のAPI情報を削除
					SetCloudAPIResult();

					m_oCommunication = null;

					return nReturn;
				}
				catch (TimeoutException)
				{
					// A timeout returns 221 for a cloud printer port and 201 for other ports; like
					// the other catches below, it leaves m_oCommunication set.
					if (m_oCommunication != null && m_oCommunication is CommunicationCloudPrinter)
					{
						nReturn = 221;	// CLOUD_PORT_CLOSE_TIMEOUT_ERROR？
					}
					else
					{
						nReturn = 201;	// TIMEOUT_ERROR
					}
					return nReturn;
				}
				catch (SasException)
				{
					// クラウドプリンタ切断時にSASの例外が発生した場合
					nReturn = Const.Error.CODE_SAS_ERROR;
					return nReturn;
				}
				catch (CommunicationException)
				{
					//ポートクローズエラー
					nReturn = Const.Error.COMMUNICATION_CLOSE;
					return nReturn;
				}
				finally
				{
					//ログ出力
					if (this.m_bIsLog == true)
					{
						string[] arrLogData = new string[3] {
							GetNowtimeString(),
							"ClosePort",
							nReturn.ToString()
						};
						WriteLogfile(m_sLogFile , arrLogData);
					}
				}

			}
			finally
			{
				if (nReturn == 0)
				{
					//内部トレース書き込みのためのオブジェクト破棄
					DisposeTraceLogHandler ();
				}

				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}
		}

		//
		//	機能：●出力
		//

		//●出力の実行
		public int Output ()
		{
			// Prints the current layout. CreateOutputParam captures the current settings, so later
			// property changes do not affect a queued job. In async mode the call returns 0 as
			// soon as the job is queued, and the print result is produced later by the worker.
			Monitor.Enter (m_oLock);
			bool bChange = false;
			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				int nReturn = 0;
				try
				{
					//未オープンなら異常終了
					if (m_oCommunication == null)
					{
						//未オープンエラー
						nReturn = Const.Error.COMMUNICATION_UNOPEN;
						return nReturn;
					}

					//パラメータ整理
					OutputParam oOutputParam = CreateOutputParam ();

					//同時実行判定
					if (m_bSync == true)
					{
						//同時実行
						nReturn = OutputPrc (OutputTypes.Layout , oOutputParam);
					}
					else
					{
						//非同期実行
						OutParam oOutParam = new OutParam () { MethodType = MethodTypes.Output , OutputParam = oOutputParam };
						// The queue is locked on its own because the worker thread reads it while
						// this instance lock is held by other callers.
						lock (m_oOutQueue)
						{
							m_oOutQueue.Enqueue (oOutParam);
						}
					}

					return nReturn;
				}
				finally
				{
					//ログ出力
					if (m_bIsLog == true && m_bSync == true)
					{
						//PRNDATAの作成
						string sPrnData = "";
						// A non-empty m_sPrnData wins; otherwise the array is joined with a
						// leading "|" per item, so {"A","B"} logs as "|A|B".
						if (string.IsNullOrEmpty (m_sPrnData) == false)
						{
							sPrnData = m_sPrnData;
						}
						else if (m_oPrnDataArray != null)
						{
							foreach (string sData in m_oPrnDataArray)
							{
								sPrnData += "|" + sData;
							}
						}

						string[] arrLogData = new string[14] {
							GetNowtimeString(),
							"Output",
							nReturn.ToString(),
							GetLayoutFullPath(m_sLayoutFile),
							m_sDarkness,
							m_sSpeed,
							Offset,
							m_nMultiCut.ToString(),
							m_bSortMark.ToString(),
							m_bHeaderTailSetting.ToString() ,
							GetFormoverlayString(m_eFormoverlay),
							GetPrintTaxRate(m_oMLComponentSettings),
							GetPrnDataTypeString(m_ePrnDataType),
							sPrnData
						};
						WriteLogfile(m_sLogFile , arrLogData);
					}
				}

			}
			finally
			{
				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}
		}
        #region  ML分割印刷用の出力関数
		//分割ジョブで接続した際に出力する際に使用するメソッド
        public int OutputDividePrintJobFile()
        {
            // Split-print output always runs synchronously through OutputPrc, whatever m_bSync
            // says, and writes no log line.
            Monitor.Enter(m_oLock);
            bool bChange = false;
            try
            {
                bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

                int nReturn = 0;

                //未オープンなら異常終了
                if (m_oCommunication == null)
                {
                    //未オープンエラー
                    nReturn = Const.Error.COMMUNICATION_UNOPEN;
                }
                else
                {
                    //パラメータ整理
                    OutputParam oOutputParam = CreateOutputParam();
                    //同時実行
                    nReturn = OutputPrc(OutputTypes.Layout, oOutputParam);
                }
                return nReturn;

            }
            finally
            {
                if (bChange == true)
                {
                    m_oCultureController.RestoreCurrentThreadCulture();
                }
                Monitor.Exit(m_oLock);
            }
        }

        #endregion

		//●ヘッダ印刷
		public int OutputHeader ()
		{
			// Prints the header in the same way Output prints the layout; its log line includes
			// HeaderFile instead of the header/tail and overlay fields.
			Monitor.Enter (m_oLock);
			bool bChange = false;
			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				int nReturn = 0;
				try
				{
					//未オープンなら異常終了
					if (m_oCommunication == null)
					{
						//未オープンエラー
						nReturn = Const.Error.COMMUNICATION_UNOPEN;
						return nReturn;
					}

					//パラメータ整理
					OutputParam oOutputParam = CreateOutputParam ();

					//同時実行判定
					if (nReturn == 0)
					{
						if (m_bSync == true)
						{
							//同時実行
							nReturn = OutputPrc (OutputTypes.Header , oOutputParam);
						}
						else
						{
							//非同期実行
							OutParam oOutParam = new OutParam () { MethodType = MethodTypes.OutputHeader , OutputParam = oOutputParam };
							lock (m_oOutQueue)
							{
								m_oOutQueue.Enqueue (oOutParam);
							}
						}
					}

					return nReturn;
				}
				finally
				{
					//ログ出力
					if (m_bIsLog == true && m_bSync == true)
					{
						//PRNDATAの作成
						string sPrnData = "";
						if (string.IsNullOrEmpty (m_sPrnData) == false)
						{
							sPrnData = m_sPrnData;
						}
						else if (m_oPrnDataArray != null)
						{
							foreach (string sData in m_oPrnDataArray)
							{
								sPrnData += "|" + sData;
							}
						}

						string[] arrLogData = new string[13] {
							GetNowtimeString(),
							"OutputHeader",
							nReturn.ToString(),
							GetLayoutFullPath(m_sLayoutFile),
							m_sDarkness,
							m_sSpeed,
							Offset,
							m_nMultiCut.ToString(),
							m_bSortMark.ToString(),
							GetPrintTaxRate(m_oMLComponentSettings),
							HeaderFile,
							GetPrnDataTypeString(m_ePrnDataType),
							sPrnData
						};
						WriteLogfile(m_sLogFile , arrLogData);
					}
				}

			}
			finally
			{
				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}
		}

		//●テール印刷
		public int OutputTail ()
		{
			// Prints the tail in the same way OutputHeader prints the header; its log line
			// includes TailFile.
			Monitor.Enter (m_oLock);
			bool bChange = false;
			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				int nReturn = 0;
				try
				{
					//未オープンなら異常終了
					if (m_oCommunication == null)
					{
						//未オープンエラー
						nReturn = Const.Error.COMMUNICATION_UNOPEN;
						return nReturn;
					}

					//パラメータ整理
					OutputParam oOutputParam = CreateOutputParam ();

					//同時実行判定
					if (nReturn == 0)
					{
						if (m_bSync == true)
						{
							//同時実行
							nReturn = OutputPrc (OutputTypes.Tail , oOutputParam);
						}
						else
						{
							//非同期実行
							OutParam oOutParam = new OutParam () { MethodType = MethodTypes.OutputTail , OutputParam = oOutputParam };
							lock (m_oOutQueue)
							{
								m_oOutQueue.Enqueue (oOutParam);
							}
						}
					}

					return nReturn;
				}
				finally
				{
					//ログ出力
					if (m_bIsLog == true && m_bSync == true)
					{
						//PRNDATAの作成
						string sPrnData = "";
						if (string.IsNullOrEmpty (m_sPrnData) == false)
						{
							sPrnData = m_sPrnData;
						}
						else if (m_oPrnDataArray != null)
						{
							foreach (string sData in m_oPrnDataArray)
							{
								sPrnData += "|" + sData;
							}
						}

						string[] arrLogData = new string[13] {
							GetNowtimeString(),
							"OutputTail",
							nReturn.ToString(),
							GetLayoutFullPath(m_sLayoutFile),
							m_sDarkness,
							m_sSpeed,
							Offset,
							m_nMultiCut.ToString(),
							m_bSortMark.ToString(),
							GetPrintTaxRate(m_oMLComponentSettings),
							TailFile,
							GetPrnDataTypeString(m_ePrnDataType),
							sPrnData
						};
						WriteLogfile(m_sLogFile , arrLogData);
					}
				}
			}
			finally
			{
				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}
		}

		//●拡張出力（文字列）
		public int ExOutput (string Command)
		{
			// Sends a string command through ExOutputPrc, or queues it in async mode; only the
			// result code is logged, never the command.
			Monitor.Enter (m_oLock);
			bool bChange = false;
			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				int nReturn = 0;
				try
				{
					//未オープンなら異常終了
					if (m_oCommunication == null)
					{
						//未オープンエラー
						nReturn = Const.Error.COMMUNICATION_UNOPEN;
						return nReturn;
					}
					else
					{
						//同時実行判定
						if (m_bSync == true)
						{
							//同時実行
							nReturn = ExOutputPrc (Command);
						}
						else
						{
							//非同期実行
							OutParam oparam = new OutParam () { MethodType = MethodTypes.ExOutput , StringCommand = Command };
							lock (m_oOutQueue)
							{
								m_oOutQueue.Enqueue (oparam);
							}
						}
						return nReturn;
					}
				}
				finally
				{
					//ログ出力
					if (m_bIsLog == true && m_bSync == true)
					{
						string[] arrLogData = new string[3] {
							GetNowtimeString(),
							"ExOutput",
							nReturn.ToString()
						};
						WriteLogfile(m_sLogFile , arrLogData);
					}
				}
			}
			finally
			{
				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}
		}

		//●拡張出力（バイナリ）
		public int ExOutputB (ref Byte[] Command)
		{
			// Binary counterpart of ExOutput; the array is passed by ref but the method does not
			// reassign it.
			Monitor.Enter (m_oLock);
			bool bChange = false;
			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				int nReturn = 0;
				try
				{
					//未オープンなら異常終了
					if (m_oCommunication == null)
					{
						//未オープンエラー
						nReturn = Const.Error.COMMUNICATION_UNOPEN;
						return nReturn;
					}
					else
					{
						//同時実行判定
						if (m_bSync == true)
						{
							//同時実行
							nReturn = ExOutputPrc (Command);
							// For byte input, an empty command is reported as CODE_INVALID_ARRAY
							// rather than CODE_COMMAND_EMPTY.
							if (nReturn == Const.Error.CODE_COMMAND_EMPTY)
							{
								nReturn = Const.Error.CODE_INVALID_ARRAY;
							}
						}
						else
						{
							//非同期実行
							OutParam oparam = new OutParam () { MethodType = MethodTypes.ExOutputB , ByteCommand = Command.Clone () as byte[] };
							lock (m_oOutQueue)
							{
								m_oOutQueue.Enqueue (oparam);
							}
						}
						return nReturn;
					}
				}
				finally
				{
					//ログ出力
					if (m_bIsLog == true && m_bSync == true)
					{
						string[] arrLogData = new string[3] {
							GetNowtimeString(),
							"ExOutputB",
							nReturn.ToString()
						};
						WriteLogfile(m_sLogFile , arrLogData);
					}
				}
			}
			finally
			{
				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}

		}

		//
		//	機能　拡張入力（Status4のみ対応）
		//

		public object ExInput (int Type , int Length)
		{
			// Returns buffered input as a Shift_JIS string (Type 0), a hex string (Type 2) or raw
			// bytes (any other Type); a closed port returns an empty value of the matching kind.
			Monitor.Enter (m_oLock);
			bool bChange = false;
			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				//未オープンなら空データを返す
				if (m_oCommunication == null)
				{
					if (Type == 0 || Type == 2)
					{
						return string.Empty;
					}
					return new byte[0];
				}
				else
				{
					byte[] result = new byte[0];

					int nlengths = Length;
					//USBドライバでは取得済みデータをlengthを超えて返す
					if (m_oCommunication is CommunicationUsb)
					{
						// For USB the Length argument is ignored and everything available is
						// drained through the loop below.
						nlengths = 0;
					}

					// The timeout is set to 0 while reading and restored in the finally, even when
					// a read throws.
					long nTimeout = m_oCommunication.TimeOut;
					try
					{

						m_oCommunication.TimeOut = 0;

						if (nlengths > 0)
						{
							result = m_oCommunication.GetInputData (nlengths);
						}
						else
						{
							// Chunks are appended until a read returns null or an empty array;
							// chunks of 3 and then 2 bytes give a 5-byte result.
							while (true)
							{
								byte[] tmp = m_oCommunication.GetInputData (0);

								if (tmp == null)
								{
									break;
								}
								else if (tmp.Length == 0)
								{
									break;
								}
								else
								{
									int nOldLength = result.Length;

									Array.Resize (ref result , result.Length + tmp.Length);
									tmp.CopyTo (result , nOldLength);
								}
							}
						}

					}
					finally
					{
						m_oCommunication.TimeOut = nTimeout;
					}

					if (Type == 0)
					{
						return m_oMLEncoding.Encoding.GetString (result);
					}
					else if (Type == 2)
					{
						return LibString.ToHexStringFromBytes (result);
					}
					else
					{
						return result;
					}
				}

			}
			finally
			{
				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}

		}

		//
		//	機能　拡張入力（Status4のみ対応）
		//

		public int ExInputCount ()
		{
			// Returns the number of buffered input bytes reported by the communication object, or
			// 0 when the port is not open.
			Monitor.Enter (m_oLock);
			bool bChange = false;
			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				//未オープンなら0を返す
				if (m_oCommunication == null)
				{
					return 0;
				}
				else
				{
					return m_oCommunication.GetInputCount ();
				}

			}
			finally
			{
				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}
		}

		//
		//	機能：文字列送信
		//

		public object SendStringData (int Type , string Command , int Length , string EndChar)
		{
			// Sends a string command and returns the reply converted by Type like ExInput. In
			// async mode the command is only queued and the reply is empty. Any non-zero code is
			// passed to the exception handler before the reply is returned.
			Monitor.Enter (m_oLock);
			bool bChange = false;
			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				int nReturn = 0;
				Byte[] result = new Byte[0];

				try
				{
					//未オープンなら異常終了
					if (m_oCommunication == null)
					{
						//未オープンエラー
						nReturn = Const.Error.COMMUNICATION_UNOPEN;
					}
					else
					{
						//同時実行判定
						if (m_bSync == true)
						{
							//同時実行
							nReturn = SendDataPrc (Command , Length , EndChar , out result);
						}
						else
						{
							//非同期実行
							OutParam oparam = new OutParam () { MethodType = MethodTypes.SendStringData , InputDataType = Type , StringCommand = Command , Length = Length , EndChar = EndChar };
							lock (m_oOutQueue)
							{
								m_oOutQueue.Enqueue (oparam);
							}
						}
					}
				}
				finally
				{
					//ログ出力
					if (m_bIsLog == true && m_bSync == true)
					{
						string[] arrLogData = new string[3] {
							GetNowtimeString(),
							"SendStringData",
							nReturn.ToString()
						};
						WriteLogfile(m_sLogFile , arrLogData);
					}
				}

				if (nReturn != 0)
				{
					m_oComponentException.ExceptionExecute (nReturn , ConvertMLComponentExceptionMessage (nReturn));
				}

				if (Type == 0)
				{
					return m_oMLEncoding.Encoding.GetString (result);
				}
				else if (Type == 2)
				{
					return LibString.ToHexStringFromBytes (result);
				}
				else
				{
					return result;
				}
			}
			finally
			{
				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}

		}

		//
		//	機能：バイナリ送信
		//

		public object SendRawData (int Type , ref Byte[] Command , int Length , string EndChar)
		{
			// Binary counterpart of SendStringData; the null-conditional Clone lets a null array
			// be queued without throwing here.
			Monitor.Enter (m_oLock);
			bool bChange = false;
			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				int nReturn = 0;
				Byte[] result = new Byte[0];

				try
				{
					//未オープンなら異常終了
					if (m_oCommunication == null)
					{
						//未オープンエラー
						nReturn = Const.Error.COMMUNICATION_UNOPEN;
					}
					else
					{
						//同時実行判定
						if (m_bSync == true)
						{
							//同時実行
							nReturn = SendDataPrc (Command , Length , EndChar , out result);
							// As in ExOutputB, an empty command is reported as CODE_INVALID_ARRAY.
							if (nReturn == Const.Error.CODE_COMMAND_EMPTY)
							{
								nReturn = Const.Error.CODE_INVALID_ARRAY;
							}
						}
						else
						{
							//非同期実行
							OutParam oparam = new OutParam () { MethodType = MethodTypes.SendRawData , InputDataType = Type , ByteCommand = Command?.Clone () as byte[] , Length = Length , EndChar = EndChar };
							lock (m_oOutQueue)
							{
								m_oOutQueue.Enqueue (oparam);
							}
						}
					}

				}
				finally
				{
					//ログ出力
					if (m_bIsLog == true && m_bSync == true)
					{
						string[] arrLogData = new string[3] {
							GetNowtimeString(),
							"SendRawData",
							nReturn.ToString()
						};
						WriteLogfile(m_sLogFile , arrLogData);
					}
				}

				if (nReturn != 0)
				{
					m_oComponentException.ExceptionExecute (nReturn , ConvertMLComponentExceptionMessage (nReturn));
				}

				if (Type == 0)
				{
					return m_oMLEncoding.Encoding.GetString (result);
				}
				else if (Type == 2)
				{
					return LibString.ToHexStringFromBytes (result);
				}
				else
				{
					return result;
				}
			}
			finally
			{
				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}

		}

        
        //
        //	機能　プリンタ状態取得
        //

        public int GetStatus(ref string Status)
		{
			// Status is cleared first, so it stays empty on any error and in async mode, where the
			// request is only queued and 0 is returned.
			Monitor.Enter (m_oLock);
			bool bChange = false;

			try
			{
				bChange = m_oCultureController.ChangeCurrentThreadCultureToMLCulture ();

				Status = "";
				int nReturn = 0;
				try
				{
					//未オープンなら異常終了
					if (m_oCommunication == null)
					{
						//未オープンエラー
						nReturn = Const.Error.COMMUNICATION_UNOPEN;
						return nReturn;
					}

					// Driver, document and file ports cannot report printer status, so they get
					// CODE_DONOT_SUPORT.
					if (m_oCommunication is CommunicationDriver || m_oCommunication is CommunicationDocument || m_oCommunication is CommunicationFile)
					{
						//この通信方式では実行できない機能です
						nReturn = Const.Error.CODE_DONOT_SUPORT;
						return nReturn;
					}

					//同時実行判定
					if (m_bSync == true)
					{
						//同時実行
						string sStatus = string.Empty;
						nReturn = GetStatusPrc (out sStatus);
						Status = sStatus;
					}
					else
					{
						//非同期実行
						OutParam oparam = new OutParam () { MethodType = MethodTypes.GetStatus };
						lock (m_oOutQueue)
						{
							m_oOutQueue.Enqueue (oparam);
						}
					}

					return nReturn;
				}
				finally
				{
					//ログ出力
					if (m_bIsLog == true && m_bSync == true)
					{
						string[] arrLogData = new string[4] {
							GetNowtimeString(),
							"GetStatus",
							nReturn.ToString(),
							Status
						};
						WriteLogfile(m_sLogFile , arrLogData);
					}
				}

			}
			finally
			{
				if (bChange == true)
				{
					m_oCultureController.RestoreCurrentThreadCulture ();
				}
				Monitor.Exit (m_oLock);
			}
		}


		
		#endregion
	}
}
