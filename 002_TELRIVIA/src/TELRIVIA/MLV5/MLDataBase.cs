/*
 * Base for data classes: derived code calls NotifyPropertyChanged to raise PropertyChanged for one
 * property, and Clone returns a shallow copy.
 */
using System;
using System.ComponentModel;

namespace TELRIVIA.MLV5
{
    /// <summary>
    /// データクラスの基底クラス（変更通知と複製）
    /// </summary>
    [Serializable()]
    public abstract class MLDataBase : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// プロパティ値が変更されたときに発生します。
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// <see cref="PropertyChanged"/> イベントを発生させます。
        /// </summary>
        /// <param name="sPropertyName">プロパティ名。</param>
        protected void NotifyPropertyChanged(string sPropertyName)
        {
            // Taking a local copy first means a handler removed on another thread between the
            // check and the call cannot cause a null call.
            var handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }

        /// <summary>
        /// このインスタンスの複製を作成します。
        /// </summary>
        public virtual object Clone()
        {
            // MemberwiseClone shares reference-type fields with the original and also copies the
            // PropertyChanged subscribers.
            return this.MemberwiseClone();
        }
    }
}
