using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Web;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Threading;
using ObriTo.Properties;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;

namespace ObriTo
{
    public partial class UnlockSettings : Window
    {
        private RemotePCSuit RPCSuite = null;
        private string AGENT = "CalvaBex Windows:";

        public UnlockSettings(RemotePCSuit rpcSuite)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            this.InitializeComponent();

            this.RPCSuite = rpcSuite;
            this.EmailLoginUsername.Focus();
        }
        private void btnClose_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOK_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                (sender as Control)?.Focus();
                this.EmailLoginError.Visibility = Visibility.Hidden;

                RPCSuiteLog.WriteLogFile("Unlock Settings Login Clicked");
                if (this.ValidateCredentials() == false)
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                this.btnOK.IsEnabled = false;

                string userEmailID = this.EmailLoginUsername.Text.Trim();
                string userPassword = this.EmailLoginPassword.Password.Trim();
                Thread loginThread = new Thread(() => ValidateUserCredentials(userEmailID, userPassword));
                loginThread.SetApartmentState(ApartmentState.STA);
                loginThread.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("UnlockSettings : E @ btnOK_Click : " + ex.ToString());
            }
        }

        private void ValidateUserCredentials(string userEmailID, string userPassword)
        {
            try
            {
                bool isLoginAPISuccess = false;
                string response = string.Empty;
                string loginWebExceptionResult = string.Empty;

                string WebUrl = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ValidateUnlockSettings);
                string postData = GetPostDataToValidate(userEmailID, userPassword);
                isLoginAPISuccess = ValidateUnlockSettingsAPICall(WebUrl, postData, ref response, ref loginWebExceptionResult);

                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                {
                    Mouse.OverrideCursor = null;
                    this.btnOK.IsEnabled = true;

                    if (isLoginAPISuccess)
                    {
                        this.RPCSuite.IsUserUnlockedSettings = true;
                        RPCSuiteLog.WriteLogFile("Unlock Settings Validation Success");
                        this.RPCSuite.ReloadPreferenceUI();
                        this.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        string errorTextForLogin = GetFailedErrorMsg(loginWebExceptionResult);
                        this.EmailLoginError.Text = errorTextForLogin;
                        this.EmailLoginError.Visibility = Visibility.Visible;
                    }
                }));
            }
            catch(Exception ex)
            {
                RPCSuiteLog.WriteLogFile("UnlockSettings : E @ ValidateUserCredentials : " + ex.ToString());
                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                {
                    Mouse.OverrideCursor = null;
                    this.btnOK.IsEnabled = true;
                    this.EmailLoginError.Text = GetFailedErrorMsg(string.Empty);
                    this.EmailLoginError.Visibility = Visibility.Visible;
                }));
            }
        }

        public bool ValidateUnlockSettingsAPICall(string url, string postData, ref string response, ref string webAPIException)
        {
            bool success = false;
            try
            {
                IniFile iniRPCSettings = new IniFile("RPCSettings.ini");
                try
                {
                    string sCertificateValidation = iniRPCSettings.Read("cv", "General Settings");
                    if (string.IsNullOrEmpty(sCertificateValidation) || sCertificateValidation == "1")
                    {
                        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(App.ValidateServerCertificate);
                    }
                    else
                    {
                        ServicePointManager.ServerCertificateValidationCallback = null;
                    }
                }
                catch (Exception) { }

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Timeout = 30000;
                httpWebRequest.Method = "POST";
                RPCSuiteLog.WriteLogFile("url [" + url + "]");

                Byte[] byteArray = Encoding.ASCII.GetBytes(postData);
                string sVersionInfo = iniRPCSettings.Read("ProductVersion", "General Settings");
                httpWebRequest.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                httpWebRequest.ContentLength = byteArray.Length;
                httpWebRequest.UserAgent = AGENT + sVersionInfo;
                Stream ioStream = httpWebRequest.GetRequestStream();
                ioStream.Write(byteArray, 0, byteArray.Length);
                ioStream.Close();

                using (HttpWebResponse httpWebresponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    if (httpWebresponse != null && httpWebresponse.StatusCode == HttpStatusCode.OK)
                    {
                        success = true;
                        StreamReader streamReader = new StreamReader(httpWebresponse.GetResponseStream());
                        response = streamReader.ReadToEnd();
                        httpWebresponse.Close();
                        streamReader.Close();
                    }
                    else
                    {
                        response = string.Format(strings.String_UnabletoconnecttoCalvaBexserverTryagain, ProductInfo.Name);
                        return false;
                    }
                }
            }
            catch (WebException webException)
            {
                webAPIException = ParseWebException(webException);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ValidateUnlockSettingsAPICall : " + ex.ToString());
                return success;
            }
            return success;
        }

        public string ParseWebException(WebException ex)
        {
            string webAPIException = string.Empty;
            try
            {
                string status = string.Empty;
                string message = string.Empty;
                Stream stream = null;
                StreamReader streamReader = null;
                string sConnectionTimeout = "The operation has timed out";
                string sReqNotFound = "The remote server returned an error: (404) Not Found.";
                if (ex.Status != WebExceptionStatus.Timeout && !ex.Message.ToString().Equals(sConnectionTimeout, StringComparison.OrdinalIgnoreCase)
                    && !ex.Message.ToString().Equals(sReqNotFound, StringComparison.OrdinalIgnoreCase))
                {
                    if (ex.Response != null)
                    {
                        if (string.IsNullOrWhiteSpace(ex.Response.ToString()))
                        {
                            return webAPIException;
                        }
                        using (stream = ex.Response.GetResponseStream())
                        {
                            using (streamReader = new StreamReader(stream))
                            {
                                string response = streamReader.ReadToEnd();
                                RPCSuiteLog.WriteLogFile("PWE [" + response + "]");
                                try
                                {
                                    JavaScriptSerializer ser = new JavaScriptSerializer();
                                    ser.MaxJsonLength = int.MaxValue;
                                    var objects = ser.DeserializeObject(response) as ICollection;
                                    object statusObject = new object();
                                    if (objects != null && ((Dictionary<string, object>)objects).TryGetValue("status", out statusObject) && statusObject != null)
                                    {
                                        status = statusObject.ToString();
                                        var errorResponse = ser.Deserialize<WebExceptionResponse>(response);
                                        Error error = errorResponse.errors.FirstOrDefault();
                                        webAPIException = error?.description ?? string.Empty;
                                    }
                                }
                                catch (Exception) { webAPIException = response; return webAPIException; }
                            }
                        }
                    }
                    else
                    {
                        if (ex.Message != null)
                        {
                            message = ex.Message.ToString();
                        }
                        else
                        {
                            message = ex.ToString();
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                RPCSuiteLog.WriteLogFile("Exception at ParseWebException " + ex2.ToString());
            }

            return webAPIException;
        }

        string GetPostDataToValidate(string userEmailID, string userPassword)
        {
            string post_data = string.Empty;
            IniFile iniRPCSettings = new IniFile("RPCSettings.ini");
            IniFileForUnicode iniHostDesc = new IniFileForUnicode("HostDesc.ini");

            string username = iniRPCSettings.Read("Username", "RPCEnterprise");
            string sTokenValue = iniRPCSettings.Read("HostAT", username);
            string szProxyTopic = iniRPCSettings.Read("HostPT", username);
            string id = iniRPCSettings.Read("ID", "General Settings").Trim();
            string strAESiv = GetAESIV256(id);
            CryptLib cryptLib = new CryptLib();

            string yekSea = iniRPCSettings.Read("yeksea", "General Settings");
            string emailID = cryptLib.encrypt(userEmailID, yekSea, strAESiv);
            string password = cryptLib.encrypt(userPassword, yekSea, strAESiv);

            string versionInfo = iniRPCSettings.Read("ProductVersion", "General Settings");

            string machineName = iniHostDesc.ReadUnicodeData("Host Description", "RegSettings").Trim();
            if (string.IsNullOrEmpty(machineName.Trim()))
            {
                machineName = Environment.MachineName;
            }
            post_data = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(sTokenValue) + "&" +
                        HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(szProxyTopic) + "&" +
                        HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(emailID) + "&" +
                        HttpUtility.UrlEncode("password") + "=" + HttpUtility.UrlEncode(password) + "&" +
                        HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(machineName, Encoding.UTF8) + "&" +
                        HttpUtility.UrlEncode("os") + "=" + HttpUtility.UrlEncode("1") + "&" +
                        HttpUtility.UrlEncode("version") + "=" + HttpUtility.UrlEncode(versionInfo) + "&" +
                        HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(id) + "&" +
                        HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName, Encoding.UTF8) +
                        SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ProductCode);
            return post_data;
        }

        public string GetAESIV256(string sMacID)
        {
            string IV256 = string.Empty;
            if (sMacID.Length < 16)
            {
                int leftChar = 16 - sMacID.Length;
                IV256 = sMacID;
                for (int i = 0; i < leftChar; i++)
                {
                    IV256 = IV256 + "0";
                }
            }
            else
            {
                IV256 = sMacID.Substring(0, 16);
            }
            return IV256;
        }

        private bool ValidateCredentials()
        {
            bool IsValid = false;
            if (string.IsNullOrEmpty(this.EmailLoginUsername.Text.Trim()) && string.IsNullOrEmpty(this.EmailLoginPassword.Password.Trim()))
            {
                this.EmailLoginError.Visibility = Visibility.Visible;
                this.EmailLoginError.Text = strings.String_EnterYourCredentials;
                this.EmailLoginUsername.Focus();
            }
            else if (string.IsNullOrEmpty(this.EmailLoginUsername.Text.Trim()))
            {
                this.EmailLoginError.Visibility = Visibility.Visible;
                this.EmailLoginError.Text = strings.String_EnterEmailAddress;
                this.EmailLoginUsername.Focus();
            }
            else if (Regex.IsMatch(this.EmailLoginUsername.Text.Trim(),
                      @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
                      RegexOptions.IgnoreCase) == false)
            {
                this.EmailLoginError.Visibility = Visibility.Visible;
                this.EmailLoginError.Text = strings.String_EnterValidEmail;
                this.EmailLoginUsername.Focus();
            }
            else if (string.IsNullOrEmpty(this.EmailLoginPassword.Password.Trim()))
            {
                this.EmailLoginError.Visibility = Visibility.Visible;
                this.EmailLoginError.Text = strings.String_EnterPassword;
                this.EmailLoginPassword.Focus();
            }
            else
            {
                IsValid = true;
            }
            return IsValid;
        }

        private string GetFailedErrorMsg(string loginWebExceptionResult)
        {
            string errorTextForLogin = string.Empty;
            switch (loginWebExceptionResult)
            {
                case "Email cannot be blank":
                case "Enter valid email":
                case "Password cannot be blank":
                case "invalid_user":
                case "credentials_invalid":
                case "EMAIL_DOESNT_EXIST":
                    errorTextForLogin = strings.Policy_EmailOrPasswordIsIncorrect;
                    break;
                case "invalid_access":
                case "Invalid access":
                case "invalid_sub_user":
                    errorTextForLogin = strings.Policy_YouDontHaveAdminPrivilege;
                    break;
                default:
                    errorTextForLogin = string.Format(strings.String_UnabletoconnecttoCalvaBexserverTryagain, ProductInfo.Name);
                    break;
            }

            return errorTextForLogin;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void EmailLoginUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(this.EmailLoginUsername.Text))
                    this.EmailLoginError.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("UnlockSettings : E @ EmailLoginUsername_TextChanged : " + ex.ToString());
            }
        }

        private void EmailLoginPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(this.EmailLoginPassword.Password))
                    this.EmailLoginError.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("UnlockSettings : E @ EmailLoginPassword_PasswordChanged : " + ex.ToString());
            }
        }

        private void TextBlockHeader_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                TextBlock textBlock = sender as TextBlock;
                Typeface font = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                FormattedText formattedText = new FormattedText(textBlock.Text, Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, font, textBlock.FontSize, textBlock.Foreground);
                double totalTextWidth = Math.Round(formattedText.Width, 2);
                double blockWidth = Math.Round(textBlock.ActualWidth, 2);
                if (totalTextWidth <= blockWidth)
                    e.Handled = true;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ UnlockSettings - TextBlockHeader_ToolTipOpening : " + ex.ToString());
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
        }
    }
    public class WebExceptionResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public int errorsCount { get; set; }
        public List<Error> errors { get; set; }
    }
}

// The host library's version (019 CalvaBex.Host and the viewer compare remote versions with it); nothing in the suite uses it.
namespace CalvaBex.Common
{
    public class VersionInfo
    {
        public uint major;
        public uint minor;
        public uint build;
        public uint revision;

        public VersionInfo(string version)
        {
            fromString(version, '.');
        }

        public VersionInfo(uint major, uint minor, uint build, uint rev = 0)
        {
            this.major = major;
            this.minor = minor;
            this.build = build;
            this.revision = rev;
        }

        public void reset()
        {
            major = minor = build = revision = 0;
        }
        public void copy(VersionInfo other)
        {
            major = other.major;
            minor = other.minor;
            build = other.build;
            revision = other.revision;
        }
        public void IncrementMajor()
        {
            major++;
            minor = 0;
            build = 0;
            revision = 0;
        }
        public void IncrementMinor()
        {
            minor++;
            build = 0;
            revision = 0;
        }
        public void IncrementBuild()
        {
            build++;
            revision = 0;
        }
        public void IncrementRevision()
        {
            revision++;
        }

        public string toString(char seperator = '.', int numDigits = 4)
        {
            string versionString = major.ToString();
            if (numDigits > 1)
            {
                versionString += seperator + minor.ToString();
            }
            if (numDigits > 2)
            {
                versionString += seperator + build.ToString();
            }
            if (numDigits > 3)
            {
                versionString += seperator + revision.ToString();
            }
            return versionString;
        }

        public bool fromString(string version, char seperator = '.')
        {
            string[] numbers = version.Split(seperator);
            if (numbers.Length != 4)
                return false;
            return UInt32.TryParse(numbers[0], out major)
                && UInt32.TryParse(numbers[1], out minor)
                && UInt32.TryParse(numbers[2], out build)
                && UInt32.TryParse(numbers[3], out revision);
        }

        public bool isValid()
        {
            return major != 0 || minor != 0 || build != 0 || revision != 0;
        }

        public static bool operator >(VersionInfo thisOne, VersionInfo other)
        {
            if (thisOne.major != other.major)
                return thisOne.major > other.major;
            if (thisOne.minor != other.minor)
                return thisOne.minor > other.minor;
            if (thisOne.build != other.build)
                return thisOne.build > other.build;
            return thisOne.revision > other.revision;
        }

        public static bool operator <(VersionInfo thisOne, VersionInfo other)
        {
            if (thisOne.major != other.major)
                return thisOne.major < other.major;
            if (thisOne.minor != other.minor)
                return thisOne.minor < other.minor;
            if (thisOne.build != other.build)
                return thisOne.build < other.build;
            return thisOne.revision < other.revision;
        }
    }
}
