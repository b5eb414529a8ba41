/*
 * Holds incoming JSON payloads in one process-wide concurrent queue. Producers call EnqueJson,
 * which stores each non-empty item and releases App.semaphore once for it. Consumers take items
 * with DequeJson in first-in, first-out order. GetInstance hands out the single queue holder, and
 * ClearJson swaps in a fresh queue, which drops any items still waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace GalviRio
{
    /// <summary>
    /// Incoming Json objects
    /// </summary>
    class CQJson
    {
        /// <summary>
        /// JSON exchange lock
        /// </summary>
        public static readonly object _EnqueDequelockObject = new object();
        private ConcurrentQueue<CQJsonData> cq = new ConcurrentQueue<CQJsonData>();
        private CQJson()
        {
        }

        private static CQJson instance = null;
        private static object _lockCQJsonObject = new object();
        public static CQJson GetInstance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each building a
                // queue.
                if (instance == null)
                {
                    lock (_lockCQJsonObject)
                    {
                        if (instance == null)
                        {
                            instance = new CQJson();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Enque json
        /// </summary>
        /// <param name="InCQDataObj"></param>
        public void EnqueJson(CQJsonData InCQDataObj, int count = 0)
        {
            // Items with null or empty jsondata are dropped before they reach the queue, so they
            // never cause a semaphore release.
            if (string.IsNullOrEmpty(InCQDataObj.jsondata))
            {
                return;
            }

            cq.Enqueue(InCQDataObj);

            try
            {
                // When the caller reports a count above 6000, the producer is held for five
                // seconds before it signals, which slows input down.
                if (count > 6000)
                {
                    Thread.Sleep(5000);
                }
                App.semaphore.Release(1);
            }
            catch (Exception ex)
            {
                // If the release throws, the item stays queued, the error is logged and the thread
                // pauses for one second.
                Log.WriteLogFile("E @ EJ [" + ex.ToString() + "]");
                System.Threading.Thread.Sleep(1000);
            }

        }

        /// <summary>
        /// Deque json
        /// </summary>
        /// <returns></returns>
        public CQJsonData DequeJson()
        {
            CQJsonData jobj = new CQJsonData();

                try
                {
                    // On an empty queue TryDequeue sets jobj to null, so the caller gets null
                    // rather than an empty object.
                    if (cq.TryDequeue(out jobj))
                    {
                        return jobj;
                    }

                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ DJ [" + ex.ToString() + "]");
                }
                return jobj;
        }

        /// <summary>
        /// Clear json
        /// </summary>
        public void ClearJson()
        {
            try
            {
                cq = new ConcurrentQueue<CQJsonData>();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ClearJson [" + ex.ToString() + "]");
            }
        }
    }

    #region Json class

    /// <summary>
    /// Json class object
    /// </summary>
    public class CQJsonData
    {
        public CQType jsontype;
        public string jsondata = string.Empty;
    }
    #endregion
}
