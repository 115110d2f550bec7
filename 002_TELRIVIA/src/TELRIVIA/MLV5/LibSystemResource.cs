/*
 * Process-wide switch for forcing a garbage collection after background STA work, with all state
 * static and guarded by one lock. Callers configure it with the two setters and call
 * ReleaseUIElementOnBackgroundSTA after each unit of work. NotifyEndOfBackgroundSTA then re-arms
 * the only-once mode.
 */
using System;

namespace TELRIVIA.MLV5
{
    /// <summary>
    /// バックグラウンド STA（印刷スレッド）のメモリ解放。有効なとき、使用メモリがしきい値（MB）以上なら GC を強制する。
    /// </summary>
    public static class LibSystemResource
    {
        private static readonly object m_oSync = new object();
        private static bool m_bIsEnableGcCollectForced;
        private static long m_nGcCollectForcedThreshold;
        private static bool m_bIsOnlyOnceGcCollect;
        private static bool m_bIsGcCollected;

        /// <summary>強制 GC の有効・しきい値（MB）を設定する</summary>
        public static void SetGcCollectForcedThreshold(bool bIsEnable, long nThresholdMB)
        {
            lock (m_oSync)
            {
                m_bIsEnableGcCollectForced = bIsEnable;
                m_nGcCollectForcedThreshold = nThresholdMB;
            }
        }

        /// <summary>強制 GC をバックグラウンド STA の 1 回の処理で一度だけにするか設定する</summary>
        public static void SetOnlyOnceGcCollect(bool bIsOnlyOnce)
        {
            lock (m_oSync)
            {
                m_bIsOnlyOnceGcCollect = bIsOnlyOnce;
            }
        }

        /// <summary>バックグラウンド STA の後で、条件を満たせば GC を強制する</summary>
        public static void ReleaseUIElementOnBackgroundSTA()
        {
            lock (m_oSync)
            {
                if (!m_bIsEnableGcCollectForced || (m_bIsOnlyOnceGcCollect && m_bIsGcCollected))
                {
                    return;
                }
                // Megabytes come from integer division of bytes. For example, 536,346,624 bytes is
                // 511 MB, below a threshold of 512, so nothing is collected. A threshold of 0 or
                // less collects on every call while enabled.
                if (GC.GetTotalMemory(false) / (1024 * 1024) < m_nGcCollectForcedThreshold)
                {
                    return;
                }
                GC.Collect();
                // Blocks until the collection's pending finalizers have run. The lock is held
                // throughout, so concurrent callers wait for it.
                GC.WaitForPendingFinalizers();
                m_bIsGcCollected = true;
            }
        }

        /// <summary>バックグラウンド STA の処理の終了を通知する（一度だけの GC を再び許す）</summary>
        public static void NotifyEndOfBackgroundSTA()
        {
            lock (m_oSync)
            {
                m_bIsGcCollected = false;
            }
        }
    }
}
