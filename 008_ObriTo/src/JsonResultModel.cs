/*
 * Reply line read from the pipe: result text keyed by unique_id.
 */
using System.Runtime.Serialization.Json;

namespace ObriTo
{
  public class JsonResultModel
  {
    public string unique_id { get; set; }
    public string result { get; set; }
  }
}
