/*
 * Fetches a JSON array of relay host names, then sends a timed HTTPS HEAD request to each host,
 * one after another. Unreachable hosts are dropped, and the rest are sorted by time. If the list
 * can't be fetched, or no host answers, both ref strings come back empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Fetches the relay (proxy) servers' names, times an HTTPS request to each and gives back the reachable ones,
    /// nearest first, as "name:ms,name:ms" (pno) and the first three names (top3proxy).
    /// </summary>
    public class ProxyHttpsPing
    {
        /// <summary>
        /// The value is in milliseconds and applies both to the list request and to each ping.
        /// Because the pings run in sequence, the worst-case total is roughly this value times one
        /// more than the number of hosts.
        /// </summary>
        public int Timeout = 5000;

        public void Initializeandcallforping(ref string pno, ref string top3proxy)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            List<KeyValuePair<string, long>> times = new List<KeyValuePair<string, long>>();
            foreach (string proxy in GetProxyList())
            {
                long rtt = HttpsPing(proxy);
                if (rtt >= 0)
                    times.Add(new KeyValuePair<string, long>(proxy, rtt));
            }
            // OrderBy is stable, so ties keep their list order. Example: a:120, b:45, c:300, d:80
            // gives pno "b:45,d:80,a:120,c:300" and top3proxy "b,d,a". With fewer than three
            // hosts, top3proxy lists only those hosts.
            times = times.OrderBy(t => t.Value).ToList();
            pno = string.Join(",", times.Select(t => t.Key + ":" + t.Value));
            top3proxy = string.Join(",", times.Take(3).Select(t => t.Key));
            Log.WriteLogFile("PROXY PING : pno [" + pno + "]");
        }

        List<string> GetProxyList()
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(APIURLS.GetUrl(WebUrlEnum.ProxyList));
                req.Timeout = Timeout;
                req.UserAgent = "CalvaBex Windows:" + App.Version;
                using (WebResponse response = req.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    // A JSON body of null yields an empty list instead of null, so the foreach
                    // above never meets null.
                    return new JavaScriptSerializer().Deserialize<List<string>>(reader.ReadToEnd()) ?? new List<string>();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("PROXY PING : proxy list not received : " + ex.Message);
                return new List<string>();
            }
        }

        long HttpsPing(string proxy)
        {
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://" + proxy + "/");
                req.Method = "HEAD";
                req.Timeout = Timeout;
                using (req.GetResponse()) { }
            }
            catch (WebException ex)
            {
                // A WebException that carries a response, such as a 403 or 404, still counts as
                // reachable, and its time is kept. No response at all (a DNS failure, timeout or
                // TLS error) returns -1.
                if (ex.Response == null)
                    return -1;
                ex.Response.Close();
            }
            catch (Exception)
            {
                return -1;
            }
            // The elapsed time includes connection setup and the TLS handshake, not only the round
            // trip.
            return watch.ElapsedMilliseconds;
        }
    }
}
