/*
 * Binds a JSON object whose three keys are full URLs to string properties, using JsonProperty
 * names because such keys cannot be written as C# identifiers.
 */
using Newtonsoft.Json;

namespace GalviRio
{
    public class BackupDcflagsAvailable
    {
        [JsonProperty("https://evsoregon.brivedor.com/evs/test.jpg")]
        public string httpsevsoregonidrivecomevstestjpg { get; set; }

        [JsonProperty("https://evsvirginia.brivedor.com/evs/test.jpg")]
        public string httpsevsvirginiaidrivecomevstestjpg { get; set; }

        [JsonProperty("https://evsireland.brivedor.com/evs/test.jpg")]
        public string httpsevsirelandidrivecomevstestjpg { get; set; }
    }
}
