namespace GalviRio
{
    /// <summary>
    /// Storage server auth message node tow node
    /// </summary>
    public class StorageAuthMessage
    {

        public string accessToken{ get; set; }
        public string scope { get; set; }


    }

    /// <summary>
    /// Storage server auth message
    /// </summary>
    public class StorageAuth
    {
        
        public string status { get; set; }
        /// <summary>
        /// A reply without a code field leaves this at 0, and a reply without message leaves
        /// message null, so check it before reading accessToken.
        /// </summary>
        public int code { get; set; }
        public StorageAuthMessage message { get; set; }
    }

    /// <summary>
    /// Storage server URL message
    /// </summary>
    public class PreSignedurlMessage
    {
        public string uploadUrl { get; set; }
    }

    /// <summary>
    /// Storage server URL message response structure
    /// </summary>
    public class PreSignedurlResponse
    {
        public string status { get; set; }
        /// <summary>
        /// Same shape as StorageAuth; only message differs, carrying uploadUrl.
        /// </summary>
        public int code { get; set; }
        public PreSignedurlMessage message { get; set; }
    }

}
