/*
 * Plain data holder with six settable string properties and no behavior; each one starts as null
 * until assigned.
 */
namespace PreUninstall
{
  public class Cloudbackup
  {
    public string from_machine_id { get; set; }
    public string from_username { get; set; }
    public string deployment_token { get; set; }
    public string type { get; set; }
    public string status { get; set; }
    public string group_name { get; set; }
  }
}
