/*
 * Plain data shapes for a backup-cloud ID validation reply: an outer status text, a numeric code
 * and a message object that holds device details and its own integer status.
 */
using System.Runtime.Serialization.Json;

namespace ObriTo
{
  public class BackupCloudIDValidationMessage
  {
    public string os { get; set; }
    public string deviceId { get; set; }
    public string deviceName { get; set; }
    public string desc { get; set; }
    public int status { get; set; }
  }

  public class ValidateBackupCloudID
  {
    public string status { get; set; }
    public int code { get; set; }
    public BackupCloudIDValidationMessage message { get; set; }
  }
}
