/*
 * Record of text fields keyed by unique_id: log, sub-folder and appdata paths, a date and a type.
 */
using System.Runtime.Serialization.Json;

namespace ObriTo
{
  public class JsonParseModel
  {
    public string unique_id { get; set; }
    public string log_folder_path { get; set; }
    public string date { get; set; }
    public string sub_folder_path { get; set; }
    public string appdata_folder { get; set; }
    public string type { get; set; }
  }
}
