// Stand-in for the commercial licensing client library (com.softwarekey.Client), which no registry
// serves: own code, written from its callers in this project.
using System.IO;
using System.Net;

namespace com.softwarekey.Client.Utils
{
    /// <summary>
    /// An offline activation request, saved as an HTML page to carry to a machine with internet
    /// access.
    /// </summary>
    public class ManualRequestFile
    {
        private readonly string m_Request;
        private readonly string m_Path;

        public ManualRequestFile(string request, string path)
        {
            m_Request = request;
            m_Path = path;
        }

        public void Save()
        {
            string page = "<!DOCTYPE html>\r\n<html>\r\n<head><title>Activation request</title></head>\r\n<body>\r\n"
                + "<p>Send this activation request to the licence server, then load the response it gives.</p>\r\n"
                + "<pre>" + WebUtility.HtmlEncode(m_Request) + "</pre>\r\n</body>\r\n</html>\r\n";
            File.WriteAllText(m_Path, page);
        }
    }
}
