/*
 * Handles the DRVX port type, where labels go to a Windows printer driver through PrintDocument
 * instead of as printer commands. AddDocumentPages turns one label's data into drawing symbols,
 * one page per side, and appends that page set once per copy to m_aDocumentPages.
 * PrintDocumentPages then prints every collected page as one job, drawing each symbol at its
 * object's position and rotation. DrawSymbol sizes each symbol from the object's own settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using Telrivia.Designer.Drawing;
using TELRIVIA.MLV5.Common.Design;
using TELRIVIA.MLV5.Common.Design.Data;
using TELRIVIA.MLV5.Common.Design.Data.Base;
using TELRIVIA.MLV5.Common.File.Data;

namespace TELRIVIA.MLV5.Common.Print
{
    public partial class CreatePrinterCommandProc
    {
        /// <summary>ドキュメント印刷のページ（ページごとに、描画するオブジェクトとその描画シンボル）</summary>
        private List<List<KeyValuePair<DesignObjectBase, object>>> m_aDocumentPages = new List<List<KeyValuePair<DesignObjectBase, object>>>();

        /// <summary>
        /// ドキュメント印刷（DRVX：指定プリンタのドライバへ PrintDocument で印刷）か。コマンドは作成しません。
        /// </summary>
        private bool IsDocumentPrint
        {
            // Exact, case-sensitive match on the port type string.
            get { return m_oMLComponentPrintInfo.PortType == "DRVX"; }
        }

        #region ドキュメント印刷
        /// <summary>
        /// 1ラベル分のページ（両面のレイアウトは表と裏）を枚数分追加します。オブジェクトごとにデータを取得し、
        /// 描画シンボルを作成します。
        /// </summary>
        private bool AddDocumentPages(int nLayoutType, MLFile oFile, string[] aFields, int nQty)
        {
            // Pages are built in a local list and appended only at the end, so a failure partway
            // leaves m_aDocumentPages unchanged.
            List<List<KeyValuePair<DesignObjectBase, object>>> aPages = new List<List<KeyValuePair<DesignObjectBase, object>>>();
            // The front page comes first, then the back page when PrinterBothSide is set. Each
            // object goes on the page that matches its IsBackSide.
            foreach (bool bIsBack in oFile.DesignSettings.PrinterBothSide ? new[] { false, true } : new[] { false })
            {
                List<KeyValuePair<DesignObjectBase, object>> aPage = new List<KeyValuePair<DesignObjectBase, object>>();
                foreach (DesignObjectBase oObject in oFile.DesignObjects.Where(oItem => oItem.IsBackSide == bIsBack))
                {
                    string[] aData;
                    // Any data failure stops the whole label and returns false.
                    if (!GetObjectData(nLayoutType, oObject, aFields, out aData))
                    {
                        return false;
                    }
                    // Objects that are not TwoDimensionCode are treated as CompositeSymbol, and
                    // only aData[0] is drawn.
                    object oSymbol = (oObject is TwoDimensionCode)
                        ? GetDrawingSymbol((TwoDimensionCode)oObject, aData[0])
                        : GetDrawingSymbol((CompositeSymbol)oObject, aData[0]);
                    // A null symbol means the data could not be made into that symbol. The error
                    // is shown here and the label is rejected.
                    if (oSymbol == null)
                    {
                        ShowUnsupportedSymbolError(oObject);
                        return false;
                    }
                    aPage.Add(new KeyValuePair<DesignObjectBase, object>(oObject, oSymbol));
                }
                aPages.Add(aPage);
            }
            // The same page lists are added nQty times, so a two-sided label with nQty 2 appends
            // front, back, front, back. An nQty of 0 or less adds no pages but still returns true.
            for (int i = 0; i < nQty; i++)
            {
                m_aDocumentPages.AddRange(aPages);
            }
            return true;
        }

        /// <summary>
        /// 2次元シンボルの描画シンボルを作成します。文字コードは記号描画チェックと同じく、プリンタのコードページ
        /// （バイナリの入力モード、GS1 QR、rMQR はデータの文字コード）です。
        /// </summary>
        private object GetDrawingSymbol(TwoDimensionCode oTwoDimensionCode, string sData)
        {
            // The printer encoding is the default. Only binary input, GS1 QR and rMQR switch to
            // the chosen DataEncoding, and any DataEncoding outside the three cases below keeps
            // the printer encoding.
            Encoding oEncoding = m_oPrinter.BasicInfo.PrinterEncoding;
            BaseQRSettings oQRSettings = oTwoDimensionCode.TwoDimensionCodeSettings as BaseQRSettings;
            if (oQRSettings != null && (oQRSettings.InputMode == EnumInputMode.Binary || oQRSettings is GS1QRSettings || oQRSettings is RMQRSettings))
            {
                switch (oQRSettings.DataEncoding)
                {
                    case EnumDataEncoding.ShiftJIS:
                        // Code page 932 is Shift_JIS.
                        oEncoding = Encoding.GetEncoding(932);
                        break;
                    case EnumDataEncoding.IBM00858:
                        oEncoding = Encoding.GetEncoding("IBM00858");
                        break;
                    case EnumDataEncoding.UTF8:
                        oEncoding = Encoding.UTF8;
                        break;
                }
            }
            return oTwoDimensionCode.GetSymbol(oTwoDimensionCode.GetSymbolDrawingCheckByte(sData, oEncoding, false), m_oPrinter, false);
        }

        /// <summary>
        /// 複合シンボルの描画シンボルを作成します。データ "1次元部|合成コンポーネント部" を分け、エクスパンデッド以外の
        /// データバーは記号描画チェックと同じく GTIN のチェックデジットを除きます。
        /// </summary>
        private object GetDrawingSymbol(CompositeSymbol oCompositeSymbol, string sData)
        {
            Encoding oEncoding = m_oPrinter.BasicInfo.PrinterEncoding;
            // Splits at the first '|'. "ABC" gives 1D part "ABC" and no composite part, "|XY"
            // gives no 1D part, and "ABC|" gives an empty composite string rather than null.
            int nIndex = sData.IndexOf('|');
            string sData1 = (nIndex < 0) ? sData : (nIndex == 0) ? null : sData.Substring(0, nIndex);
            string sData2 = (nIndex < 0) ? null : sData.Substring(nIndex + 1);
            // A 16-character value starting with "01" is cut to the 13 characters after that
            // prefix, which drops the final check digit. For example, "01" followed by 14 digits
            // keeps digits 1 to 13.
            if (LibUI.IsRemoveLastByte(oCompositeSymbol) && sData1 != null && sData1.Length == 16 && sData1.StartsWith("01"))
            {
                sData1 = sData1.Substring(2, 13);
            }
            // Null parts stay null through GetByteData.
            return oCompositeSymbol.GetSymbol(CommandBuilder.GetByteData(sData1, oEncoding, false), CommandBuilder.GetByteData(sData2, oEncoding, false), 0, m_oPrinter);
        }

        /// <summary>
        /// ページを指定のプリンタ（DRVX の名前）へ印刷します。座標と大きさはプリンタのドットです。
        /// 描画できないシンボルがあれば、印刷を取り消して Error を返します。
        /// </summary>
        private EnumResult PrintDocumentPages()
        {
            // With no pages, no PrintDocument is created and nothing is sent.
            if (m_aDocumentPages.Count == 0)
            {
                return EnumResult.OK;
            }
            // The PrintPage handler captures nPage and uses it to count printed pages across its
            // calls.
            int nPage = 0;
            EnumResult eResult = EnumResult.OK;
            using (PrintDocument oDocument = new PrintDocument())
            {
                oDocument.DocumentName = Path.GetFileName(m_sLayoutPath);
                // The name is not checked here. Print throws InvalidPrinterException for an
                // unknown printer, and that exception is not caught in this method.
                oDocument.PrinterSettings.PrinterName = m_sSelectedPrinterDriver;
                if (m_oLayoutFile.DesignSettings.PrinterBothSide)
                {
                    // Vertical duplex puts each front/back pair from AddDocumentPages on the two
                    // sides of one sheet.
                    oDocument.PrinterSettings.Duplex = Duplex.Vertical;
                }
                oDocument.DefaultPageSettings.Color = !m_bIsMonochromeEnable;
                oDocument.PrintPage += (oSender, e) =>
                {
                    // Pixel units map one drawing unit to one device pixel, so X/Y and cell sizes
                    // are used as printer dots without scaling.
                    e.Graphics.PageUnit = GraphicsUnit.Pixel;
                    foreach (KeyValuePair<DesignObjectBase, object> oItem in m_aDocumentPages[nPage])
                    {
                        // Save and Restore around each object keep one object's translate and
                        // rotate from adding up with the next.
                        GraphicsState oState = e.Graphics.Save();
                        e.Graphics.TranslateTransform(oItem.Key.X, oItem.Key.Y);
                        // Translating and then rotating turns the symbol about its object's X/Y
                        // point, with Rotation in degrees clockwise.
                        e.Graphics.RotateTransform(oItem.Key.Rotation);
                        bool bIsDrawn = DrawSymbol(oItem.Key, oItem.Value, e.Graphics);
                        e.Graphics.Restore(oState);
                        if (!bIsDrawn)
                        {
                            ShowError("Err07010105", oItem.Key.Name);
                            eResult = EnumResult.Error;
                            // Cancel stops the job, and the handler returns before nPage advances;
                            // Print then returns, and Error is reported.
                            e.Cancel = true;
                            return;
                        }
                    }
                    nPage++;
                    // PrintDocument calls the handler again while HasMorePages is true, once per
                    // collected page.
                    e.HasMorePages = nPage < m_aDocumentPages.Count;
                };
                oDocument.Print();
            }
            // Print runs its page loop before returning, so eResult already holds any error the
            // handler set.
            return eResult;
        }

        /// <summary>
        /// 描画シンボルを原点に描画します。大きさは記号描画チェックと同じ設定（セル、モジュール、倍率と高さ）です。
        /// </summary>
        private static bool DrawSymbol(DesignObjectBase oObject, object oSymbol, Graphics g)
        {
            Color oColor = Color.Black;
            // Only TwoDimensionCode objects have settings here; composite sizes come from the
            // object itself below.
            object oSettings = (oObject is TwoDimensionCode) ? ((TwoDimensionCode)oObject).TwoDimensionCodeSettings : null;
            if (oSymbol is QRSymbol)
            {
                return ((QRSymbol)oSymbol).Draw(((BaseQRSettings)oSettings).CellSize, g, oColor);
            }
            if (oSymbol is Pdf417Symbol)
            {
                PDF417Settings oPDF417 = oSettings as PDF417Settings;
                MicroPDFSettings oMicroPDF = oSettings as MicroPDFSettings;
                // PDF417 uses its own settings; any other settings are read as MicroPDF settings.
                return (oPDF417 != null)
                    ? ((Pdf417Symbol)oSymbol).Draw(oPDF417.MinModuleWidth, oPDF417.MinModulePitch, g, oColor)
                    : ((Pdf417Symbol)oSymbol).Draw(oMicroPDF.MinModuleWidth, oMicroPDF.MinModulePitch, g, oColor);
            }
            if (oSymbol is DataMatrixSymbol)
            {
                BaseDataMatrixSettings oDataMatrix = (BaseDataMatrixSettings)oSettings;
                return ((DataMatrixSymbol)oSymbol).Draw(oDataMatrix.CellSizeH, oDataMatrix.CellSizeV, g, oColor);
            }
            if (oSymbol is MaxiSymbol)
            {
                return ((MaxiSymbol)oSymbol).Draw(g, oColor);
            }
            // Anything not matched above is taken as a composite symbol.
            CompositeSymbol oCompositeSymbol = (CompositeSymbol)oObject;
            GS1CompositeSymbol oGS1CompositeSymbol = (GS1CompositeSymbol)oSymbol;
            bool bIsExpanded = oGS1CompositeSymbol.SymbolType == GS1CompositeSymbol.SymbolTypes.GS1DatabarExpanded
                || oGS1CompositeSymbol.SymbolType == GS1CompositeSymbol.SymbolTypes.GS1DatabarExpandedStacked;
            // Non-expanded types divide CompositeHeight by Magnification (taken as at least 1),
            // while Expanded types use it as is; both are floored at 1. For example, height 40
            // with magnification 3 gives 13, or 40 when expanded, and height 0 gives 1.
            int nBarHeight = Math.Max(bIsExpanded ? oCompositeSymbol.CompositeHeight : oCompositeSymbol.CompositeHeight / Math.Max(oCompositeSymbol.Magnification, 1), 1);
            return oGS1CompositeSymbol.Draw(oCompositeSymbol.Magnification, nBarHeight, g, oColor);
        }
        #endregion
    }
}
