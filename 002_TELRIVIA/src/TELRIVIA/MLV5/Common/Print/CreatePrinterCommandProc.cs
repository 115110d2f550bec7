/*
 * Edits the records of the current print range and stamps print-control values on each one:
 * sort-mark and cut types, header and tail layout numbers, and the total print quantity of the
 * group each record belongs to. The first pass reads m_oCurrentMappedFile record by record,
 * numbers the sequence variables, and picks a sort/cut strategy from the operation settings, an
 * optional per-record preset and the printer capabilities. In the split path a record whose print
 * quantity exceeds its cut-pause quantity is written out as several chunks. Each pass writes into
 * a new memory-mapped file that then replaces m_oCurrentMappedFile. A second pass re-reads that
 * file and writes TotalPrintQty into every record from the group totals gathered in the first
 * pass.
 */
#pragma warning restore 0168, 0219

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Printing;

using TELRIVIA.MLComponent;

using System.IO.MemoryMappedFiles;

using System.IO;

using TELRIVIA.MLV5.Common.Input;
using TELRIVIA.MLV5.Common.Record.Data;
using TELRIVIA.MLV5.Common.Variable.Data;
using TELRIVIA.MLV5.Common.Printer;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Data;

namespace TELRIVIA.MLV5.Common.Print
{
	/// <summary>
	/// プリンタ別印刷コマンドを作成します
	/// </summary>
	public partial class CreatePrinterCommandProc
	{
		//////
		// 関数名：EditRecord
		// 機能説明：レコードの編集を行って印刷対象のレコードを作成します
		// 引数：なし
		// 戻り値：列挙値
		//////
		private EnumResult EditRecord()
		{
			// Any exception in either pass is logged and reported, and the method then returns
			// EnumResult.Error. The finally blocks have already swapped in whatever output file
			// existed at that point.
			try
			{
				// Grand total of the original PrintQty of every input record. It is added before
				// any splitting. The second pass uses it as the total for every record when no
				// group total was recorded.
				int nPrinteQty = 0;
				// Running print quantity since the last record that received a tail. It is saved
				// with the output position into aTotalQtyInfoList and reset to 0 each time a tail
				// closes a group.
				int nCutQty = 0;

				// Counts output records, not input records. A split record advances it once per
				// chunk, so the position stored in TotalQtyInfo matches the record numbering of
				// the second pass.
				int k = m_nBeginRecordNumber;

				// Header and tail layout numbers are handed out from 1 upward. A record left with
				// 0 gets no header or tail.
				int nHeadNumber = 1;
				int nTailNumber = 1;
				bool bSortMarkDone = false;	//ソートマークを出力済みかどうか
				// When true, the Page, ItemValue and Operation branches force sort mark and cut on
				// every record. It also turns off the MLComponent rule that puts a sort mark on
				// the first printed record only, and it lets the printer's sort-mark capability
				// enable splitting.
				bool bDividAllRecord = false;	//全レコードでソートマーク・カットを行うかどうか
				List<TotalQtyInfo> aTotalQtyInfoList = new List<TotalQtyInfo>();

				// Both timings are read once before the loop. Later changes to the shared settings
				// do not affect this run.
				EnumHeaderOutputTiming eHeaderOutputTiming = m_oPrintOperationSettings.HeaderTailSettings.HeaderOutputTiming;
				EnumTailOutputTiming eTailOutputTiming = m_oPrintOperationSettings.HeaderTailSettings.TailOutputTiming;

				// Decides whether PrintNumber records may be split into chunks. The chain below
				// sets it to true in these cases: CanDividRecord is true, the layout is a multiple
				// layout, the print is non-direct, or a direct print goes to a DRV, DRVX or FILE
				// port with header/tail enabled and a head or tail file loaded.
				bool bDividRecord = false;	//レコードを分割する場合

				if( CanDividRecord() == true )		// 印字枚数aなし
				{
					bDividRecord = true;
				}
				//レコード分割設定調整
				else if( m_oLayoutFile.DesignSettings.MultipleSettings.IsMultiple == true )
				{
					bDividRecord = true;					//１枚目印刷制御しないデータ出力する
				}
				else if( m_oMLComponentPrintInfo.PrintType == EnumMLComponentPrintType.DIRECT )
				{
					// Only these three port types can turn on splitting for a direct print. Any
					// other port leaves bDividRecord false.
					if( m_oMLComponentPrintInfo.PortType == "DRV" || MLComponentPrintInfo.PortType == "DRVX" || m_oMLComponentPrintInfo.PortType == "FILE" )
					{
						if( m_oMLComponentPrintInfo.HeaderTailSetting == true && ( m_oHeadFile != null || m_oTailFile != null ) )
						{
							bDividRecord = true;
						}
					}
				}
				else
				{
					bDividRecord = true;				//GLLフレームワークおよびPDLフレームワークのレコード音通信では必ず編集を実行
				}

				// These are kept outside the try block so the finally block can dispose the stream
				// and promote the new file even when the loop returns early or throws.
				MemoryMappedFile oMMFCurrent = null;
				MemoryMappedViewStream oStreamCurrent = null;
				try
				{
					// The output file gets a random map name so it does not clash with the input
					// file still being read.
					oMMFCurrent = MemoryMappedFile.CreateNew(Path.GetRandomFileName(), 1024000L);
					oStreamCurrent = oMMFCurrent.CreateViewStream();
					using( MemoryMappedViewStream oReader = m_oCurrentMappedFile.CreateViewStream() )
					{
						// Counts input records from m_nBeginRecordNumber. The first record read
						// has k2 == m_nBeginRecordNumber + 1, and the record reaching
						// m_nEndRecordNumber counts as the last.
						int k2 = m_nBeginRecordNumber;
						while( MemoryMappedStreamController.EndOfData( oReader ) == false )
						{
							k2++;
							//先頭行かどうか
							bool bFisrtRecord = false;
							if( k2 == ( m_nBeginRecordNumber + 1 ) )
							{
								bFisrtRecord = true;
							}

							//最終行かどうか
							bool bLastRecord = false;
							if( k2 >= m_nEndRecordNumber )
							{
								bLastRecord = true;
							}

							//ファイルから1レコード読み込む
							string[] aFields = MemoryMappedStreamController.ReadFields( oReader );

							//レイアウトファイル変数の加工
							int nFieldIndex = VARIABLE_FIELD_INDEX;

							//通番
							foreach( VariableItem oVariableItem in m_oLayoutFile.Variables )
							{
								// Only variables that m_oTargetVariableInfos allows for the Layout
								// reference are numbered. The others keep the values already in
								// the record.
								if( m_oTargetVariableInfos.CanEdit( EnumPrintVariableReference.Layout, oVariableItem.Number ) == true )
								{
									SetSequenceValueOfRecord( bFisrtRecord, nFieldIndex, true, oVariableItem, m_oLayoutFile.Variables, aFields );
								}
							}

							//グローバルファイル変数の加工
							if( m_oGlobalFile != null )
							{
								// Global variables come after the layout variables, so their block
								// starts LocalVariableCount fields after VARIABLE_FIELD_INDEX.
								nFieldIndex = VARIABLE_FIELD_INDEX + LocalVariableCount;

								//通番
								foreach( VariableItem oVariableItem in m_oGlobalFile.Variables )
								{
									if( m_oTargetVariableInfos.CanEdit( EnumPrintVariableReference.Global, oVariableItem.Number ) == true )
									{
										SetSequenceValueOfRecord( bFisrtRecord, nFieldIndex, false, oVariableItem, m_oGlobalFile.Variables, aFields );
									}
								}
							}

							//ソーティング／カット設定
							EnumSortingMarkCutType eSortingMarkCutType = m_oPrintOperationSettings.PrintSettings.SortingMarkCutType;

							// A preset overrides the sort/cut type and print number for each
							// record. The value is looked up by the record's zero-based index in
							// the range: the first record, with k2 = begin + 1, asks for index 0.
							if( PrintPresetData != null )
							{
								int nPrintNumber;
								PrintPresetData.GetSortingMarkCutType
								(
									m_oLayoutFile.DesignSettings.DeviceType,
									k2 - m_nBeginRecordNumber - 1, out eSortingMarkCutType, out nPrintNumber
								);

								// The preset values are written back into the shared settings.
								// PrintNumber, checked just below, is therefore the value for this
								// record, and the last record's values stay in the settings after
								// the method returns.
								m_oPrintOperationSettings.PrintSettings.SortingMarkCutType = eSortingMarkCutType;
								m_oPrintOperationSettings.PrintSettings.PrintNumber = nPrintNumber;
							}

							// 枚数指定の場合で、印字部数が0または印字枚数が0のとき
							if( eSortingMarkCutType == EnumSortingMarkCutType.PrintNumber )
							{
								RecordHead oRecordHead = new RecordHead( aFields );
								// Splitting by count makes no sense with a print number of 0 or a
								// record quantity of 0. In that case the record is handled as
								// Disable, so it gets neither sort mark nor cut.
								if( m_oPrintOperationSettings.PrintSettings.PrintNumber == 0 || oRecordHead.PrintQty == 0)
								{
									eSortingMarkCutType = EnumSortingMarkCutType.Disable;
								}
							}


							// A printer with sort-mark support can enable splitting for a record
							// that bDividRecord left undivided. This happens only for PrintNumber
							// records and only outside MLComponent printing, unless
							// bDividAllRecord is set.
							bool bDividCurrentRecord = bDividRecord;
							if( m_oPrinter.PrinterInfo.Print.SortMark && ( !IsMLComponent || bDividAllRecord ) && !bDividCurrentRecord )
							{
								bDividCurrentRecord = ( eSortingMarkCutType == EnumSortingMarkCutType.PrintNumber );
							}


							// 枚数指定、かつソートマーク貼りで行うときは改行する.
							if( eSortingMarkCutType == EnumSortingMarkCutType.PrintNumber && bDividCurrentRecord == true )
							{
								RecordHead oRecordHead = new RecordHead( aFields );

								// 印字枚数の更新
								nPrinteQty += oRecordHead.PrintQty;

								// ソートマーク貼り回数
								int nSortType;

								// カット回数
								int nCutType;

								// Every chunk gets sort type 1 and cut type 1. The MLComponent
								// rule further down may still clear the sort type.
								nSortType = 1;
								nCutType = 1;


								// ソートマーク出力設定
								oRecordHead.SortType = nSortType;

								// カット切替指定
								oRecordHead.CutType = nCutType;


								// 印字枚数がカットポーズの枚数を超える場合
								int nPrintQty = oRecordHead.PrintQty;				// 印字枚数
								// The record's CutQty is the largest quantity one chunk may carry.
								int nCutPauseQty = oRecordHead.CutQty;				// カットポーズ
								int nHeadCount = 0;
								// For example, PrintQty 7 with CutQty 3 writes three records with
								// PrintQty 3, 3 and 1, and nCutQty grows by 7 in total. nPrintQty
								// reaches 0 only on the last chunk, which is the only one that can
								// take a Row, Page, ItemValue or Operation tail.
								while( nPrintQty > 0)
								{
									// When the remainder equals the cut-pause quantity, this
									// branch takes it and nPrintQty becomes 0. That chunk is
									// therefore the last one.
									if( nPrintQty >= nCutPauseQty)
									{
										oRecordHead.PrintQty = nCutPauseQty;

										nCutQty += nCutPauseQty;
										nPrintQty -= nCutPauseQty;
									}
									else
									{
										oRecordHead.PrintQty = nPrintQty;
										nCutQty += nPrintQty;
										nPrintQty = 0;
									}

									// When this returns false, the header and tail numbers are
									// worked out locally. Otherwise that assignment is skipped and
									// nHeadNumber and nTailNumber do not advance for this chunk.
									if( SetMLComponetHeadTail( ref oRecordHead ) == false )
									{
										//ヘッダーの作成
										if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.SortingCut )
										{
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Operation && bFisrtRecord == true && nHeadCount == 0 )
										{
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Row && nHeadCount == 0 )
										{
											// 1行ごとの時は分割前のデータレコードの先頭行のみヘッダを出力する
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Page && nHeadCount == 0 )
										{
											// ページごとの時は分割前のデータレコードの1件目のみ
											if( SearchNewPageRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.ItemValue && nHeadCount == 0 )
										{
											// 項目値単位時は1件目が先頭行なら分割前のデータレコードの1件目のみ
											if( SearchSortCutItemRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else
										{
											oRecordHead.HeadLayout = 0;
										}

										//テールの作成
										if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.SortingCut )
										{
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Operation && bLastRecord == true && nPrintQty <= 0 )
										{
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Row && nPrintQty <= 0 )
										{
											// 1行ごとの時は分割前のデータレコードの最終行のみテールを出力する
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Page && nPrintQty <= 0 )
										{
											// ページごとの時は分割前のデータレコードの最終行か、次のレコードが改ページのとき
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsPageEnd == true && bLastRecord == true ) ||
												( SearchNewPageRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.ItemValue && nPrintQty <= 0 )
										{
											// 項目値単位時は最終行か次のレコードが先頭行で
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsNextSortCut == true && bLastRecord == true ) ||
												( SearchSortCutItemRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else
										{
											oRecordHead.TailLayout = 0;
										}
									}


									// For MLComponent printing, the sort mark follows
									// m_oMLComponentPrintInfo.SortMark instead of the split. With
									// SortMark on, only the first record written in the whole run
									// keeps sort type 1 and every later record or chunk gets 0.
									// With SortMark off, every record gets 0.
									if( IsMLComponent && ( !bDividAllRecord ) )
									{
										if( m_oMLComponentPrintInfo.SortMark )
										{
											if( bSortMarkDone == false )
											{
												oRecordHead.SortType = 1;	//初回印刷レコードのみソートマークを出力
												bSortMarkDone = true;
											}
											else
											{
												oRecordHead.SortType = 0;	//2回目以降印刷レコードではソートマークを出力しない
											}
										}
										else
										{
											oRecordHead.SortType = 0;
										}

									}


									//データを格納
									oRecordHead.SetField( aFields );

									//ファイル出力用コマンドの作成
									string text = LibString.MakeSeparatorText( aFields, ',', '"', true, true );

									// The map and stream are passed by ref, so the instances
									// current after the call are the ones the finally block
									// disposes and promotes.
									MemoryMappedStreamController.WriteLine( ref oMMFCurrent, ref oStreamCurrent, text );

									// Advanced after the write, so k equals m_nBeginRecordNumber
									// plus the number of records written so far.
									k++;	//レコード編集位置の更新

									//最終レコードであれば、総印刷枚数をレコードに格納する
									if( oRecordHead.TailLayout > 0 )
									{
										// A tail closes a group. The output position and the
										// quantity since the previous tail are stored so the
										// second pass can give this group's records the same
										// total.
										aTotalQtyInfoList.Add( new TotalQtyInfo( k, nCutQty ) );
										nCutQty = 0;		//印字枚数を０に戻す
									}

									// Counts chunks of the current record. It lets the header
									// conditions above pick out only the first chunk.
									nHeadCount++;
								}
							}
							else
							{
								// The record is written once, unsplit, and its whole quantity goes
								// into both totals.
								RecordHead oRecordHead = new RecordHead( aFields );

								nPrinteQty += oRecordHead.PrintQty;
								nCutQty += oRecordHead.PrintQty;

								// With Enable, sort type and cut type are set to 2. SortingCut
								// header or tail timing has no case in this branch and falls to
								// the final else, which leaves 0.
								if( eSortingMarkCutType == EnumSortingMarkCutType.Enable )
								{
									//ソートマーク設定指定
									oRecordHead.SortType = 2;

									//カット切替指定
									oRecordHead.CutType = 2;

									// This head/tail chain and the ones in the following branches
									// differ from the split path. Each record is written once, so
									// Row timing gives every record both a header and a tail.
									if( SetMLComponetHeadTail( ref oRecordHead ) == false )
									{
										//ヘッダーの作成
										if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Operation && bFisrtRecord == true )
										{
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Row )
										{
											// 1行ごとの時は分割前のデータレコードの先頭行のみヘッダを出力する
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Page )
										{
											// ページごとの時は分割前のデータレコードの1件目のみ
											if( SearchNewPageRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.ItemValue )
										{
											// 項目値単位時は1件目が先頭行なら分割前のデータレコードの1件目のみ
											if( SearchSortCutItemRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else
										{
											oRecordHead.HeadLayout = 0;
										}

										//テールの作成
										if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Operation && bLastRecord == true )
										{
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Row )
										{
											// 1行ごとの時は分割前のデータレコードの最終行のみテールを出力する
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Page )
										{
											// ページごとの時は分割前のデータレコードの最終行か、次のレコードが改ページのとき
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsPageEnd == true && bLastRecord == true ) ||
												( SearchNewPageRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.ItemValue )
										{
											// 項目値単位時は最終行か次のレコードが先頭行で
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsNextSortCut == true && bLastRecord == true ) ||
												( SearchSortCutItemRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else
										{
											oRecordHead.TailLayout = 0;
										}
									}

								}
								else if( eSortingMarkCutType == EnumSortingMarkCutType.Disable )
								{
									//ソートマーク設定指定
									oRecordHead.SortType = 0;

									//カット切替指定
									oRecordHead.CutType = 0;

									if( SetMLComponetHeadTail( ref oRecordHead ) == false )
									{
										//ヘッダーの作成
										if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Operation && bFisrtRecord == true )
										{
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Row )
										{
											// 1行ごとの時は分割前のデータレコードの先頭行のみヘッダを出力する
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Page )
										{
											// ページごとの時は分割前のデータレコードの1件目のみ
											if( SearchNewPageRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.ItemValue )
										{
											// 項目値単位時は1件目が先頭行なら分割前のデータレコードの1件目のみ
											if( SearchSortCutItemRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else
										{
											oRecordHead.HeadLayout = 0;
										}

										//テールの作成
										if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Operation && bLastRecord == true )
										{
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Row )
										{
											// 1行ごとの時は分割前のデータレコードの最終行のみテールを出力する
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Page )
										{
											// ページごとの時は分割前のデータレコードの最終行か、次のレコードが改ページのとき
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsPageEnd == true && bLastRecord == true ) ||
												( SearchNewPageRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.ItemValue )
										{
											// 項目値単位時は最終行か次のレコードが先頭行で
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsNextSortCut == true && bLastRecord == true ) ||
												( SearchSortCutItemRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else
										{
											oRecordHead.TailLayout = 0;
										}
									}
								}
								else if( eSortingMarkCutType == EnumSortingMarkCutType.Row )
								{
									//ソートマーク設定指定
									oRecordHead.SortType = 1;

									//カット切替指定
									oRecordHead.CutType = 1;

									if( SetMLComponetHeadTail( ref oRecordHead ) == false )
									{
										//ヘッダーの作成
										if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Operation && bFisrtRecord == true )
										{
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.SortingCut )
										{
											// 1行ごとの時は分割前のデータレコードの先頭行のみヘッダを出力する
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Row )
										{
											// 1行ごとの時は分割前のデータレコードの先頭行のみヘッダを出力する
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Page )
										{
											// ページごとの時は分割前のデータレコードの1件目のみ
											if( SearchNewPageRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.ItemValue )
										{
											// 項目値単位時は1件目が先頭行なら分割前のデータレコードの1件目のみ
											if( SearchSortCutItemRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else
										{
											oRecordHead.HeadLayout = 0;
										}

										//テールの作成
										if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Operation && bLastRecord == true )
										{
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.SortingCut )
										{
											// 1行ごとの時は分割前のデータレコードの最終行のみテールを出力する
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Row )
										{
											// 1行ごとの時は分割前のデータレコードの最終行のみテールを出力する
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Page )
										{
											// ページごとの時は分割前のデータレコードの最終行か、次のレコードが改ページのとき
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsPageEnd == true && bLastRecord == true ) ||
												( SearchNewPageRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.ItemValue )
										{
											// 項目値単位時は最終行か次のレコードが先頭行で
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsNextSortCut == true && bLastRecord == true ) ||
												( SearchSortCutItemRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else
										{
											oRecordHead.TailLayout = 0;
										}
									}

								}
								else if( eSortingMarkCutType == EnumSortingMarkCutType.Page )
								{
									//ソートマーク設定指定
									bool bSortFlg = SearchNewPageRecord( oRecordHead.RecordNum, true );
									if( bSortFlg == true )
									{
										oRecordHead.SortType = 1;
									}
									else
									{
										oRecordHead.SortType = 0;
									}

									//カット切替指定
									bool bCutFlg;
									// The cut goes where the next record starts a new page. It
									// also goes on the last record of the range when this is the
									// final page file or record end counts as page end.
									if( ( SearchNewPageRecord( oRecordHead.RecordNum, false ) ) ||
										( m_bFinalPageFile == true && bLastRecord == true ) ||
										( m_bIsRecordEndAsPageEnd == true && bLastRecord == true ) )
									{
										bCutFlg = true;
										oRecordHead.CutType = 1;
									}
									else
									{
										bCutFlg = false;
										oRecordHead.CutType = 0;
									}

									// This overrides the page-based decision. The flags are
									// updated too, so SortingCut header and tail timing follow the
									// forced values.
									if( bDividAllRecord == true )
									{
										oRecordHead.SortType = 1;
										oRecordHead.CutType = 1;
										bSortFlg = true;
										bCutFlg = true;
									}

									if( SetMLComponetHeadTail( ref oRecordHead ) == false )
									{
										//ヘッダーの作成
										if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Operation && bFisrtRecord == true )
										{
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.SortingCut && bSortFlg == true )
										{
											// 1行ごとの時は分割前のデータレコードの先頭行のみヘッダを出力する
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Row )
										{
											// 1行ごとの時は分割前のデータレコードの先頭行のみヘッダを出力する
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Page )
										{
											// ページごとの時は分割前のデータレコードの1件目のみ
											if( SearchNewPageRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.ItemValue )
										{
											// 項目値単位時は1件目が先頭行なら分割前のデータレコードの1件目のみ
											if( SearchSortCutItemRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else
										{
											oRecordHead.HeadLayout = 0;
										}

										//テールの作成
										if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Operation && bLastRecord == true )
										{
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.SortingCut && bCutFlg == true )
										{
											// 1行ごとの時は分割前のデータレコードの最終行のみテールを出力する
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Row )
										{
											// 1行ごとの時は分割前のデータレコードの最終行のみテールを出力する
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Page )
										{
											// ページごとの時は分割前のデータレコードの最終行か、次のレコードが改ページのとき
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsPageEnd == true && bLastRecord == true ) ||
												( SearchNewPageRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.ItemValue )
										{
											// 項目値単位時は最終行か次のレコードが先頭行で
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsNextSortCut == true && bLastRecord == true ) ||
												( SearchSortCutItemRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else
										{
											oRecordHead.TailLayout = 0;
										}
									}

								}
								else if( eSortingMarkCutType == EnumSortingMarkCutType.ItemValue )
								{
									//ソートマーク設定指定
									bool bSortFlg = SearchSortCutItemRecord( oRecordHead.RecordNum, true );
									if( bSortFlg == true )
									{
										oRecordHead.SortType = 1;
									}
									else
									{
										oRecordHead.SortType = 0;
									}

									//カット切替指定
									bool bCutFlg;
									// The cut goes when SearchSortCutItemRecord(…, false) reports
									// a new sort/cut item. It also goes on the last record when
									// this is the final page file or record end counts as the next
									// sort/cut.
									if( ( SearchSortCutItemRecord( oRecordHead.RecordNum, false ) ) ||
										( m_bFinalPageFile == true && bLastRecord == true ) ||
										( m_bIsRecordEndAsNextSortCut == true && bLastRecord == true ) )
									{
										bCutFlg = true;
										oRecordHead.CutType = 1;
									}
									else
									{
										bCutFlg = false;
										oRecordHead.CutType = 0;
									}

									if( bDividAllRecord == true )
									{
										oRecordHead.SortType = 1;
										oRecordHead.CutType = 1;
										bSortFlg = true;
										bCutFlg = true;
									}

									if( SetMLComponetHeadTail( ref oRecordHead ) == false )
									{
										//ヘッダーの作成
										if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Operation && bFisrtRecord == true )
										{
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.SortingCut && bSortFlg == true )
										{
											// 1行ごとの時は分割前のデータレコードの先頭行のみヘッダを出力する
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Row )
										{
											// 1行ごとの時は分割前のデータレコードの先頭行のみヘッダを出力する
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Page )
										{
											// ページごとの時は分割前のデータレコードの1件目のみ
											if( SearchNewPageRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.ItemValue )
										{
											// 項目値単位時は1件目が先頭行なら分割前のデータレコードの1件目のみ
											if( SearchSortCutItemRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else
										{
											oRecordHead.HeadLayout = 0;
										}

										//テールの作成
										if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Operation && bLastRecord == true )
										{
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.SortingCut && bCutFlg == true )
										{
											// 1行ごとの時は分割前のデータレコードの最終行のみテールを出力する
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Row )
										{
											// 1行ごとの時は分割前のデータレコードの最終行のみテールを出力する
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Page )
										{
											// ページごとの時は分割前のデータレコードの最終行か、次のレコードが改ページのとき
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsPageEnd == true && bLastRecord == true ) ||
												( SearchNewPageRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.ItemValue )
										{
											// 項目値単位時は最終行か次のレコードが先頭行で
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsNextSortCut == true && bLastRecord == true ) ||
												( SearchSortCutItemRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else
										{
											oRecordHead.TailLayout = 0;
										}
									}
								}
								else if( eSortingMarkCutType == EnumSortingMarkCutType.Operation )
								{
									//ソートマーク設定指定
									bool bSortFlg = m_bFirstPageFile == true && bFisrtRecord == true;
									if( bSortFlg == true )
									{
										oRecordHead.SortType = 1;
									}
									else
									{
										oRecordHead.SortType = 0;
									}

									//カット切替指定
									bool bCutFlg = m_bFinalPageFile == true && bLastRecord == true;
									if( bCutFlg == true )
									{
										oRecordHead.CutType = 1;
									}
									else
									{
										oRecordHead.CutType = 0;
									}

									if( bDividAllRecord == true )
									{
										oRecordHead.SortType = 1;
										oRecordHead.CutType = 1;
										bSortFlg = true;
										bCutFlg = true;
									}

									if( SetMLComponetHeadTail( ref oRecordHead ) == false )
									{
										//ヘッダーの作成
										if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Operation && bFisrtRecord == true )
										{
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.SortingCut && bSortFlg == true )
										{
											// 1行ごとの時は分割前のデータレコードの先頭行のみヘッダを出力する
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Row )
										{
											// 1行ごとの時は分割前のデータレコードの先頭行のみヘッダを出力する
											oRecordHead.HeadLayout = nHeadNumber;
											nHeadNumber++;
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.Page )
										{
											// ページごとの時は分割前のデータレコードの1件目のみ
											if( SearchNewPageRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else if( m_oHeadFile != null && eHeaderOutputTiming == EnumHeaderOutputTiming.ItemValue )
										{
											// 項目値単位時は1件目が先頭行なら分割前のデータレコードの1件目のみ
											if( SearchSortCutItemRecord( oRecordHead.RecordNum, true ) )
											{
												oRecordHead.HeadLayout = nHeadNumber;
												nHeadNumber++;
											}
											else
											{
												oRecordHead.HeadLayout = 0;
											}
										}
										else
										{
											oRecordHead.HeadLayout = 0;
										}

										//テールの作成
										if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Operation && bLastRecord == true )
										{
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.SortingCut && bCutFlg == true )
										{
											// 1行ごとの時は分割前のデータレコードの最終行のみテールを出力する
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Row )
										{
											// 1行ごとの時は分割前のデータレコードの最終行のみテールを出力する
											oRecordHead.TailLayout = nTailNumber;
											nTailNumber++;
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.Page )
										{
											// ページごとの時は分割前のデータレコードの最終行か、次のレコードが改ページのとき
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsPageEnd == true && bLastRecord == true ) ||
												( SearchNewPageRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else if( m_oTailFile != null && eTailOutputTiming == EnumTailOutputTiming.ItemValue )
										{
											// 項目値単位時は最終行か次のレコードが先頭行で
											if( ( m_bFinalPageFile == true && bLastRecord == true ) ||
												( m_bIsRecordEndAsNextSortCut == true && bLastRecord == true ) ||
												( SearchSortCutItemRecord( oRecordHead.RecordNum, false ) ) )
											{
												oRecordHead.TailLayout = nTailNumber;
												nTailNumber++;
											}
											else
											{
												oRecordHead.TailLayout = 0;
											}
										}
										else
										{
											oRecordHead.TailLayout = 0;
										}
									}
								}
								else if( eSortingMarkCutType == EnumSortingMarkCutType.PrintNumber )
								{
									// 上記の条件で改行しているため何もしない
									oRecordHead.SortType = 1;
									oRecordHead.CutType = 1;
								}

								// Same MLComponent sort-mark rule as in the split path, shared
								// through bSortMarkDone. Only one record in the whole run can keep
								// the mark.
								if( IsMLComponent && ( !bDividAllRecord ) )
								{
									if( m_oMLComponentPrintInfo.SortMark )
									{
										if( bSortMarkDone == false )
										{
											oRecordHead.SortType = 1;	//初回印刷レコードのみソートマークを出力
											bSortMarkDone = true;
										}
										else
										{
											oRecordHead.SortType = 0;	//2回目以降印刷レコードではソートマークを出力しない
										}
									}
									else
									{
										oRecordHead.SortType = 0;
									}

								}

								//データを格納
								oRecordHead.SetField( aFields );

								//ファイル出力用コマンドの作成
								string text = LibString.MakeSeparatorText( aFields, ',', '"', true, true );

								MemoryMappedStreamController.WriteLine( ref oMMFCurrent, ref oStreamCurrent, text );

								k++;	//レコード編集位置の更新

								//最終レコードであれば、総印刷枚数をレコードに格納する
								if( oRecordHead.TailLayout > 0 )
								{
									aTotalQtyInfoList.Add( new TotalQtyInfo( k, nCutQty ) );
									nCutQty = 0;		//印字枚数を０に戻す
								}
							}

							// Cancellation is checked once per input record, after all its output
							// lines are written. The finally block still promotes the partly
							// written file before Cancel is returned.
							if( m_oCancelToken != null && m_oCancelToken.Value.IsCancellationRequested == true )
							{
								ShowError( "Wrn99000001" );
								return EnumResult.Cancel;
							}
						}

						//最終レコードで総印刷枚数更新が作成していない場合の対応
						if( nCutQty > 0 )
						{
							aTotalQtyInfoList.Add( new TotalQtyInfo( k, nCutQty ) );
							nCutQty = 0;		//印字枚数を０に戻す
						}
					}
				}
				finally
				{
					if( oStreamCurrent != null ) oStreamCurrent.Dispose();
					if( m_oCurrentMappedFile != null ) m_oCurrentMappedFile.Dispose();
					m_oCurrentMappedFile = oMMFCurrent;
				}


				//シーケンス出力設定を更新する
				foreach( VariableItem oVariableItem in m_oLayoutFile.Variables )
				{
					if( m_oTargetVariableInfos.CanEdit( EnumPrintVariableReference.Layout, oVariableItem.Number ) == true )
					{
						if( oVariableItem.IsRecordSequenceItem() == true )
						{
							UpdateSequenceValue( oVariableItem, m_oLayoutFile.Variables );
						}
					}
				}

				if( m_oGlobalFile != null )
				{
					foreach( VariableItem oVariableItem in m_oGlobalFile.Variables )
					{
						if( m_oTargetVariableInfos.CanEdit( EnumPrintVariableReference.Global, oVariableItem.Number ) == true )
						{
							if( oVariableItem.IsRecordSequenceItem() == true )
							{
								UpdateSequenceValue( oVariableItem, m_oGlobalFile.Variables );
							}
						}
					}
				}


				// Second pass: every edited record is read again and its TotalPrintQty is set,
				// because a group's total is known only once its tail has been reached.
				oMMFCurrent = null;
				oStreamCurrent = null;
				try
				{
					oMMFCurrent = MemoryMappedFile.CreateNew(Path.GetRandomFileName(), 1024000L);
					oStreamCurrent = oMMFCurrent.CreateViewStream();

					using( MemoryMappedViewStream oReader = m_oCurrentMappedFile.CreateViewStream() )
					{
						// k2 restarts at m_nBeginRecordNumber. It therefore numbers output records
						// the same way k did, and can be compared with the stored TotalQtyInfo
						// positions.
						int k2 = m_nBeginRecordNumber;
						// Index of the group the current record belongs to. Records are read in
						// order, so it only moves forward.
						int nNextTotalQtyInfoIndex = 0;
						while( MemoryMappedStreamController.EndOfData( oReader ) == false )
						{
							k2++;

							//ファイルから1レコード読み込む
							string[] aFields = MemoryMappedStreamController.ReadFields( oReader );

							RecordHead oRecordHead = new RecordHead( aFields );

							//最終レコードに総印刷枚数を入れる
							int TotaltQty;
							// With no group recorded, every record gets the grand total of the
							// whole range.
							if( aTotalQtyInfoList.Count == 0 )
							{
								TotaltQty = nPrinteQty;
							}
							else
							{
								// A record belongs to the first group whose end position is at or
								// after it. The index moves by at most one group per record. For
								// example, groups ending at 3 and 5 after begin 0 give records 1
								// to 3 the first total and records 4 and 5 the second.
								if( k2 > aTotalQtyInfoList[nNextTotalQtyInfoIndex].Rec )
								{
									nNextTotalQtyInfoIndex++;
								}

								TotaltQty = aTotalQtyInfoList[nNextTotalQtyInfoIndex].TotaltQty;
							}

							// The computed total replaces the TotalPrintQty of the record head,
							// and SetField then copies it back into the fields.
							oRecordHead.TotalPrintQty = TotaltQty;	// 更新

							//更新した項目をfieldsの配列に格納
							oRecordHead.SetField( aFields );

							//ファイル出力用コマンドの作成
							string text = LibString.MakeSeparatorText( aFields, ',', '"', true, true );

							MemoryMappedStreamController.WriteLine( ref oMMFCurrent, ref oStreamCurrent, text );


							// Cancellation works as in the first pass. The partly written second
							// file still replaces m_oCurrentMappedFile in the finally block below.
							if( m_oCancelToken != null && m_oCancelToken.Value.IsCancellationRequested == true )
							{
								ShowError( "Wrn99000001" );
								return EnumResult.Cancel;
							}
						}
					}
				}
				finally
				{
					// The first-pass file is released here, and the file now holding the totals
					// becomes m_oCurrentMappedFile.
					if( oStreamCurrent != null ) oStreamCurrent.Dispose();
					if( m_oCurrentMappedFile != null ) m_oCurrentMappedFile.Dispose();
					m_oCurrentMappedFile = oMMFCurrent;
				}

				// Reached only when both passes finish without cancellation or exception.
				return EnumResult.OK;
			}
			catch( Exception exp )
			{
				// The full exception goes to the log. The user sees the Err05010001 message with
				// the exception text.
				PutExceptionLog( exp );
				ShowError( "Err05010001", exp.Message );
			}
			// Reached only through the catch block. Both normal paths return earlier with OK or
			// Cancel.
			return EnumResult.Error;
		}
	}
}
