/*
 * Holds one install found by Util.GetPaths: its directory and sh value.
 */
namespace InvoiceExtraction
{
    public class PathInfo
    {
        public string path;
        public string sh;
    }
}
