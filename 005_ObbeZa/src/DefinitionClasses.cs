/*
 * Plain data holders for file-transfer item listings with a status string, plus a queue that keeps
 * only the most recent LatestFileDetails entries up to a fixed count.
 */
using System.Collections.Generic;
using System.Net.WebSockets;

namespace ObbeZa
{
    public class TransferFileDetails
    {
        public string filepath;
        public long size;
        public string lmd;
        public int type;
    }

    public class H2VEnumItemsInfoWithStatus
    {
        public string status { get; set; }
        public List<TransferFileDetails> h2v_items_details { get; set; }
        public List<TransferFileDetails> h2v_long_path_items_details { get; set; }
    }
    
    public class V2HEnumItemsInfoWithStatus
    {
        public string status { get; set; }
        public List<V2HEnumItemsInfo> v2h_items_details_for_existence_check { get; set; }
    }

    public class V2HEnumItemsInfo
    {
        public string filepath;
        public int type;
    }

    /// <summary>
    /// Evicts the oldest entry first: with limit 3, enqueuing a fourth item drops the first.
    /// </summary>
    public class LimitedQueue : Queue<LatestFileDetails>
    {
        private int limit = 11;

        /// <summary>
        /// The limit also sets the base queue's initial capacity and replaces the field's default
        /// of 11.
        /// </summary>
        public LimitedQueue(int limit) : base(limit)
        {
            this.limit = limit;
        }

        /// <summary>
        /// Hides Queue.Enqueue instead of overriding it, so the cap applies only when called
        /// through a LimitedQueue reference.
        /// </summary>
        public new void Enqueue(LatestFileDetails item)
        {
            if (Count >= limit)
            {
                Dequeue();
            }

            base.Enqueue(item);
        }
    }

    public class LatestFileDetails
    {
        public string filepath { get; set; }
        public long size { get; set; }
        public string lmd { get; set; }
    }

}
