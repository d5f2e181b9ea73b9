/*
 * Pairs a source URL with the file it is saved to, plus a downloaded flag that starts as false.
 */
using System.Linq;

namespace WebServices
{
    public class URLDownloadItem
    {
        public string url; //get from where
        public string filename; // save to file
        public bool downloaded;

        public URLDownloadItem(string _url, string _filename)
        {
            url = _url;
            filename = _filename;
            downloaded = false;
        }

    }
}
