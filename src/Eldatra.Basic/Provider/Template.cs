/*
 * Renders XML through an XSLT file identified by a site-relative path. The compiled transform is
 * cached per path in MyCache, so each stylesheet is loaded and compiled once until that entry is
 * removed. GetContent runs the transform with four extension objects available to the stylesheet.
 * Print then writes the result to the response, taking the content type from the stylesheet's
 * output method.
 */
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Xsl;

namespace Eldatra.Basic.Provider
{
    /// <summary>
    /// XSLT 模板：以网站根目录下的 XSL 转换 XML
    /// </summary>
    public class Template
    {
        /// <summary>
        /// Path used both as the cache key suffix and for MapPath.
        /// </summary>
        private string path;

        /// <summary>模板路径（相对网站根目录）</summary>
        public Template(string path)
        {
            this.path = path;
        }

        /// <summary>编译后的模板，缓存于 System_Template_ + 路径</summary>
        private XslCompiledTransform Transform
        {
            get
            {
                XslCompiledTransform xslt = MyCache.Get("System_Template_" + path) as XslCompiledTransform;
                if (xslt == null)
                {
                    xslt = new XslCompiledTransform();
                    // MapPath resolves a path without a leading "~/" or "/" relative to the
                    // current request's directory.
                    xslt.Load(HttpContext.Current.Server.MapPath(path));
                    MyCache.Insert("System_Template_" + path, xslt);
                }
                return xslt;
            }
        }

        /// <summary>转换结果</summary>
        public string GetContent(string xml)
        {
            return GetContent(xml, false);
        }

        /// <summary>转换结果，isXml 为 true 时返回未转换的 XML</summary>
        public string GetContent(string xml, bool isXml)
        {
            if (isXml)
            {
                // In raw mode the stylesheet is never loaded or compiled.
                return xml;
            }
            XsltArgumentList arguments = new XsltArgumentList();
            arguments.AddExtensionObject("urn:Date", new XsltArgument.Date());
            arguments.AddExtensionObject("urn:Integer", new XsltArgument.Integer());
            arguments.AddExtensionObject("urn:String", new XsltArgument.String());
            arguments.AddExtensionObject("urn:URL", new XsltArgument.URL());
            // A plain StringWriter reports UTF-16. Overriding Encoding makes any XML declaration
            // written by the transform say UTF-8.
            StringWriter writer = new UTF8StringWriter();
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                Transform.Transform(reader, arguments, writer);
            }
            return writer.ToString();
        }

        /// <summary>输出到页面，内容类型取自模板的输出方式</summary>
        public void Print(string xml, bool isXml)
        {
            string content = GetContent(xml, isXml);
            // Raw XML is always sent as text/xml. Otherwise Html gives text/html, Text gives
            // text/plain, and any other method gives text/xml.
            XmlOutputMethod method = isXml ? XmlOutputMethod.Xml : Transform.OutputSettings.OutputMethod;
            HttpContext.Current.Response.ContentType = method == XmlOutputMethod.Html ? "text/html" : (method == XmlOutputMethod.Text ? "text/plain" : "text/xml");
            HttpContext.Current.Response.Write(content);
        }

        /// <summary>声明为 UTF-8 的字符串输出</summary>
        private class UTF8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
