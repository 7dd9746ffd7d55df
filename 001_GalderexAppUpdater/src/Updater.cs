/*
 * Fetches an XML document from a URL once at construction, caches its latest version and download
 * link, and tells callers whether their version is older.
 */
using System;
using System.Net;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Galderex.AppUpdater
{
    public class Updater
    {
        private XDocument _xmlDoc;
        public string XMLFileLocation { get; private set; }
        public Version LatestVersion { get; private set; }
        public string DownloadLink { get; private set; }

        public Updater(string url)
        {

            XMLFileLocation = url;
            string xmlString;
            using (WebClient webClient = new WebClient())
                xmlString = webClient.DownloadString(XMLFileLocation);
            _xmlDoc = XDocument.Parse(xmlString);
            // Both reads need the parsed _xmlDoc, so they must follow the parse; failures here
            // throw from the constructor.
            LatestVersion = GetVersionOnServer();
            DownloadLink = GetDownloadLink();
        }

        public bool isUpdateRequired(Version currentVersion)
        {
            // True only when currentVersion is older, e.g. 1.2 against 1.3; equal or newer gives
            // false.
            return currentVersion.CompareTo(LatestVersion) < 0;
        }

        private Version GetVersionOnServer()
        {
            return new Version(_xmlDoc.XPathSelectElement("HandPunchAdminUpdater/LatestVersion").Value);
        }

        private string GetDownloadLink()
        {
            return _xmlDoc.XPathSelectElement("HandPunchAdminUpdater/DownloadLink").Value;
        }
    }
}
