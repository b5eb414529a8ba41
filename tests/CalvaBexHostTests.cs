using System.Collections.Generic;
using System.Reflection;
using CalvaBex.Host;
using Xunit;

namespace Tests
{
    public class CalvaBexHostTests
    {
        // Mono refuses the pipe server itself (message mode and PipeSecurity are Windows-only), so the
        // lines a client sends go straight to the handler's reader.
        [Fact]
        public void AccessPipeClientAddAndRemoveReachTheServiceCallbacks()
        {
            AccessNotifierPipe notifier = new AccessNotifierPipe();
            List<string> notified = new List<string>();
            int chats = 0;
            notifier.PipeNotify = notified.Add;
            notifier.ChatPipeNotifty = () => chats++;
            MethodInfo readAccessPipe = typeof(AccessNotifierPipe).GetMethod("ReadAccessPipe", BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (string line in new[] { "1001|viewer-1", "1005", "1002|viewer-2|viewer-3", "1003" })
                readAccessPipe.Invoke(notifier, new object[] { line });

            Assert.Equal(new[] { "viewer-1", "viewer-2", "viewer-3" }, notified);
            Assert.Equal(1, chats);
        }
    }
}
