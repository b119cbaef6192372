/*
 * Plain holder for a download URI, a file path, a short comment and a Version.
 */
using System;

namespace NetInterfaces
{
    public class FwUpdateInfo
    {
        public string DownloadUri { get; set; }
        public string PublicFilePath { get; set; }
        public string ShortComment { get; set; }
        public Version Version { get; set; }
    }
}
