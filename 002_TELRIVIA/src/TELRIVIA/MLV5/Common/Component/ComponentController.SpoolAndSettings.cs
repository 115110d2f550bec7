/*
 * Pauses or resumes a printer spool and cancels queued print jobs, either on a local Windows print
 * queue through System.Printing or on a cloud printer through the shared SAS controller. It also
 * holds the static common settings, print-data rows, trace-log settings and the parser for
 * connection setting strings. Both spool methods take m_oLock and switch the thread culture before
 * validating. They then branch on driver type: PDRV and DRV use GetPrintQueue, and any other
 * accepted type parses the name, prepares m_oSasClpManager, fetches the printer list and calls the
 * cloud API. Cloud outcomes are reported through SetCloudAPIResult, and each spool method logs its
 * result code and restores the culture in its finally block. AnalyzeSetting dispatches on the
 * setting prefix and writes m_sPortType only after that branch has passed all of its checks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Linq;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Resources;
using System.Windows;
using System.Printing;
using System.Management;
using System.Runtime.InteropServices;
using System.Net;
using System.IO.Ports;

using TELRIVIA.MLV5.Common.Transfer.Sas;
using TELRIVIA.MLV5.Common.Transfer.SasClp;
using TELRIVIA.MLV5.Common.App.Data;
using TELRIVIA.MLV5.Common.Printer;
using TELRIVIA.MLV5.Common.CloudPrinter;

namespace TELRIVIA.MLV5.Common.Component
{
    /// <summary>
    /// 內部呼叫的功能類別。基本上沿用舊元件的按鈕執行功能。由這裡統一進行呼叫。
    /// </summary>
    internal partial class ComponentController:ComponentControllerBase 
    {
        /// <summary>
        /// 印字中断
        /// </summary>
        /// <param name="PrinterDriverType">プリンタードライバー種別</param>
        /// <param name="PrinterDriverName">プリンタードライバー名</param>
        /// <param name="PauseType">中断種別</param>
        /// <returns>実行結果</returns>
        public int PrinterSpoolPause( int PrinterDriverType , string PrinterDriverName , int PauseType ) {

            // Starts as success and is overwritten by each failing step; the finally block logs
            // whatever value nRet holds when the method leaves.
            int nRet = Const.Error.SUCCEED;

            // ClearPrintJob locks the same object, so the two methods never run at the same time
            // on one controller and never share m_oSasClpManager, its Data or the thread culture
            // across calls.
            lock( m_oLock ) {

                // Records whether the culture was actually switched, so the finally block restores
                // it only in that case.
                bool bIsChangeCurrentThreadCulture = false;

                try {

                    // 出力する文字列をMLComponentに合わせて出力させる(m_Operation.OnErrorMessageの値を決定する前に実行する)
                    bIsChangeCurrentThreadCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

                    // Values 0 to 2 pass; PDRV and DRV take the print-queue branch, and any other
                    // value in this range takes the cloud branch below.
                    if ( PrinterDriverType < 0 || PrinterDriverType > 2 ) {
                        nRet = Const.Error.CODE_PRINTER_INVALID_DRIVERTYPE; return nRet;
                    }

                    if ( string.IsNullOrWhiteSpace(PrinterDriverName) ) {
                        nRet = Const.Error.CODE_PRINTER_UNSPECIFIED_DRIVERNAME; return nRet;
                    }

                    // Any value other than the two pause constants is rejected here, before any
                    // queue lookup or network call.
                    if ( PauseType != Const.SpoolPauseType.Pause &&
                        PauseType != Const.SpoolPauseType.Resume
                    ) {
                        nRet = Const.Error.CODE_PRINTER_INVALID_PAUSETYPE; return nRet;
                    }

                    // PCドライバー・Bluetoothドライバー/USBドライバー時
                    if ( PrinterDriverType == (int)EnumPrinterType.PDRV ||
                        PrinterDriverType == (int)EnumPrinterType.DRV
                    ) {

                        int nResultCode = 0;

                        using PrintQueue oPrinterQueue = GetPrintQueue(PrinterDriverName, out nResultCode);
                        // The using declaration disposes the queue when the enclosing block ends,
                        // early returns included.
                        if ( oPrinterQueue == null ) {
                            // A null queue with result code 0 becomes
                            // CODE_PRINTER_NOTFOUND_DRIVERNAME; a nonzero code from GetPrintQueue
                            // is returned unchanged.
                            nRet = nResultCode == 0 ? Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME : nResultCode;
                            return nRet;
                        }

                        if ( PrinterDriverType == (int)EnumPrinterType.PDRV ) {
                            // Only PDRV checks that the queue's driver is one
                            // IsTelriviaPrinterDriver accepts; DRV queues skip this test.
                            if ( !m_oPrinterManager.IsTelriviaPrinterDriver( oPrinterQueue.QueueDriver.Name ) ) {
                                nRet = Const.Error.CODE_PRINTER_SPECIFIEDDRIVERNAME_NOT_SATOPRINTER; return nRet;
                            }
                        }

                        // Refresh brings the queue's properties up to date from the print server
                        // before it is paused or resumed.
                        oPrinterQueue.Refresh();

                        if ( PauseType == Const.SpoolPauseType.Pause ) {
                            try {
                                // A failed Pause or Resume is turned into a result code rather
                                // than thrown, so control still reaches the finally block and the
                                // code is logged.
                                oPrinterQueue.Pause();
                            }
                            catch ( Exception ex ) {
                                nRet = Const.Error.CODE_PRINTER_PAUSE_FAILED;
                            }
                        }
                        else {
                            try {
                                oPrinterQueue.Resume();
                            }
                            catch ( Exception ex ) {
                                nRet = Const.Error.CODE_PRINTER_RESUME_FAILED;
                            }
                        }
                    }
                    else {

                        string sClpPrinterName;
                        string sClpGroupName;
                        int nDeviceId;

                        // Splits the name into printer name, group name and device id; a name that
                        // cannot be split is rejected before any network call.
                        if ( !AnalyzeCloudPrinterDriverName( PrinterDriverName, out sClpPrinterName, out sClpGroupName, out nDeviceId ) ) {
                            nRet = Const.Error.CODE_PRINTER_INVALID_DRIVERNAME;
                            return nRet;
                        }

                        // Prepares m_oSasClpManager; any code other than success is returned as it
                        // is.
                        nRet = SetSasClpManager();

                        if ( nRet != Const.Error.SUCCEED ) {
                            return nRet;
                        }

                        SasClpController oCloudClp = m_oSasClpManager;

                        // The same thread id is passed to every cloud call made for this request.
                        string sThreadId = m_sThreadId;
                        List<SasClpDataPrinter> clpDataPrinters;
                        try {
                            // Fills oCloudClp.Data.Printers, which is read after the call; a
                            // timeout returns CODE_SAS_TIMEOUT.
                            oCloudClp.GetPrintersOnlyPrinterList( sThreadId, true, false );
                        }
                        catch ( TimeoutException ) {
                            nRet = Const.Error.CODE_SAS_TIMEOUT;
                            return nRet;
                        }
                        finally {
                            // Runs on success, timeout or any other exception, so the printer-list
                            // HTTP status is recorded in every case; with no response the status
                            // is an empty string. A later SetCloudAPIResult in the outer catch can
                            // overwrite it.
                            string sHTTPStatus = oCloudClp.Data.PrintersResponse?.Status.ToString() ?? string.Empty;
                            SetCloudAPIResult( sHTTPStatus, string.Empty, false );
                        }

                        // Reads the list the call just stored in the shared Data object.
                        clpDataPrinters = oCloudClp.Data.Printers;

                        // An empty or missing printer list skips the pause and, like a printer not
                        // in the list, gives Error_903.
                        if ( clpDataPrinters != null && clpDataPrinters.Any() ) {

                            // printer_nameとgroup_nameで検索
                            SasClpDataPrinter clpDataPrinter;
                            // printer_name
                            if ( !string.IsNullOrWhiteSpace( sClpPrinterName ) ) {
                                // Exact, case-sensitive match on printer name; a null PrinterName
                                // compares as an empty string and so never matches a non-blank
                                // name.
                                IEnumerable<SasClpDataPrinter> qry_printername =
                                    from p in clpDataPrinters
                                    where String.Equals( sClpPrinterName, p.PrinterName ?? "" )
                                    select p;
                                // group_name
                                if ( !string.IsNullOrWhiteSpace( sClpGroupName ) ) {
                                    // With a group, the first printer matching both name and group
                                    // is chosen; without one, the first name match in any group.
                                    // For example, name P1 with no group, where the list holds P1
                                    // in group A and then in group B, selects the one in group A.
                                    clpDataPrinter = qry_printername.
                                    Where( p => String.Equals( sClpGroupName, p.GroupName ?? "" ) ).
                                    FirstOrDefault();
                                }
                                else {
                                    clpDataPrinter = qry_printername.FirstOrDefault();
                                }
                            }
                            // device_id
                            else if ( nDeviceId != (int)ApplicationSas.Clp.DeviceId.UNAVAILABLE ) {
                                // Device id is used only when the printer name is blank and the
                                // parsed id is not UNAVAILABLE.
                                clpDataPrinter =
                                    clpDataPrinters.
                                    Where( p => p.DeviceId == nDeviceId ).
                                    FirstOrDefault();
                            }
                            else {
                                // Neither name nor device id was given, so the lookup yields
                                // nothing and falls to CODE_PRINTER_NOTFOUND_DRIVERNAME.
                                clpDataPrinter = null;
                            }

                            // キャストした結果、該当した
                            if ( clpDataPrinter != null ) {
                                // The status starts at 0 and the code stays empty for the whole
                                // cloud call; both are passed to SetCloudAPIResult after it.
                                int nClpResultStatus = 0;
                                string sClpCode = string.Empty;

                                if ( PauseType == Const.SpoolPauseType.Pause ) {
                                    try {
                                        oCloudClp.PrintPause( sThreadId, clpDataPrinter.DeviceId , false );
                                        // A missing pause response reads as status 0 and is
                                        // compared against NORMAL like any other status.
                                        nClpResultStatus = oCloudClp.Data.PrintPauseResponse?.Status ?? 0;
                                        if ( nClpResultStatus != (int)HttpStatusCodeClp.NORMAL ) {
                                            nRet = Const.Error.CODE_PRINTER_PAUSE_FAILED;
                                        }
                                    }
                                    catch ( TimeoutException ) {
                                        nRet = Const.Error.CODE_SAS_TIMEOUT;
                                        return nRet;
                                    }
                                    catch (Exception) {
                                        // Any non-timeout exception first records an empty result
                                        // with the third argument true, then is rethrown to the
                                        // outer catch, which sets the final code.
                                        SetCloudAPIResult( string.Empty, string.Empty, true );
                                        throw;
                                    }
                                }
                                else {
                                    try {
                                        oCloudClp.PrintResume( sThreadId , clpDataPrinter.DeviceId , false );
                                        nClpResultStatus = oCloudClp.Data.PrintResumeResponse?.Status ?? 0;
                                        if ( nClpResultStatus != (int)HttpStatusCodeClp.NORMAL ) {
                                            nRet = Const.Error.CODE_PRINTER_RESUME_FAILED;
                                        }
                                    }
                                    catch ( TimeoutException ) {
                                        nRet = Const.Error.CODE_SAS_TIMEOUT;
                                        return nRet;
                                    }
                                    catch ( Exception ) {
                                        SetCloudAPIResult( string.Empty, string.Empty, true );
                                        throw;
                                    }
                                }

                                // Reports the status of the pause or resume call; this runs only
                                // when the call did not throw.
                                SetCloudAPIResult( nClpResultStatus.ToString(), sClpCode, false );
                            }
                            else {
                                // The list was not empty but held no printer matching the name,
                                // group or device id.
                                nRet = Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME;
                            }

                        }
                        else {
                            nRet = Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME;
                        }

                    }

                }
                catch ( Exception ex ) {
                    // LastError is set for every exception reaching here. The SasException branch
                    // is taken only for an exception that is both a WebException and a
                    // SasException, and it reports that response's status and detail message.
                    LastError = ex;
                    if ( ex is WebException) {
                        SasException sasException = ex as SasException;
                        if ( sasException != null ) {
                            nRet = Const.Error.CODE_SAS_ERROR;
                            SetCloudAPIResult( sasException.ErrorResponse.Status.ToString() , sasException.DetailMessage, false );
                            return nRet;
                        }
                        // 認証エラー
                        else {
                            nRet = Const.Error.CODE_SAS_EXCEPTION;
                            SetCloudAPIResult( string.Empty, string.Empty, true );
                            return nRet;
                        }
                    }
                    else {
                        // Exceptions that are not WebException get CODE_UNKNOWN_ERROR1 and a
                        // warning in the event log, and no cloud result is written here.
                        nRet = Const.Error.CODE_UNKNOWN_ERROR1;
                        TELRIVIA.MLComponent.EventLog.TryWriteEntry( LastError, EventLogEntryType.Warning );
                    }
                }
                finally {

                    //ログ採取処理
                    if ( m_bIsLog ) {

                        // Each log entry holds a timestamp, the method name and the final result
                        // code, and is written only when m_bIsLog is set.
                        string[] aLog = { GetNowtimeString() , "PrinterSpoolPause", nRet.ToString() };

                        WriteLogfile( m_sLogFile , aLog );
                    }

                    // Restored after logging, so the log entry is written under the switched
                    // culture.
                    if ( bIsChangeCurrentThreadCulture ) {
                        m_oCultureController.RestoreCurrentThreadCulture();
                    }
                }

                // Reached when no earlier return happened, including after a pause or resume
                // failure has been stored in nRet.
                return nRet;
            }
        }

        /// <summary>
        /// プリント キャンセル
        /// PCドライバー・BTドライバー/USBドライバー ：プリント キューに溜まった印字要求をキャンセルします。(プリント キューに溜まっている全ての印字要求がキャンセルされます)
        /// CLP ：クラウドプリンターに登録された印刷要求をキャンセルします。
        /// </summary>
        /// <param name="PrinterDriverType">プリンタードライバー種別</param>
        /// <param name="PrinterDriverName">プリンタードライバー名</param>
        /// <param name="DocumentName">スプールドキュメント名</param>
        /// <returns>実行結果</returns>
        public int ClearPrintJob ( int PrinterDriverType, string PrinterDriverName, string DocumentName="" ) {

            // Same result-code convention, lock and culture handling as PrinterSpoolPause;
            // DocumentName is optional and selects between clearing all jobs and clearing named
            // jobs.
            int nRet = Const.Error.SUCCEED;

            lock ( m_oLock ) {

                bool bIsChangeCurrentThreadCulture = false;

                // This try has no catch of its own; an exception in the print-queue branch outside
                // the Cancel calls propagates to the caller after the finally block logs nRet.
                try {

                    // 出力する文字列をMLComponentに合わせて出力させる(m_Operation.OnErrorMessageの値を決定する前に実行する)
                    bIsChangeCurrentThreadCulture = m_oCultureController.ChangeCurrentThreadCultureToMLCulture();

                   // Same driver-type range as PrinterSpoolPause; there is no further argument to
                   // check, since a blank DocumentName is a valid request.
                   if ( PrinterDriverType < 0 || PrinterDriverType > 2 ) {
                        nRet = Const.Error.CODE_PRINTER_INVALID_DRIVERTYPE; return nRet;
                    }

                    if ( string.IsNullOrWhiteSpace( PrinterDriverName ) ) {
                        nRet = Const.Error.CODE_PRINTER_UNSPECIFIED_DRIVERNAME; return nRet;
                    }

                    // PCドライバー・Bluetoothドライバー/USBドライバー時
                    if ( PrinterDriverType == (int)EnumPrinterType.PDRV ||
                        PrinterDriverType == (int)EnumPrinterType.DRV
                    ) {

                        int nResultCode = 0;

                        using PrintQueue oPrinterQueue = GetPrintQueue( PrinterDriverName , out nResultCode );
                        // Same not-found mapping as PrinterSpoolPause: code 0 becomes
                        // CODE_PRINTER_NOTFOUND_DRIVERNAME and other codes pass through.
                        if ( oPrinterQueue == null ) {
                            nRet = nResultCode == 0 ? Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME : nResultCode;
                            return nRet;
                        }


                        if ( PrinterDriverType == (int)EnumPrinterType.PDRV ) {
                            if ( !m_oPrinterManager.IsTelriviaPrinterDriver( oPrinterQueue.QueueDriver.Name ) ) {
                                nRet = Const.Error.CODE_PRINTER_SPECIFIEDDRIVERNAME_NOT_SATOPRINTER; return nRet;
                            }
                        }

                        // Refresh before reading the job collection so that it reflects the
                        // queue's current jobs; the collection is disposed when the block ends.
                        oPrinterQueue.Refresh();

                        using PrintJobInfoCollection oJobCollection = oPrinterQueue.GetPrintJobInfoCollection();

                        // A blank document name cancels every job in the queue.
                        if ( string.IsNullOrWhiteSpace( DocumentName ) ) {

                            // Each Cancel has its own try, so one failing job sets
                            // CODE_PRINTER_JOB_CLEAR_PARTIALLY_FAILED while the remaining jobs are
                            // still cancelled.
                            foreach( PrintSystemJobInfo oJobInfo in oJobCollection )
                            {
                                try {
                                    oJobInfo.Cancel();
                                }
                                catch ( Exception ex ) {
                                    nRet = Const.Error.CODE_PRINTER_JOB_CLEAR_PARTIALLY_FAILED;
                                }
                            }
                        }
                        else {

                            // Exact, case-sensitive match on the spooled job name; the query is
                            // lazy, so Count and the foreach below each enumerate the collection.
                            IEnumerable<PrintSystemJobInfo> qry_jobinfo = from p in oJobCollection
                                                                          where string.Equals(p.Name, DocumentName)
                                                                          select p;

                            if ( qry_jobinfo != null && qry_jobinfo.Count() > 0 ) {
                                // Unlike the all-jobs case, the try wraps the whole loop, so the
                                // first failing Cancel stops the rest and yields
                                // CODE_PRINTER_SPECIFIED_JOB_CLEAR_FAILED; jobs cancelled before
                                // it stay cancelled.
                                try {
                                    foreach ( PrintSystemJobInfo oJobInfo in qry_jobinfo ) {
                                        oJobInfo.Cancel();
                                    }
                                }
                                catch ( Exception ex ) {
                                    nRet = Const.Error.CODE_PRINTER_SPECIFIED_JOB_CLEAR_FAILED;
                                }
                            }
                            else {
                                // No job carries that name, so nothing is cancelled.
                                nRet = Const.Error.CODE_PRINTER_DOCUMENTNAME_NOT_FOUND;
                            }
                        }
                    }

                    // CloudPrinter時
                    else {

                        string sClpPrinterName;
                        string sClpGroupName;
                        int nDeviceId;

                        // The name is split the same way as in PrinterSpoolPause and must succeed
                        // before any cloud call.
                        if ( !AnalyzeCloudPrinterDriverName( PrinterDriverName, out sClpPrinterName, out sClpGroupName, out nDeviceId ) ) {
                            nRet = Const.Error.CODE_PRINTER_INVALID_DRIVERNAME; return nRet;
                        }

                        // Exceptions in the cloud branch are caught below and turned into result
                        // codes and cloud results, so only the print-queue branch can leak an
                        // exception.
                        try {

                            nRet = SetSasClpManager();

                            if ( nRet != Const.Error.SUCCEED ) {
                                return nRet;
                            }

                            // Status and code accumulate through the lookup and cancel steps and
                            // are reported once after them, unless a timeout or exception returns
                            // first.
                            string sClpResultStatus = string.Empty;
                            string sClpCode = string.Empty;
                            SasClpController oCloudClp = m_oSasClpManager;

                            string sThreadId = m_sThreadId;
                            try {
                                // Unlike PrinterSpoolPause, no finally records the printer-list
                                // status here; a timeout reports empty values, and other
                                // exceptions go to the catch below.
                                oCloudClp.GetPrintersOnlyPrinterList( sThreadId, true, false );
                            }
                            catch ( TimeoutException ) {
                                sClpResultStatus = string.Empty;
                                sClpCode = string.Empty;
                                SetCloudAPIResult( sClpResultStatus, sClpCode, false );

                                nRet = Const.Error.CODE_SAS_TIMEOUT;
                                return nRet;
                            }

                            // Printer lookup below follows the same name, group and device-id
                            // rules as in PrinterSpoolPause.
                            List<SasClpDataPrinter> clpDataPrinters = oCloudClp.Data.Printers;

                            // An empty printer list cancels nothing and, like a printer not in
                            // the list, gives Error_903 with empty status values.
                            if ( clpDataPrinters != null && clpDataPrinters.Any() ) {

                                // printer_nameとgroup_nameで検索
                                SasClpDataPrinter clpDataPrinter;
                                // printer_name
                                if ( !string.IsNullOrWhiteSpace( sClpPrinterName ) ) {
                                    // Exact name match with a null PrinterName treated as empty;
                                    // when a group is given it must also match exactly.
                                    IEnumerable<SasClpDataPrinter> qry_printername =
                                        from p in clpDataPrinters
                                        where String.Equals( sClpPrinterName, p.PrinterName ?? "" )
                                        select p;
                                    // group_name
                                    if ( !string.IsNullOrWhiteSpace( sClpGroupName ) ) {
                                        clpDataPrinter = qry_printername.
                                        Where( p => String.Equals( sClpGroupName, p.GroupName ?? "" ) ).
                                        FirstOrDefault();
                                    }
                                    else {
                                        clpDataPrinter = qry_printername.FirstOrDefault();
                                    }
                                }
                                // device_id
                                else if ( nDeviceId != (int)ApplicationSas.Clp.DeviceId.UNAVAILABLE ) {
                                    clpDataPrinter =
                                        clpDataPrinters.
                                        Where( p => p.DeviceId == nDeviceId ).
                                        FirstOrDefault();
                                }
                                else {
                                    clpDataPrinter = null;
                                }

                                // キャストした結果、該当した
                                if ( clpDataPrinter != null ) {
                                    try {
                                        // Loads the printer's pending print requests; they are
                                        // then read back through Data.PrintersDeviceIdResponse for
                                        // the same device id.
                                        oCloudClp.GetPrinterJobs( sThreadId, clpDataPrinter.DeviceId, false );
                                    }
                                    catch ( TimeoutException ) {
                                        sClpResultStatus = string.Empty;
                                        sClpCode = string.Empty;
                                        SetCloudAPIResult( sClpResultStatus, sClpCode, false );

                                        nRet = Const.Error.CODE_SAS_TIMEOUT;
                                        return nRet;
                                    }

                                    // This response holds the print_reqs list that the cancel
                                    // loops walk.
                                    PrintersDeviceIdResponse responseDeviceId = oCloudClp.Data.PrintersDeviceIdResponse( clpDataPrinter.DeviceId );

                                    // With no job response nothing is cancelled, and nRet keeps
                                    // the success value set by SetSasClpManager, with empty status
                                    // values.
                                    if ( responseDeviceId == null ) {
                                        sClpResultStatus = string.Empty;
                                        sClpCode = string.Empty;
                                    }
                                    // 印刷リソースの削除処理
                                    else if ( string.IsNullOrWhiteSpace( DocumentName ) ) {
                                        // A blank document name cancels every print request of the
                                        // printer; an empty print_reqs list leaves the status
                                        // empty and the result successful.
                                        try {
                                            foreach ( PrintRequestResponsePrintReq jobResource in responseDeviceId.print_reqs ) {

                                                // An exception stored in GetSasAccessException by
                                                // the call is thrown here, so it reaches the catch
                                                // below as a SAS, web or unknown error.
                                                oCloudClp.PrintCancel( sThreadId, jobResource.print_req_id, false );
                                                if ( oCloudClp.GetSasAccessException != null ) {
                                                    throw oCloudClp.GetSasAccessException;
                                                }
                                                // Each normal cancel overwrites the status. The
                                                // first abnormal one stops the loop: with three
                                                // requests where the second fails, the first stays
                                                // cancelled, the third is not tried, and that
                                                // failing status is reported.
                                                PrintCancelResponse cancel = oCloudClp.Data.PrintCancelResponse;
                                                sClpCode = string.Empty;
                                                if ( cancel.Status == (int)HttpStatusCodeClp.NORMAL ) {
                                                    sClpResultStatus = cancel.Status.ToString();
                                                }
                                                else {
                                                    nRet = Const.Error.CODE_PRINTER_JOB_CLEAR_PARTIALLY_FAILED;
                                                    sClpResultStatus = cancel.Status.ToString();
                                                    break;
                                                }
                                            }
                                        }
                                        catch ( TimeoutException ) {
                                            sClpResultStatus = string.Empty;
                                            sClpCode = string.Empty;
                                            SetCloudAPIResult( sClpResultStatus, sClpCode, false );

                                            nRet = Const.Error.CODE_SAS_TIMEOUT;
                                            return nRet;
                                        }
                                    }
                                    // 印刷リソースの削除処理、ドキュメント名指定
                                    else {

                                        // Matches print requests by exact, case-sensitive
                                        // document_name; the lazy query is enumerated by Count and
                                        // again by the loop.
                                        IEnumerable<PrintRequestResponsePrintReq> qry_jobresource = from r in responseDeviceId.print_reqs
                                                                                                    where string.Equals(r.document_name, DocumentName)
                                                                                                    select r;

                                        if ( qry_jobresource != null && qry_jobresource.Count() > 0 ) {
                                            try {
                                                // Same stop-at-first-failure rule as the loop above,
                                                // but the failure code is
                                                // CODE_PRINTER_SPECIFIED_JOB_CLEAR_FAILED.
                                                foreach ( PrintRequestResponsePrintReq jobresource in qry_jobresource ) {

                                                    oCloudClp.PrintCancel( sThreadId , jobresource.print_req_id, false );
                                                    if ( oCloudClp.GetSasAccessException != null ) {
                                                        throw oCloudClp.GetSasAccessException;
                                                    }
                                                    PrintCancelResponse cancel = oCloudClp.Data.PrintCancelResponse;
                                                    sClpCode = string.Empty;
                                                    if ( cancel.Status == (int)HttpStatusCodeClp.NORMAL ) {
                                                        sClpResultStatus = cancel.Status.ToString();
                                                    }
                                                    else {
                                                        nRet = Const.Error.CODE_PRINTER_SPECIFIED_JOB_CLEAR_FAILED;
                                                        sClpResultStatus = cancel.Status.ToString();
                                                        break;
                                                    }

                                                }
                                            }
                                            catch ( TimeoutException ) {
                                                sClpResultStatus = string.Empty;
                                                sClpCode = string.Empty;
                                                SetCloudAPIResult( sClpResultStatus, sClpCode, false );

                                                nRet = Const.Error.CODE_SAS_TIMEOUT;
                                                return nRet;
                                            }
                                        }
                                        else {
                                            // The printer has no request with that document name,
                                            // so nothing is cancelled.
                                            nRet = Const.Error.CODE_PRINTER_DOCUMENTNAME_NOT_FOUND;
                                            sClpResultStatus = string.Empty;
                                            sClpCode = string.Empty;
                                        }
                                    }
                                }
                                else {
                                    nRet = Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME;
                                    sClpResultStatus = string.Empty;
                                    sClpCode = string.Empty;
                                }
                            }
                            else {
                                // An empty or missing printer list leaves the status values at
                                // their initial empty strings.
                                nRet = Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME;
                            }

                            // Single report of the last cancel status, or of empty values for the
                            // not-found and no-response cases.
                            SetCloudAPIResult( sClpResultStatus, sClpCode, false );

                        }
                        catch ( Exception ex ) {
                            // Maps the exception into code, status and flag: a SasException gives
                            // CODE_SAS_ERROR with its response status and detail message, and a
                            // WebException gives CODE_SAS_EXCEPTION with empty values and the flag
                            // set. Anything else gives CODE_UNKNOWN_ERROR1, and only that case
                            // sets LastError here. The outer finally still logs and restores the
                            // culture.
                            string sClpResultStatus = string.Empty;
                            string sClpCode = string.Empty;
                            bool bUnAuthorizede = false;
                            if ( ex is SasException ) {
                                SasException sasException = ex as SasException;
                                sClpResultStatus = sasException.ErrorResponse.Status.ToString();
                                sClpCode = sasException.DetailMessage;
                                nRet = Const.Error.CODE_SAS_ERROR;
                            }
                            // 認証エラー
                            else if ( ex is WebException ) {
                                WebException webException = ex as WebException;

                                // Both outcomes leave the status empty whether or not the web
                                // response exists.
                                if ( webException.Response != null ) {
                                    sClpResultStatus = string.Empty;
                                }

                                sClpCode = string.Empty;
                                bUnAuthorizede = true;
                                nRet = Const.Error.CODE_SAS_EXCEPTION;
                            }
                            else {
                                sClpResultStatus = string.Empty;
                                sClpCode = string.Empty;
                                LastError = ex;
                                TELRIVIA.MLComponent.EventLog.TryWriteEntry( LastError, EventLogEntryType.Warning );
                                nRet = Const.Error.CODE_UNKNOWN_ERROR1;
                            }

                            // Called once for every exception type, with the flag true only for a
                            // WebException that is not a SasException.
                            SetCloudAPIResult( sClpResultStatus, sClpCode, bUnAuthorizede );

                            return nRet;
                        }
                    }
                }
                finally {
                    //ログ採取処理
                    if ( m_bIsLog ) {

                        string[] aLog = { GetNowtimeString(), "ClearPrintJob", nRet.ToString() };

                        WriteLogfile( m_sLogFile, aLog );
                    }

                    if ( bIsChangeCurrentThreadCulture ) {
                        m_oCultureController.RestoreCurrentThreadCulture();
                    }
                }

                // Reached after the print-queue branch or a cloud branch that did not return
                // early.
                return nRet;
            }
        }

        /// <summary>
        /// 共通設定取得
        /// </summary>
        internal static CommonSettings CommonSettings
        {
            // Backed by a static field, so the value is shared by every controller instance;
            // LoadCommonSettings sets it under m_oSyncCommonSettings, but the accessors take no
            // lock.
            get
            {
                return ComponentController.m_oCommonSettings;
            }
            set
            {
                ComponentController.m_oCommonSettings = value;
            }
        }

        /// <summary>
        /// 印字データ行設定
        /// </summary>
        /// <param name="RowData">印字データ行</param>
        /// <returns>行番号</returns>
        internal virtual int SetPrnDataRow(string RowData)
        {
            // Creates the row list on first use; each call appends one row and returns its
            // zero-based index, so the first row gives 0 and the third gives 2.
            if (this.m_oPrnDataArray == null)
            {
                this.m_oPrnDataArray = new List<string>();
            }

            //印字データ行配列に追加する
            this.m_oPrnDataArray.Add(RowData);

            //旧MLComponentに合わせて、印字データは保持しない
            this.m_sPrnData = string.Empty;

            // 行番号を返す
            return (this.m_oPrnDataArray.Count - 1);
        }

        /// <summary>
        /// 印字ログ採取設定 設定
        /// </summary>
        /// <param name="IsEnable">採取フラグ</param>
        /// <param name="FolderPath">採取パス</param>
        internal void SetPrintTraceLogSettings(bool IsEnable, string FolderPath)
        {
            // Both values are stored as given; the folder path is not checked here.
            this.m_bIsEnablePrintTraceLog = IsEnable;
            this.m_sPrintTraceLogFolderPath = FolderPath;
        }


        /// <summary>
        /// 共通設定読み込み
        /// </summary>
        private void LoadCommonSettings()
        {
            // The null check runs inside the lock, so the shared settings are loaded once per
            // process even when several instances start together; later calls find them set and do
            // nothing.
            lock (ComponentController.m_oSyncCommonSettings)
            {
                if (ComponentController.CommonSettings == null)
                {
                    string CommonSettingsPath = string.Empty;
                    string CommonSettingsLanguagePath = string.Empty;

                    // MLWatchではEXEのフォルダの位置が異なるため、未対応
                    // MLComponent
                    switch (this.ComponentType)
                    {
                        case TELRIVIA.MLComponent.EnumComponentType.MLWatch:
                            // MLWatch and any other unhandled component type throw while the
                            // settings are still null, so a later call tries again and throws
                            // again.
                            throw new InvalidOperationException();

                        case TELRIVIA.MLComponent.EnumComponentType.MLComponent:
                            CommonSettingsPath = "TELRIVIA.MLComponent.Common.CommonSettings.CommonSettings.bin";
                            CommonSettingsLanguagePath = "TELRIVIA.MLComponent.Common.CommonSettings.ja.CommonSettingsLanguage.xml";
                            // The two names differ per component type and are handed to the
                            // two-argument LoadCommonSettings overload, whose result becomes the
                            // shared settings.
                            ComponentController.CommonSettings = this.LoadCommonSettings(CommonSettingsPath, CommonSettingsLanguagePath);
                            break;

                        case TELRIVIA.MLComponent.EnumComponentType.MLWebComponent:
                            CommonSettingsPath = "TELRIVIA.MLWebComponent.Common.CommonSettings.CommonSettings.bin";
                            CommonSettingsLanguagePath = "TELRIVIA.MLWebComponent.Common.CommonSettings.ja.CommonSettingsLanguage.xml";
                            ComponentController.CommonSettings = this.LoadCommonSettings(CommonSettingsPath, CommonSettingsLanguagePath);
                            break;

                        default:
                            throw new NotImplementedException();
                    }
                }
            }
        }

        /// <summary>
        /// 接続設定解析
        /// </summary>
        /// <param name="m_sSetting">
        /// <para>取得可能な引数は以下</para>
        /// <para>COMポート	COM[１～32767]:[4800|9600|19200|38400|57600|115200] , [N|E|O] , [7|8] , [1|1.5|2]</para>
        /// <para>LAN接続	LAN:[0～255].[0～255].[0～255].[0～255] , [リモートソケットポート番号[1～65535] , 印刷ポート番号[1～65535]</para>
        /// <para>プリンタードライバー	Drv:[プリンタードライバー名]</para>
        /// <para>Bulettoothドライバー	DRVX:[prtminiport]</para>
        /// <para>USBドライバー	DRVX:[prtminiport]</para>
        /// <para>FILE	FILE:[ファイル名] , [0(Overwrite)|1(Append)]</para>
        /// <para>USB	USB:[DeviceName] ※V4.54.2以前の対応。物理デバイス名＋Serial No</para>
        /// <para>USB	USB:[DeviceName,SN] ※V4.55.0以降の対応。物理デバイス名＋Serial No</para>
        /// <para>BT		BT:[デバイスアドレス]</para></param>
        /// <returns>解析の結果、成否</returns>
        private bool AnalyzeSetting(string m_sSetting)
        {
            // Null or empty input fails at once; the prefix tests that follow are case-sensitive
            // and leading spaces are not trimmed, so " COM1:..." or "com1:..." fails.
            string sSetting = m_sSetting;
            if (string.IsNullOrEmpty(sSetting))
            {
                //文字がなかったらfalseを返す
                return false;
            }

            // 末尾の空白を削除
            sSetting = sSetting.TrimEnd(new char[] { });

            //COMポート接続
            if (sSetting.Length >= 3 && (sSetting.Substring(0, 3) == "COM"))
            {
                // COM strings need a port number, then exactly four fields after the first colon:
                // baud, parity, data bits and stop bits.
                int n;
                int nTmp;
                int nBaudRate = 0;
                int nDataBits = 0;

                //COM番号解析 [1～32767]
                n = sSetting.IndexOf(":");
                //[COM]の後ろに[:]がない場合と、COM番号取得後、:より後ろに文字がない場合はNG
                if (n == -1 || n >= (sSetting.Length - 1))
                {
                    return false;
                }
                // 番号取得
                nTmp = 0;
                // The text between "COM" and the first colon is the port number: for
                // "COM3:9600,N,8,1" the colon is at index 4, so Substring(3, 1) gives "3".
                // "COM:..." yields an empty string and fails TryParse; a colon at the last
                // position fails the check above.
                if (!int.TryParse(sSetting.Substring(3, n - 3), out nTmp))
                {
                    return false;
                }
                // The range check rejects 0 and negative numbers, which TryParse would otherwise
                // accept.
                if (nTmp < 1 || nTmp > 32767)
                {
                    return false;
                }

                //詳細パラメータ解析
                sSetting = sSetting.Substring(n + 1);
                //[,]区切りで分割
                string[] aParams = sSetting.Split(new char[] { ',' });
                //4つに分割できない場合はNG
                if (aParams.Length != 4)
                {
                    // Exactly four comma-separated fields are required; three or five fail.
                    return false;
                }
                //ボーレート取得
                if (!int.TryParse(aParams[0], out nBaudRate))
                {
                    return false;
                }
                // Only the six listed rates pass; TryParse tolerates spaces around the number, so
                // " 9600" is accepted.
                switch (nBaudRate)
                {
                    case 4800:			// 4800ボーレート
                    case 9600:			// 9600ボーレート
                    case 19200:		// 19200ボーレート
                    case 38400:		// 38400ボーレート
                    case 57600:		// 57600ボーレート
                    case 115200:		// 115200ボーレート
                        break;
                    default:
                        return false;
                }
                //パリティー解析
                string sParity = aParams[1];
                // Parity is trimmed and lowercased, so "N", " e " and "O" are accepted and any
                // other letter fails.
                if (string.IsNullOrEmpty(sParity))
                {
                    return false;
                }
                sParity = sParity.Trim();
                sParity = sParity.ToLower();

                Parity Parity = System.IO.Ports.Parity.None;
                if (sParity == "n")			//None
                {
                    Parity = System.IO.Ports.Parity.None;
                }
                else if (sParity == "e")	//Even
                {
                    Parity = System.IO.Ports.Parity.Even;
                }
                else if (sParity == "o")	//Odd
                {
                    Parity = System.IO.Ports.Parity.Odd;
                }
                else
                {
                    return false;
                }
                //データビット長解析
                if (!int.TryParse(aParams[2], out nDataBits))
                {
                    return false;
                }
                // TryParse tolerates surrounding spaces, so " 8 " passes; only 7 and 8 are
                // accepted.
                if (nDataBits != 7 && nDataBits != 8)	//7もしくは8以外は対応しない
                {
                    return false;
                }
                //ストップビット長解析
                string sStopBits = aParams[3];
                // A blank-only stop-bits field passes this check but fails the comparisons after
                // trimming.
                if (string.IsNullOrEmpty(aParams[3]))
                {
                    return false;
                }
                sStopBits = sStopBits.Trim();

                // StopBits.None is only the initial value; every accepted string replaces it, and
                // any other string fails.
                StopBits StopBits = System.IO.Ports.StopBits.None;
                if (sStopBits == "1")
                {
                    StopBits = System.IO.Ports.StopBits.One;
                }
                else if (sStopBits == "1.5")
                {
                    StopBits = System.IO.Ports.StopBits.OnePointFive;
                }
                else if (sStopBits == "2")
                {
                    StopBits = System.IO.Ports.StopBits.Two;
                }
                else
                {
                    return false;
                }

                // 解析成功したので変数に格納
                this.m_sPortType = "COM";
                // The port name is rebuilt from the parsed number, so "COM03:..." is stored as
                // "COM3".
                this.m_sComPort = string.Format("COM{0}", nTmp);
                this.m_nBaudRate = nBaudRate;
                this.m_eParity = Parity;
                this.m_nDataBits = nDataBits;
                this.m_eStopBits = StopBits;

            }
            //LAN接続
            else if (sSetting.Length >= 3 && (sSetting.Substring(0, 3) == "LAN"))
            {
                // LAN strings need an IPv4 address and may carry one or two ports, separated by
                // commas.
                string sIpAddress;
                int[] nIp = new int[4];
                int nPort1;
                int nPort2;
                int n;

                sSetting = sSetting.Substring(3);
                sSetting = sSetting.TrimStart(new char[] { });

                //LAN：の後ろに文字がなく、スペース除いて:以外の文字が来たらfalse
                if (string.IsNullOrEmpty(sSetting) || sSetting[0] != ':')
                {
                    return false;
                }
                sSetting = sSetting.Substring(1);
                sSetting = sSetting.TrimStart(new char[] { });

                //[,]区切りで分割
                string[] aParams = sSetting.Split(new char[] { ',' });
                //1～3個のパラメータではない場合はNG
                if (aParams.Length < 1 || aParams.Length > 3)
                {
                    // One to three fields are accepted: the address alone, the address with one
                    // port, or the address with two ports.
                    return false;
                }
                //[.]区切りで分割
                string[] aIpAdress = aParams[0].Split(new char[] { '.' });
                //分割数が4でない場合NG
                if (aIpAdress.Length != 4)
                {
                    return false;
                }
                //分割したIPビット要素取得
                for (n = 0; n < 4; n++)
                {
                    // Each of the four octets must parse, with surrounding spaces tolerated, and
                    // fall in 0 to 255.
                    if (!int.TryParse(aIpAdress[n], out nIp[n]))
                    {
                        return false;
                    }
                    if (nIp[n] < 0 || nIp[n] > 255)
                    {
                        return false;
                    }
                }
                // 0.0.0.0は許可しない
                if (nIp[0] == 0 && nIp[1] == 0 && nIp[2] == 0 && nIp[3] == 0)
                {
                    return false;
                }
                // 255.255.255.255は許可しない
                if (nIp[0] == 255 && nIp[1] == 255 && nIp[2] == 255 && nIp[3] == 255)
                {
                    return false;
                }

                sIpAddress = string.Format("{0}.{1}.{2}.{3}", nIp[0], nIp[1], nIp[2], nIp[3]);

                // ポート作成
                nPort1 = -1;
                if (aParams.Length >= 2)
                {
                    if (!int.TryParse(aParams[1], out nPort1))
                    {
                        return false;
                    }
                }
                nPort2 = -1;
                if (aParams.Length >= 3)
                {
                    if (!int.TryParse(aParams[2], out nPort2))
                    {
                        return false;
                    }
                }

                // 解析成功したので変数に格納
                this.m_sPortType = "LAN";
                // All three values are stored together with the port type only after every check
                // has passed.
                this.m_sIpAddress = sIpAddress;
                this.m_nLanPort1 = nPort1;
                this.m_nLanPort2 = nPort2;

            }
            // プリンタードライバ接続
            else if (sSetting.Length >= 4 && (sSetting.Substring(0, 4) == "DRVX"))
            {
                // DRVX is tested before DRV because "DRVX:..." also starts with "DRV"; with the
                // order reversed it would fail the colon check in the DRV branch.
                string sDriverName;

                sSetting = sSetting.Substring(4);
                sSetting = sSetting.TrimStart(new char[] { });
                //DRVX:の後ろに文字がなく、スペース除いて:以外の文字が来たらfalse
                if (string.IsNullOrEmpty(sSetting) || sSetting[0] != ':')
                {
                    return false;
                }
                sSetting = sSetting.Substring(1);
                sSetting = sSetting.TrimStart(new char[] { });

                // Everything after the colon, trimmed, becomes the driver name; commas are not
                // split out here, unlike in the DRV branch.
                sDriverName = sSetting;
                sDriverName = sDriverName.Trim();
                if (string.IsNullOrEmpty(sDriverName))
                {
                    return false;
                }

                // 解析成功したので変数に格納
                this.m_sPortType = "DRVX";
                this.m_sDrivername = sDriverName;

            }
            else if (sSetting.Length >= 3 && (sSetting.Substring(0, 3) == "DRV"))
            {
                // Reached only when the string starts with DRV but not DRVX.
                string sDriverName;

                sSetting = sSetting.Substring(3);
                sSetting = sSetting.TrimStart(new char[] { });
                //DRV:の後ろに文字がなく、スペース除いて:以外の文字が来たらfalse
                if (string.IsNullOrEmpty(sSetting) || sSetting[0] != ':')
                {
                    return false;
                }
                sSetting = sSetting.Substring(1);
                sSetting = sSetting.TrimStart(new char[] { });

                sDriverName = sSetting;
                sDriverName = sDriverName.Trim();
                if (string.IsNullOrEmpty(sDriverName))
                {
                    return false;
                }

                // カンマで分割
                string[] aParams = sDriverName.Split(new char[] { ',' });
                // "DRV:MyPrinter,Job1" stores driver MyPrinter and spool document Job1; parts
                // beyond the second are ignored and the parts are not trimmed, so "A , B" gives "A
                // " and " B".
                if (aParams.Length > 1)
                {
                    this.m_sDrivername = aParams[0];
                    this.m_sSpoolDocumentName = aParams[1];
                }
                else
                {
                    // Without a comma the spool document name is left as it was before this call.
                    this.m_sDrivername = sDriverName;
                }

                // 解析成功したので変数に格納
                this.m_sPortType = "DRV";

            }

            // ファイル接続
            else if (sSetting.Length >= 4 && (sSetting.Substring(0, 4) == "FILE"))
            {
                // FILE strings need exactly a file name and a write mode; a comma inside the file
                // name makes three fields and fails.
                string sFilename;
                int nFilemode;

                sSetting = sSetting.Substring(4);
                sSetting = sSetting.TrimStart(new char[] { });

                //FILE:の後ろに文字がなく、スペース除いて:以外の文字が来たらfalse
                if (string.IsNullOrEmpty(sSetting) || sSetting[0] != ':')
                {
                    return false;
                }
                sSetting = sSetting.Substring(1);
                sSetting = sSetting.TrimStart(new char[] { });

                //[,]区切りで分割
                string[] aParams = sSetting.Split(new char[] { ',' });
                //2個のパラメータではない場合はNG
                if (aParams.Length != 2)
                {
                    return false;
                }
                //ファイル名空ならNG
                sFilename = aParams[0];
                sFilename = sFilename.Trim();
                if (string.IsNullOrEmpty(sFilename))
                {
                    return false;
                }
                //書き込みモードを取得
                nFilemode = 0;
                if (!int.TryParse(aParams[1], out nFilemode))
                {
                    return false;
                }
                // 書き込みモードがAppendかRecreate以外はNG
                if (nFilemode != 0 && nFilemode != 1)
                {
                    // Only mode 0 or 1 is accepted; any other number fails.
                    return false;
                }

                // 解析成功したので変数に格納
                this.m_sPortType = "FILE";
                this.m_sFilename = sFilename;
                this.m_nFilemode = nFilemode;
            }
            // USB接続
            else if (sSetting.Length >= 3 && (sSetting.Substring(0, 3) == "USB"))
            {
                // USB accepts one field or two: a display name alone, or a display name followed
                // by a serial number.
                string sPid = string.Empty;
                string sSerialNumber = string.Empty;

                sSetting = sSetting.Substring(3);
                sSetting = sSetting.TrimStart(new char[] { });
                //USB:の後ろに文字がなく、スペース除いて:以外の文字が来たらfalse
                if (string.IsNullOrEmpty(sSetting) || sSetting[0] != ':')
                {
                    return false;
                }
                sSetting = sSetting.Substring(1);
                sSetting = sSetting.TrimStart(new char[] { });

                //[,]区切りで分割
                string[] aParams = sSetting.Split(new char[] { ',' });
                //1～2個のパラメータではない場合はNG
                if (aParams.Length < 1 || aParams.Length > 2)
                {
                    return false;
                }
                //Vol.25 オプション印字処理
                //頭に読み込んだ物理デバイス名から、USB製品IDを取得
                if( !string.IsNullOrEmpty( sSetting ) && aParams.Length >= 1 ) {
                    //読み込んだ物理デバイス名（表示名）
                    string sDisplayName = aParams[0];

                    // Whether a second field was given decides how a display name that cannot be
                    // found is treated.
                    bool bUsbSerialNumberExist = (aParams.Length >= 2); //シリアル番号あり/なし

                    //表示名が無い場合はNG（物理デバイス名無の場合にUSB:だけが渡される）
                    if( bUsbSerialNumberExist && string.IsNullOrEmpty( sDisplayName ) ) {
                        return false;
                    }

                    //接続一覧情報から、引数の表示名に該当する物理プリンタを取得
                    //キャッシュ情報ではなくリアルタイムで情報を更新する
                    this.m_oPrinterManager.EnablePrinterDriver = false;
                    // EnablePrinterDriver is set before the lookup and stays set even when this
                    // branch later returns false.
                    Printer.Printer oPrinter = this.m_oPrinterManager.Printers[sDisplayName];

                    // Case by case: with a serial number, an unknown name fails. With no serial
                    // number, an unknown name is kept as the serial number and the PID stays
                    // empty. A found name supplies the PID and must have one.
                    if( oPrinter == null ) {
                        //物理デバイス名だが、該当するものがない場合
                        if( bUsbSerialNumberExist ) {
                            //見つからなかった場合、UEC-1248と同様falseを返す
                            return false;
                        }
                        //シリアルナンバ無し単体で渡された場合、物理デバイス名ではなく
                        //シリアルナンバとして扱う
                        sSerialNumber = sDisplayName;
                    }
                    else {
                        //見つかった場合、製品IDを取得
                        sPid = oPrinter.PrinterInfo.MLComponent.USBProductID;

                        //デバイスの製品IDを設定できない場合falseを返す
                        if( string.IsNullOrEmpty( sPid ) ) {
                            return false;
                        }
                    }
                }

                //物理デバイス名から取得した後、片方もしくは双方が上書きされない場合、
                //旧互換用の解析を行う。一個目の文字列＝PID、二個目の文字列＝シリアルナンバ
                //Vol.25 オプション印字処理
                if( !string.IsNullOrEmpty( sSetting ) && aParams.Length >= 2 ) {
                    // A second field always becomes the serial number. "USB:" alone skips both
                    // steps and succeeds with PID and serial number empty, while "USB:,SN" failed
                    // above because the display name is empty.
                    sSerialNumber = aParams[1];
                }

                // 解析成功したので変数に格納
                this.m_sPortType = "USB";
                // PID and serial number are stored together with the port type only after the
                // checks above.
                this.m_sPID = sPid;
                this.m_sSerialNumber = sSerialNumber;

            }
            else if (sSetting.Length >= 2 && (sSetting.Substring(0, 2) == "BT"))
            {
                // Anything after the colon, trimmed, is taken as the device address; its format is
                // not checked here.
                sSetting = sSetting.Substring(2);
                sSetting = sSetting.TrimStart(new char[] { });
                //BT:の後ろに文字がなく、スペース除いて:以外の文字が来たらfalse
                if (string.IsNullOrEmpty(sSetting) || sSetting[0] != ':')
                {
                    return false;
                }
                sSetting = sSetting.Substring(1);
                sSetting = sSetting.TrimStart(new char[] { });

                string sBluetoothDeviceAddress = sSetting;
                sBluetoothDeviceAddress = sBluetoothDeviceAddress.Trim();
                if (string.IsNullOrEmpty(sBluetoothDeviceAddress))
                {
                    //文字がなかったらfalseを返す
                    return false;
                }

                // 解析成功したので変数に格納
                this.m_sPortType = "BT";
                this.m_sBluetoothDeviceAddress = sBluetoothDeviceAddress;

            }
            // CLP接続
            else if (sSetting.Length >= 3 && (sSetting.Substring(0, 3) == "CLP"))
            {
                // CLP strings need a NAME= or DEVICEID= field and may add a spool document name
                // after a comma.
                sSetting = sSetting.Substring(3);
                sSetting = sSetting.TrimStart(new char[] { });
                //CLP:の後ろに文字がなく、スペース除いて:以外の文字が来たらfalse
                if (string.IsNullOrEmpty(sSetting) || sSetting[0] != ':')
                {
                    return false;
                }
                sSetting = sSetting.Substring(1);
                sSetting = sSetting.TrimStart(new char[] { });

                string sCloudPrinter = sSetting;
                sCloudPrinter = sCloudPrinter.Trim();
                if (string.IsNullOrEmpty(sCloudPrinter))
                {
                    //文字がなかったらfalseを返す
                    return false;
                }

                //[,]区切りで分割
                string[] aParams = sCloudPrinter.Split(new char[] { ',' });
                //1～2個のパラメータではない場合はNG
                if (aParams.Length < 1 || aParams.Length > 2)
                {
                    return false;
                }

                // These are cleared before parsing, so they are left empty, or only partly set,
                // when the parse fails below.
                m_sClpName = string.Empty;
                m_sClpGroupName = string.Empty;
                m_sClpDeviceId = string.Empty;

                // printer_name
                if (aParams[0].StartsWith("NAME"))
                {
                    // "NAME" alone or "NAMEX=" fails; the field must begin with "NAME=".
                    string sHeader = "NAME=";
					if (!aParams[0].StartsWith(sHeader))
					{
						return false;
					}

					// The text after "NAME=" holds either a printer name or a group path and
					// printer name separated by slashes.
					string sGroupPrinter = aParams[ 0 ].Replace( sHeader, string.Empty );

					if ( string.IsNullOrWhiteSpace(sGroupPrinter)) {
                        return false;
                    }
                    // グループ名 / プリンター名
                    string sClpName;
                    string sClpGroupName = string.Empty;

                    // グループ名の有無
                    if ( sGroupPrinter.Contains( "/" ) ) {
                        string[] aGroupPrinter = sGroupPrinter.Split( new char[] { '/' } );

                        // The last segment is the printer name: "NAME=A/B/P" gives printer P with
                        // group A/B.
                        sClpName = aGroupPrinter[ aGroupPrinter.Length - 1 ];

                        // Removing the name plus its slash leaves the group text. For "NAME=/P"
                        // this leaves an empty string, which is no group.
                        sClpGroupName = sGroupPrinter.Remove(sGroupPrinter.Length - sClpName.Length - 1);
                        // 先頭に/を持つ場合は削除
                        if ( !string.IsNullOrEmpty( sClpGroupName ) && sClpGroupName[ 0 ] == '/' ) {
                            // Drops one leading slash: "NAME=/G/P" leaves "/G" after the removal
                            // above, which becomes group G.
                            sClpGroupName = sClpGroupName.Substring( 1 );
                        }
                    }
                    else {
                        sClpName = sGroupPrinter;
                    }
                    
                    m_sClpName = sClpName;
                    m_sClpGroupName = sClpGroupName;
                    // A name-based target stores device id UNAVAILABLE, so only the name and group
                    // identify the printer.
                    m_sClpDeviceId = ( ( int ) ApplicationSas.Clp.DeviceId.UNAVAILABLE ).ToString();
                }
                // device_id
                else if (aParams[0].StartsWith("DEVICEID"))
                {
                    string sHeader = "DEVICEID=";
                    if (!aParams[0].StartsWith(sHeader))
                    {
                        return false;
                    }
                    // The device id is kept as text and not checked to be numeric here; name and
                    // group stay empty.
                    string sDeviceID = aParams[0].Replace(sHeader, string.Empty);
                    if (string.IsNullOrWhiteSpace(sDeviceID))
                    {
                        return false;
                    }

                    m_sClpDeviceId = sDeviceID;
                }
                else
                {
                    return false;
                }

                // ドキュメント名
                if (aParams.Length > 1 && !string.IsNullOrWhiteSpace(aParams[1]))
                {
                    // A second field that is not blank is used as the document name exactly as
                    // given, without trimming.
                    this.m_sSpoolDocumentName = aParams[1];
                }
                // 自動生成
                /* 例) 
                      C:\USER\VXXX\LAYOUT\SASK.LAX
                      ↓↓
                      210622-090000_SASK.mllayx
                      年月日-時分秒 _ 「ファイル名」 . mllayx
                */
                else
                {
                    // Otherwise the name is built from local time and the layout file's base name,
                    // in the form yyMMdd-HHmmss_<name>.mllayx.
                    string sLayFileName = Path.GetFileNameWithoutExtension( this.m_sLayoutFile );

                    DateTime now = DateTime.Now;
                    string sNowYear = now.ToString("yyyy");
                    string sNowMonth = now.ToString("MM");
                    string sNowDay = now.ToString("dd");
                    string sNowHour = now.ToString("HH");
                    string sNowMinute = now.ToString("mm");
                    string sNowSecond = now.ToString("ss");
                    // The four-digit year is cut to its last two digits.
                    sNowYear = sNowYear.Substring( sNowYear.Length - 2 );

                    this.m_sSpoolDocumentName = string.Format("{0}{1}{2}-{3}{4}{5}_{6}.mllayx", sNowYear, sNowMonth, sNowDay, sNowHour, sNowMinute, sNowSecond, sLayFileName);
                }

                // Port type is written last, after the target and document name have been stored.
                this.m_sPortType = "CLP";

            }
            else
            {
                // Any other prefix, or a string shorter than its prefix, is rejected.
                return false;
            }

            // Reached only when one branch has parsed its whole string and stored its values.
            return true;
        }
    }
}
