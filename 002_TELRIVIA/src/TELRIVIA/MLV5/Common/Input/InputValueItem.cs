/*
 * Holds one input entry as an object ID, its value and an input length, calling the base class's
 * NotifyPropertyChanged with the property name whenever a setter changes a stored value, and
 * supports copying through Clone.
 */
namespace TELRIVIA.MLV5.Common.Input
{
    public class InputValueItem: MLDataBase
    {
        #region Members fields

        private string m_sObjectID = string.Empty;
        private string m_sValue = string.Empty;
        private int m_nInputLength = 0;

        #endregion

        #region Constructors

        public InputValueItem()
        {
        }

        /// <summary>
        /// Assigns the fields directly, so building an item this way calls NotifyPropertyChanged
        /// for none of the three values.
        /// </summary>
        public InputValueItem(string sObjectID, string sValue, int nInputLength)
        {
            m_sObjectID = sObjectID;
            m_sValue = sValue;
            m_nInputLength = nInputLength;
        }

        #endregion

        #region Properties

        public string ObjectID
        {
            get { return m_sObjectID; }
            set {
                // String inequality here compares contents, so assigning an equal string calls
                // NotifyPropertyChanged for no property.
                if (value != m_sObjectID)
                {
                    m_sObjectID = value;
                    NotifyPropertyChanged("ObjectID");
                }
            }
        }

        public string Value
        {
            get { return m_sValue; }
            set {
                if (value != m_sValue)
                {
                    m_sValue = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        public int InputLength
        {
            get { return m_nInputLength; }
            set {
                if (value != m_nInputLength)
                {
                    m_nInputLength = value;
                    NotifyPropertyChanged("InputLength");
                }
            }
        }
        #endregion

                        #region methods

                        public override object Clone()
        {
            // The copy starts from the defaults of empty strings and zero and is filled through
            // the setters, so it notifies only for differing values: an InputLength of 5 notifies
            // "InputLength", one of 0 does not.
            InputValueItem _oInputValueItem = new InputValueItem();
            _oInputValueItem.ObjectID = this.ObjectID;
            _oInputValueItem.Value = this.Value;
            _oInputValueItem.InputLength = this.InputLength;
            return _oInputValueItem;

        }
                        #endregion
    }
}
