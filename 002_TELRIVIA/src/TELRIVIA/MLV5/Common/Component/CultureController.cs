/*
 * Switches the current thread's culture to the ML default and back again, keeping one saved
 * culture. A second change before a restore returns false and leaves the first saved culture
 * untouched. Restore always clears the saved slot, and it should run on the same thread that made
 * the change.
 */
using System.Globalization;
using System.Threading;

namespace TELRIVIA.MLV5.Common.Component
{
    /// <summary>
    /// カルチャコントローラ
    /// </summary>
    internal class CultureController
    {
        /// <summary>
        /// スレッドのカルチャが変更中であるかどうか
        /// </summary>
        public bool IsChangeCurrentThreadCulture
        {
            get { return (SavedCurrentThreadCulture != null); }
        }

        /// <summary>
        /// カルチャが変更前に保存する変数
        /// </summary>
        private CultureInfo SavedCurrentThreadCulture
        {
            get;
            set;
        }

        /// <summary>
        /// スレッドのカルチャをMLの既定ロケールへ変更する処理
        /// </summary>
        public bool ChangeCurrentThreadCultureToMLCulture()
        {
            if (IsChangeCurrentThreadCulture)
            {
                // Guards the single slot, so a nested call cannot overwrite the culture that was
                // in use before the first change.
                return false;
            }

            SavedCurrentThreadCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = LibCulture.GetMLDefaultCulture();

            return true;
        }

        /// <summary>
        /// スレッドのカルチャを変更前状態に戻す処理
        /// </summary>
        public void RestoreCurrentThreadCulture()
        {
            try
            {
                // Does nothing if no change is pending. The saved culture is still cleared in
                // finally.
                if (!IsChangeCurrentThreadCulture)
                {
                    return;
                }

                Thread.CurrentThread.CurrentCulture = SavedCurrentThreadCulture;
            }
            finally
            {
                // Clearing in finally leaves the controller ready for a new change, even if
                // setting the culture throws.
                SavedCurrentThreadCulture = null;
            }
        }
    }
}
