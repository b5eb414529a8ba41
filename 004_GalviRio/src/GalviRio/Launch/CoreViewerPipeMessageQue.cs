using System.Collections.Concurrent;
using System.Threading;

namespace GalviRio.Launch
{
    public class CoreViewerPipeMessageQue
    {
        private ConcurrentQueue<string> CoreviewerMsgs = new ConcurrentQueue<string>();
        public Semaphore CoreviewerMsgSemaphore = new Semaphore(0, 20000);
        
        
        private static object _lockMsgObject = new object();
        private static CoreViewerPipeMessageQue instance = null;

        public static CoreViewerPipeMessageQue GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockMsgObject)
                    {
                        if (instance == null)
                            instance = new CoreViewerPipeMessageQue();
                    }
                }

                return instance;
            }
        }

        public void EnqueMessage(string message)
        {
            CoreviewerMsgs.Enqueue(message);

            try
            {
                CoreviewerMsgSemaphore.Release(1);
            }
            catch (System.Exception ex)
            {
                Log.WriteLogFile("E @ EnqueMessage : "+ex.ToString());
                Thread.Sleep(1000);
            }
        }

        public string DequeMessage()
        {
            string msg = string.Empty;
            try
            {
                if(CoreviewerMsgs.TryDequeue(out msg))
                {
                    return msg;
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLogFile("E @ DequeMessage : " + ex.ToString());
            }

            return msg;
        }
    }
}
