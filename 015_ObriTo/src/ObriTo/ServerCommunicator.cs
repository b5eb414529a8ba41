using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace ObriTo
{
    /// <summary>
    /// The suite's calls to the account web service: login and host list, access tokens, host
    /// registration and renaming, and error codes. Bodies are form-encoded; replies are text,
    /// "Success: ..." on success. The proxy of RPCSettings.ini is used when one is set.
    /// </summary>
    public class ServerCommunicator
    {
        public enum RESULT
        {
            RESULT_SUCCESS,
            RESULT_ERROR,
            RESULT_ERROR_ACETO,
            RESULT_ERROR_BACETO,
            RESULT_ERROR_DRONE_DETECTED,
            RESULT_ERROR_INVALID_HD,
            DEVICE_LOGGED_OUT
        }

        public string AGENT = "RemotePC Windows:";
        public string m_proxyName = string.Empty;
        public int m_proxyPort;
        public string m_proxyUsername = string.Empty;
        public string m_proxyPwd = string.Empty;

        /// <summary>
        /// The window that the calls are made for; replies that need the user are shown over it.
        /// </summary>
        public object Owner { get; }

        public ServerCommunicator()
        {
        }

        public ServerCommunicator(object owner)
        {
            Owner = owner;
        }

        private const string AuthenticateUrl = "https://www1.service.example/cgi-bin/rpc/v1/Authenticate_new.cgi";
        private const string RegisterMachineUrl = "https://www1.service.example/cgi-bin/rpc/v1/register_machine.cgi";

        /// <summary>
        /// The proxy of the "Proxy Settings" section, when its type is not 0 (no proxy).
        /// </summary>
        public bool CheckIfThereIsLocalProxy(ref string proxyName, ref int proxyPort, ref string proxyUsername, ref string proxyPassword)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string proxyType = ini.Read("proxytype", "Proxy Settings");
            proxyName = ini.Read("proxyip", "Proxy Settings");
            if (string.IsNullOrEmpty(proxyType) || proxyType == "0" || string.IsNullOrEmpty(proxyName))
            {
                return false;
            }
            int.TryParse(ini.Read("proxyport", "Proxy Settings"), out proxyPort);
            Utilities.GetProxyCredentials(ref proxyUsername, ref proxyPassword);
            return true;
        }

        public void PopulateLocalProxy(ref HttpWebRequest request, string proxyName, int proxyPort)
        {
            WebProxy proxy = new WebProxy(proxyName, proxyPort);
            if (!string.IsNullOrEmpty(m_proxyUsername))
            {
                proxy.Credentials = new NetworkCredential(m_proxyUsername, m_proxyPwd);
            }
            request.Proxy = proxy;
        }

        public void CheckProxy(ref HttpWebRequest request)
        {
            if (CheckIfThereIsLocalProxy(ref m_proxyName, ref m_proxyPort, ref m_proxyUsername, ref m_proxyPwd))
            {
                PopulateLocalProxy(ref request, m_proxyName, m_proxyPort);
            }
        }

        /// <summary>
        /// Posts the fields form-encoded and returns the reply text; a network failure gives
        /// "NO INTERNET".
        /// </summary>
        public string Post(string url, IDictionary<string, string> fields)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.UserAgent = AGENT + App.Version;
                request.ContentType = "application/x-www-form-urlencoded";
                CheckProxy(ref request);
                byte[] body = Encoding.ASCII.GetBytes(string.Join("&", fields.Select(f => f.Key + "=" + HttpUtility.UrlEncode(f.Value ?? string.Empty))));
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex) when (ex.Response == null)
            {
                RPCSuiteLog.WriteLogFile("E @ ServerCommunicator.Post [" + url + "] " + ex.Message);
                return "NO INTERNET";
            }
            catch (WebException ex)
            {
                using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static bool IsSuccess(string reply)
        {
            return reply.StartsWith("Success", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The value after "name: " (or "name=") on its line of the reply, or "".
        /// </summary>
        public static string Field(string reply, string name)
        {
            foreach (string line in reply.Split('\n'))
            {
                string trimmed = line.Trim();
                foreach (string separator in new[] { ": ", "=" })
                {
                    if (trimmed.StartsWith(name + separator, StringComparison.OrdinalIgnoreCase))
                    {
                        return trimmed.Substring(name.Length + separator.Length).Trim();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Logs in and fetches the account's host list: the access token, the full reply and its
        /// status go to the three ref values.
        /// </summary>
        public bool GetHostList(string accessToken, string username, string password, ref string newAccessToken, ref string fullResponse, ref string status)
        {
            fullResponse = Post(AuthenticateUrl, new Dictionary<string, string> { { "username", username }, { "password", password }, { "at", accessToken }, { "type", "hostlist" } });
            status = fullResponse.Split('\n')[0].Trim();
            if (!IsSuccess(fullResponse))
            {
                return false;
            }
            newAccessToken = Field(fullResponse, "AT");
            return true;
        }

        /// <summary>
        /// The viewer's access token; when refused, the reply's status line (for example
        /// "AUTHENTICATION FAILED", "CANCELLED USER" or "NO INTERNET"), which the callers act on.
        /// </summary>
        public string GetAccessTokenForViewer(string machineID, string username, string password, ref string proxyID)
        {
            string reply = Post(AuthenticateUrl, new Dictionary<string, string> { { "username", username }, { "password", password }, { "machineid", machineID }, { "type", "viewer" } });
            if (!IsSuccess(reply))
            {
                return reply.Split('\n')[0].Trim();
            }
            proxyID = Field(reply, "proxy");
            return Field(reply, "AT");
        }

        /// <summary>
        /// Whether the access token is still accepted; a renewed one replaces it. Without a
        /// network the token is not refused.
        /// </summary>
        public bool CheckIfATValid(ref string accessToken)
        {
            string reply = Post(AuthenticateUrl, new Dictionary<string, string> { { "at", accessToken }, { "type", "validate" } });
            if (reply == "NO INTERNET")
            {
                return true;
            }
            if (!IsSuccess(reply))
            {
                return false;
            }
            string renewed = Field(reply, "AT");
            if (!string.IsNullOrEmpty(renewed))
            {
                accessToken = renewed;
            }
            return true;
        }

        /// <summary>
        /// Registers this computer as a host of the account. Returns a RESULT value; the
        /// verification code, the host access key and whether the account is new come back out.
        /// </summary>
        public int CheckIfThisHostCanBeEnabled(string machineID, string email, string username, string password, string hostDescription, out string verificationCode, out string accessKeyID, out bool isNewUser)
        {
            string reply = Post(RegisterMachineUrl, new Dictionary<string, string> { { "machineid", machineID }, { "email", email }, { "username", username }, { "password", password }, { "hostdesc", hostDescription } });
            verificationCode = Field(reply, "code");
            accessKeyID = Field(reply, "AT");
            isNewUser = Field(reply, "newuser") == "1";
            if (IsSuccess(reply))
            {
                return (int)RESULT.RESULT_SUCCESS;
            }
            RESULT error;
            return Enum.TryParse(Field(reply, "error"), out error) ? (int)error : (int)RESULT.RESULT_ERROR;
        }

        /// <summary>
        /// 1 when the account already has as many hosts as its plan allows.
        /// </summary>
        public int HasMaxHostReached(string accessToken, string username, string hostDescription, ref string response)
        {
            response = Post(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.UserTypeData), new Dictionary<string, string> { { "at", accessToken }, { "username", username }, { "hostdesc", hostDescription } });
            return Field(response, "maxhostreached") == "1" ? 1 : 0;
        }

        public bool UpdateHostInfoScript(bool rename, string accessToken, string hostDescription, ref int result)
        {
            string error = string.Empty;
            return UpdateHostInfoScript(rename, accessToken, hostDescription, ref result, ref error);
        }

        /// <summary>
        /// Renames (rename) or re-registers this host's description on the account.
        /// </summary>
        public bool UpdateHostInfoScript(bool rename, string accessToken, string hostDescription, ref int result, ref string error)
        {
            string reply = Post(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.UpdateHostInfoData), new Dictionary<string, string> { { "at", accessToken }, { "hostdesc", hostDescription }, { "rename", rename ? "1" : "0" } });
            int.TryParse(Field(reply, "result"), out result);
            error = IsSuccess(reply) ? string.Empty : reply;
            return IsSuccess(reply);
        }

        public bool DeleteHostInfo(string machineID, string username, string password, string hostDescription, ref int result)
        {
            string reply = Post(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.UpdateHostInfoData), new Dictionary<string, string> { { "machineid", machineID }, { "username", username }, { "password", password }, { "hostdesc", hostDescription }, { "delete", "1" } });
            int.TryParse(Field(reply, "result"), out result);
            return IsSuccess(reply);
        }

        public bool DeleteHostInfo(string machineID, string username, string password, string hostDescription, ref string result)
        {
            int code = 0;
            bool deleted = DeleteHostInfo(machineID, username, password, hostDescription, ref code);
            result = code.ToString();
            return deleted;
        }

        public void UpdateErrorCodeIntoDB(string errorCode, string message)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            Post(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.CaptureAppErrorsJSP), new Dictionary<string, string> { { "code", errorCode }, { "message", message }, { "machineid", ini.Read("ID", "General Settings") }, { "version", App.Version } });
        }

        /// <summary>
        /// The relay (P2P) server; the reply is "Success: address" or "NO INTERNET".
        /// </summary>
        public void GetP2PServerAddress(ref string result)
        {
            result = Post(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.GetTokenData), new Dictionary<string, string> { { "type", "p2p" } });
        }

        /// <summary>
        /// The request payload of the groups API: its fields as JSON, encrypted with the
        /// product's AES key and Base64-encoded.
        /// </summary>
        public string GetAESGCMEncryption(string accessToken, string username, string groupName, string groupId, string requestType, string machineIds, int count = 0, string newGroupName = "", string extra = "")
        {
            string json = JsonConvert.SerializeObject(new { accessToken, username, groupName, groupId, requestType, machineIds, count, newGroupName, extra });
            return RPCRegitryAPIs.AesHostKeyEncrypt(json);
        }
    }
}
