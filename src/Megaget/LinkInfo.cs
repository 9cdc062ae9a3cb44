using System;
using System.Collections.Generic;
namespace Megaget
{
    public class LinkInfo
    {
        public string Link; //full url
        public Downloader.Type type; //download type? http ftp unimplemented mega 
        public ulong Size; //bytes
        public string filename; //filename with extension
        public string directFilename; //filename with extension, if available
        public FileStatus Status;//availability
        public string UploadDate;//Uploaded on when available
        public string Hoster;//host when available
        public string Description;//description
        /// <summary>
        /// Kept as an int so it serializes without the enum type; cast back when reading.
        /// </summary>
        public int UnrestrictState; //serialized enum int
        public string Password; // container pass when averiguated
        public bool IsSelected; //the checkbox selected on link added
        /// <summary>
        /// Nothing here creates the dictionary, so readers must check for null and cast values.
        /// </summary>
        public Dictionary<string, object> Tags;//container to store anything 
    }
}
