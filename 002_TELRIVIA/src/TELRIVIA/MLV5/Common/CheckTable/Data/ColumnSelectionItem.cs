/*
 * Stores whether one check table item shows its value column and its range column, both visible by
 * default. Each setter raises NotifyPropertyChanged only when the flag really changes. The
 * condition flag is a read-only mirror of the value flag and is left out of XML serialization, so
 * only the two stored flags are persisted and copied by Clone.
 */
using System;
using System.Xml.Serialization;


namespace TELRIVIA.MLV5.Common.CheckTable.Data
{
    /// <summary>
    /// 基準値チェック設定列単位表示設定クラス
    /// </summary>
    [Serializable()]
    public class ColumnSelectionItem : MLDataBase
    {

        //==============================================================================
        // Field

        /// <summary>基準値チェック判定値表示有無</summary>
        private bool m_bIsValueVisibility = true;


        /// <summary>基準値チェック範囲表示有無</summary>
        private bool m_bIsRangeVisibility = true;


        //==============================================================================
        // Property

        /// <summary>基準値チェック判定値表示有無</summary>
        public bool IsValueVisibility
        {
            get { return m_bIsValueVisibility; }
            set
            {
                // Equal values are skipped, so assigning the current value raises no notification.
                if (value != m_bIsValueVisibility)
                {
                    m_bIsValueVisibility = value;
                    NotifyPropertyChanged("IsValueVisibility");
                }
            }
        }   // public bool IsValueVisibility { get; set; }

        /// <summary>基準値チェック範囲表示有無</summary>
        public bool IsRangeVisibility
        {
            get { return m_bIsRangeVisibility; }
            set
            {
                if (value != m_bIsRangeVisibility)
                {
                    m_bIsRangeVisibility = value;
                    NotifyPropertyChanged("IsRangeVisibility");
                }
            }
        }   // public bool IsRangeVisibility { get; set; }

        /// 基準値チェック条件陳腐化プロパティ
        [XmlIgnore]
        public bool IsConditionVIsibility
        {
            // There is no backing field, so hiding or showing the value column hides or shows the
            // condition column too.
            get { return this.IsValueVisibility; }
        }


        //==============================================================================
        // Method

        public override object Clone()
        {
            // Only the two stored flags are copied; the condition flag follows from
            // IsValueVisibility.
            return new ColumnSelectionItem()
            {
                IsValueVisibility = this.IsValueVisibility,
                IsRangeVisibility = this.IsRangeVisibility
            };
        }   // public override object Clone()


    }   // public class ColumnSelectionItem : MLDataBase
}
