/*
 * Holds column visibility flags for check table items as an array of ColumnSelectionItem, indexed
 * by item position. By default only the first of the five entries shows its value and range
 * columns. Getters and setters accept a raw index, an EnumArrayOfCheckTableDataItemIndex cast to
 * int, or an EnumCheckTableDataColumn split by Library.GetColumnIndex; all end in the int
 * overloads. Condition columns report the value flag and cannot be set, and Clone makes a deep
 * copy that can change independently.
 */
using System;
using System.Linq;


namespace TELRIVIA.MLV5.Common.CheckTable.Data
{
    /// <summary>
    /// 基準値チェック設定列単位表示設定クラス
    /// </summary>
    [Serializable()]
    public class ColumnSelection : MLDataBase
    {

        //==============================================================================
        // Field
        private ColumnSelectionItem[] m_oItems = new ColumnSelectionItem[]
        {
            new ColumnSelectionItem() {IsValueVisibility = true, IsRangeVisibility = true},
            new ColumnSelectionItem() {IsValueVisibility = false, IsRangeVisibility = false},
            new ColumnSelectionItem() {IsValueVisibility = false, IsRangeVisibility = false},
            new ColumnSelectionItem() {IsValueVisibility = false, IsRangeVisibility = false},
            new ColumnSelectionItem() {IsValueVisibility = false, IsRangeVisibility = false},
        };

        //==============================================================================
        // Property

        /// <summary>基準値チェック設定</summary>
        public ColumnSelectionItem[] Items
        {
            // A notification is raised only when a different array instance is assigned; changing
            // elements in place raises none here.
            get { return m_oItems; }
            set
            {
                if (value != m_oItems)
                {
                    m_oItems = value;
                    NotifyPropertyChanged("Items");
                }
            }
        }   // public ColumnSelectionItem[] Items

        public override object Clone()
        {
            ColumnSelection oData = new ColumnSelection();
            if (this.Items != null)
            {
                // Array.Clone copies only references, so the loop replaces each slot with a cloned
                // item. A null element would make Items[i].Clone() throw NullReferenceException.
                oData.Items = this.Items.Clone() as ColumnSelectionItem[];
                for (int i = 0; i < this.Items.Length; i++)
                {
                    oData.Items[i] = Items[i].Clone() as ColumnSelectionItem;
                }
            }
            else
            {
                // A null array stays null in the copy.
                oData.Items = null;
            }
            return oData;
        }   // public override object Clone()


        //==============================================================================
        // Method

        public bool GetColumnVisibility(int Index, EnumCheckTableDataColumnType Type)
        {
            // Only an index at or past the end becomes InvalidOperationException; a negative index
            // reaches the array access and throws IndexOutOfRangeException.
            if (this.Items == null || this.Items.Count() <= Index)
            {
                throw new InvalidOperationException();
            }
            ColumnSelectionItem oItem = this.Items[Index];
            if (oItem == null)
            {
                throw new InvalidOperationException();
            }

            switch (Type)
            {
                case EnumCheckTableDataColumnType.Value:
                    return oItem.IsValueVisibility;
                case EnumCheckTableDataColumnType.Range:
                    return oItem.IsRangeVisibility;
                // Condition has no flag of its own; the item returns its value flag for it.
                case EnumCheckTableDataColumnType.Condition:
                    return oItem.IsConditionVIsibility;
                default:
                    throw new InvalidOperationException();
            }
        }   // public bool GetColumnVisibility(int Index, EnumCheckTableDataColumnType Type)

        public bool GetColumnVisibility(EnumArrayOfCheckTableDataItemIndex Index, EnumCheckTableDataColumnType Type)
        {
            return GetColumnVisibility((int)Index, Type);
        }   // public bool GetColumnVisibility(EnumArrayOfCheckTableDataItemIndex Index, EnumCheckTableDataColumnType Type)

        public bool GetColumnVisibility(EnumCheckTableDataColumn Column)
        {
            EnumArrayOfCheckTableDataItemIndex index;
            EnumCheckTableDataColumnType type;
            // Splits one column identifier into the item index and column type used by the
            // index-based overload.
            Library.GetColumnIndex(Column, out index, out type);

            return GetColumnVisibility(index, type);
        }   // public bool GetColumnVisibility(EnumCheckTableDataColumn Column)

        public void SetColumnVisibility(int Index, EnumCheckTableDataColumnType Type, bool IsVisible)
        {
            if (this.Items == null || this.Items.Count() <= Index)
            {
                throw new InvalidOperationException();
            }
            ColumnSelectionItem oItem = this.Items[Index];
            if (oItem == null)
            {
                throw new InvalidOperationException();
            }

            switch (Type)
            {
                case EnumCheckTableDataColumnType.Value:
                    // The item's setter raises its own change notification only if the flag
                    // actually changes.
                    oItem.IsValueVisibility = IsVisible;
                    break;
                case EnumCheckTableDataColumnType.Range:
                    oItem.IsRangeVisibility = IsVisible;
                    break;
                // Condition visibility is derived from the value flag, so it cannot be set
                // directly and is rejected like an unknown type.
                case EnumCheckTableDataColumnType.Condition:
                default:
                    throw new InvalidOperationException();
            }
        }   // public void SetColumnVisibility(int Index, EnumCheckTableDataColumnType Type, bool IsVisible)

        public void SetColumnVisibility(EnumArrayOfCheckTableDataItemIndex Index, EnumCheckTableDataColumnType Type, bool IsVisible)
        {
            SetColumnVisibility((int)Index, Type, IsVisible);
        }   // public void SetColumnVisibility(EnumArrayOfCheckTableDataItemIndex Index, EnumCheckTableDataColumnType Type, bool IsVisible)

        public void SetColumnVisibility(EnumCheckTableDataColumn Column, bool IsVisible)
        {
            EnumArrayOfCheckTableDataItemIndex index;
            EnumCheckTableDataColumnType type;
            Library.GetColumnIndex(Column, out index, out type);

            SetColumnVisibility(index, type, IsVisible);
        }   // public void SetColumnVisibility(EnumCheckTableDataColumn Column, bool IsVisible)
    }   // public class ColumnSelection : MLDataBase
}
