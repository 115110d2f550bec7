/*
 * Transport for printing through an installed printer driver. Open checks only that the named
 * printer's driver is available. Output reports success without sending anything, and the status
 * and input methods report nothing or unsupported.
 */
using TELRIVIA.MLV5.Common.Printer;

namespace TELRIVIA.MLV5.Common.Component
{
    internal class CommunicationDocument : Communication
    {
        /// <summary>
        /// 出力プリンタ名
        /// </summary>
        public string OutputPrinterName
        {
            get;
            private set;
        }

        /// <summary>
        /// Supplies the driver lookup and availability check that Open relies on.
        /// </summary>
        PrinterManager m_oPrinterManager;

        public CommunicationDocument(PrinterManager oPrinterManager, string sPrinterName) : base()
        {
            m_oPrinterManager = oPrinterManager;

            OutputPrinterName = sPrinterName;
        }

        public override void Open()
        {
            // 指定されたプリンタドライバ(SBPL)がインストールされているかチェック
            string sDriverName = m_oPrinterManager.GetDriverName(OutputPrinterName);

            if (!m_oPrinterManager.HasEnablePrinterDriver(sDriverName))
            {
                throw new CommunicationException();
            }
        }

        public override bool Close()
        {
            return true;
        }

        public override int Output(byte[] byteArray, int ackCount)
        {
            return Communication_Success;
        }

        public override int StatusCheckOutput(byte[] binaryArray, out byte[] status, int ackCount)
        {
            // Status reading is unsupported here. The caller gets one zero byte and -99.
            status = new byte[1]; // 0 clear   
            return Communication_unsupported;
        }

        public override int GetStatus(out byte[] status)
        {
            status = new byte[1]; // 0 clear   
            return Communication_unsupported;
        }

        public override byte[] GetInputData(int length)
        {
            return new byte[length];
        }

        public override int GetInputCount()
        {
            return 0;
        }
    }
}
