/*
 * Loads key/value strings from an XML file at a server-mapped path and caches the resulting table
 * under a key built from the file name. The instance records the file's Name text, the item count
 * and whether its last load succeeded.
 */
using System;
using System.Web;
using System.Xml;

namespace Eldatra.Basic.Provider
{
    public class Language
    {
        private bool bSuccess = false;
        private string sType = string.Empty;
        private int iCount = 0;

        public bool Success { get { return bSuccess; } }
        public int Count { get { return iCount; } }
        public string Type { get { return sType; } }

        public MyLanguageHashtable GetLanguageList(string filename)
        {
            MyLanguageHashtable returnValue = MyCache.Get("System_Language_" + filename) as MyLanguageHashtable;
            // A fresh instance always reloads, even on a cache hit, because Type and Count are
            // only filled by parsing.
            if (returnValue == null || sType == string.Empty)
            {
                try
                {
                    returnValue = new MyLanguageHashtable();

                    XmlDocument oXmlDocument = new XmlDocument();
                    // With no resolver, the parser does not fetch external DTDs or entities.
                    oXmlDocument.XmlResolver = null;
                    oXmlDocument.Load(HttpContext.Current.Server.MapPath(filename));

                    XmlNode oXmlRoot = oXmlDocument.DocumentElement;

                    // A missing Name element makes this throw, which the catch turns into Success
                    // false.
                    sType = oXmlRoot.SelectNodes("Name").Item(0).InnerText;
                    XmlNodeList oXmlNodeList = oXmlRoot.SelectNodes("Elements/Item");
                    foreach (XmlNode oXmlNode in oXmlNodeList)
                    {
                        XmlNode oXmlNodeKey = oXmlNode.SelectSingleNode("@key");
                        XmlNode oXmlNodeValue = oXmlNode.SelectSingleNode("@value");

                        // Items without a key are skipped, and a missing value is stored as an
                        // empty string.
                        if (oXmlNodeKey != null)
                        {
                            returnValue.Add(oXmlNodeKey.InnerText, oXmlNodeValue != null ? oXmlNodeValue.InnerText : string.Empty);
                        }
                    }

                    iCount = returnValue.Count;

                    bSuccess = true;
                }
                catch
                {
                    bSuccess = false;
                }

                // The table is cached even after a failure, holding whatever items were added
                // before the exception.
                MyCache.Insert("System_Language_" + filename, returnValue);
            }

            return returnValue;
        }
    }
}
