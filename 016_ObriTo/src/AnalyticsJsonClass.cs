/*
 * Holds one record for Newtonsoft.Json to serialize as a JSON object. Callers fill only the fields
 * they need, and the fields left null are dropped from the output.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using Newtonsoft.Json;

public class AnalyticsJsonClass
{
    /// <summary>
    /// Has no JsonProperty attribute, so its own name is the key. Under default serializer settings
    /// it is written as null when unset rather than left out.
    /// </summary>
    public string type_id { get; set; }

    /// <summary>
    /// Each field below is typed as string, so callers must format any flag or count values
    /// themselves. A null value leaves the key out.
    /// </summary>
    [JsonProperty("is_success", NullValueHandling = NullValueHandling.Ignore)]
    public string is_success { get; set;}

    [JsonProperty("conn_type", NullValueHandling = NullValueHandling.Ignore)]
    public string conn_type{ get; set;}

    [JsonProperty("count", NullValueHandling = NullValueHandling.Ignore)]
    public string count { get; set;}

    [JsonProperty("desc", NullValueHandling = NullValueHandling.Ignore)]
    public string desc { get; set;}

    [JsonProperty("pt", NullValueHandling = NullValueHandling.Ignore)]
    public string pt { get; set;}

    [JsonProperty("br_s", NullValueHandling = NullValueHandling.Ignore)]
    public string br_s { get; set;}

    [JsonProperty("pr_s", NullValueHandling = NullValueHandling.Ignore)]
    public string pr_s { get; set;}

    [JsonProperty("v_type", NullValueHandling = NullValueHandling.Ignore)]
    public string v_type { get; set;}

    [JsonProperty("h_type", NullValueHandling = NullValueHandling.Ignore)]
    public string h_type { get; set;}

    [JsonProperty("v_ver", NullValueHandling = NullValueHandling.Ignore)]
    public string v_ver { get; set;}

    [JsonProperty("h_ver", NullValueHandling = NullValueHandling.Ignore)]
    public string h_ver { get; set;}

    /// <summary>
    /// Nullable so an unset value can be left out. When set, it is written as a JSON number, not a
    /// string like the fields above.
    /// </summary>
    [JsonProperty("rtt", NullValueHandling = NullValueHandling.Ignore)]
    public Int32? rtt { get; set; }
}
