/*
 * Shapes used around error reporting: a report record naming the sending machine, its user, a
 * sub-folder path and comments, plus three status/code/message envelopes. Their messages hold,
 * respectively, a text, a storage access token with its scope, and an upload URL.
 */
using System.Runtime.Serialization.Json;

namespace ObriTo
{
  public class OTPErrorReportClass
  {
    public string from_machine_id { get; set; }
    public string hostdesc { get; set; }
    public string from_username { get; set; }
    public string type { get; set; }
    public string username { get; set; }
    public string sub_folder_path { get; set; }
    public string comments { get; set; }
  }

  /// <summary>
  /// Flag7Result wraps its text one level down, so the string is reached as result.message.message.
  /// </summary>
  public class Flag7ResultMessage
  {
    public string message { get; set; }
  }

  public class Flag7Result
  {
    public string status { get; set; }
    public int code { get; set; }
    public Flag7ResultMessage message { get; set; }
  }

  public class StorageAuthMessage
  {
    public string accessToken { get; set; }
    public string scope { get; set; }
  }

  public class StorageAuth
  {
    public string status { get; set; }
    public int code { get; set; }
    public StorageAuthMessage message { get; set; }
  }

  public class PreSignedurlMessage
  {
    public string uploadUrl { get; set; }    
  }

  public class PreSignedurlResponse
  {
    public string status { get; set; }
    public int code { get; set; }
    public PreSignedurlMessage message { get; set; }
  }

}
