/*
 * Data shapes for the JSON that crosses the pipe: a request carrying an id, paths, a date and a
 * type, and a reply pairing that same id with a result string.
 */
namespace GalviRio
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

    public class JsonResultModel
    {
        public string unique_id { get; set; }
        public string result { get; set; }
    }
}
