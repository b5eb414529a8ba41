namespace EvleLia
{
    /// <summary>
    /// Request read from the pipe, as the viewer's NamedPipeClient sends it; unique_id pairs it
    /// with its reply.
    /// </summary>
    public class JsonParseModel
    {
        public string unique_id { get; set; }
        public string log_folder_path { get; set; }
        public string date { get; set; }
        public string sub_folder_path { get; set; }
        public string appdata_folder { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// Reply written to the pipe; result is the zip path, or "" when no zip was made.
    /// </summary>
    public class JsonResultModel
    {
        public string unique_id { get; set; }
        public string result { get; set; }
    }
}
