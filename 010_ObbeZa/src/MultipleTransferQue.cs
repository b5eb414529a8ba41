using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ObbeZa
{
    /// <summary>
    /// The transfer requests of the multiple-transfer view. EnqueMessage queues a new request and
    /// wakes ReadTransferMessages; a request that finds no free channel is kept awaiting through
    /// AddMessage, and each finished transfer (ReleaseMessage) wakes ReadTransferWaitMessages to
    /// start the oldest awaiting one. RemoveMessage drops a cancelled awaiting request.
    /// </summary>
    public class MultipleTransferQue
    {
        private static readonly MultipleTransferQue instance = new MultipleTransferQue();
        private readonly Queue<MultipleSelectedJson> messages = new Queue<MultipleSelectedJson>();
        private readonly List<MultipleSelectedJson> waitMessages = new List<MultipleSelectedJson>();

        public readonly Semaphore multipletransfermsgssemaphore = new Semaphore(0, int.MaxValue);
        public readonly Semaphore multipletransfermsgswaitsemaphore = new Semaphore(0, int.MaxValue);

        public static MultipleTransferQue GetInstance
        {
            get { return instance; }
        }

        public void EnqueMessage(MultipleSelectedJson message)
        {
            lock (messages)
                messages.Enqueue(message);
            multipletransfermsgssemaphore.Release();
        }

        public bool IsQueContainsMsgs()
        {
            lock (messages)
                return messages.Count > 0;
        }

        public MultipleSelectedJson DequeMessage()
        {
            lock (messages)
                return messages.Count > 0 ? messages.Dequeue() : null;
        }

        public void AddMessage(MultipleSelectedJson message)
        {
            lock (waitMessages)
                waitMessages.Add(message);
        }

        public bool IsWaitQueContainsMsgs()
        {
            lock (waitMessages)
                return waitMessages.Count > 0;
        }

        public MultipleSelectedJson DequeWaitMessage()
        {
            lock (waitMessages)
            {
                if (waitMessages.Count == 0)
                    return null;
                MultipleSelectedJson message = waitMessages[0];
                waitMessages.RemoveAt(0);
                return message;
            }
        }

        public void RemoveMessage(int transferIndex)
        {
            lock (waitMessages)
                waitMessages.RemoveAll(m => m.tansferindex == transferIndex);
        }

        public void ReleaseMessage()
        {
            multipletransfermsgswaitsemaphore.Release();
        }
    }
}
