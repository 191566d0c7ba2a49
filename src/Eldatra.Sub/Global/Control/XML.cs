/*
 * Builds the XML text that the handlers send back to the browser: a Response envelope with a
 * message and a content block, menu Item/Vassal fragments, and an RSS 2.0 channel. HandleBody and
 * FeedBody call SetHeader first, so they need a live HttpContext and change the current response's
 * headers as a side effect. MenuItem only returns a fragment to be embedded elsewhere. All output
 * is built by plain string concatenation, with values placed unchanged inside CDATA sections or
 * attribute quotes.
 */
using System;
using System.Collections;
using System.Web;

using Eldatra.Basic;

namespace Eldatra.Sub.Global.Control
{
    /// <summary>XML(被调用用)</summary>
    public static class XML
    {
        /// <summary>HTTP头编码</summary>
        public static void SetHeader()
        {
            // Marks the response as XML, buffers it, and sets its expiry in the past with Expires
            // -1 and no-cache, so each call is fetched again instead of being served from an
            // earlier reply.
            HttpContext.Current.Response.ContentType = "application/xml";
            HttpContext.Current.Response.Buffer = true;
            HttpContext.Current.Response.ExpiresAbsolute = DateTime.Now.AddSeconds(-1);
            HttpContext.Current.Response.Expires = -1;
            HttpContext.Current.Response.CacheControl = "no-cache";
        }

        /// <summary>XML控制</summary>
        /// <param name="message">消息</param>
        /// <param name="content">内容</param>
        /// <returns>XML代码</returns>
        public static string HandleBody(string message, string content)
        {
            SetHeader();
            string html = string.Empty;
            html += "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
            html += "<Response>\n";
            // Message and content go inside CDATA so the HTML built by callers passes through as
            // text. An empty message gives an empty Message element, which callers use for plain
            // display replies.
            html += "\t<Message><![CDATA[" + message + "]]></Message>\n";
            html += "\t<Content><![CDATA[" + content + "]]></Content>\n";
            html += "</Response>";
            return html;
        }

        /// <summary>菜单节点</summary>
        /// <param name="name">项目名称</param>
        /// <param name="link">项目连接</param>
        /// <param name="arrName">子级名称数组</param>
        /// <param name="arrLink">子级连接数组</param>
        /// <param name="errmsg">错误信息</param>
        /// <returns></returns>
        public static string MenuItem(string name, string link, ArrayList arrName, ArrayList arrLink, string errmsg)
        {
            string htmlStr = string.Empty;
            // When the two child lists differ in length, nothing is written and an empty string is
            // returned instead of an error.
            if (arrName.Count == arrLink.Count)
            {
                // An empty link becomes javascript:void(0); so the Link attribute is never blank.
                // Each child below follows the same rule.
                htmlStr += "<Item Link=\"" + (link != string.Empty ? link : "javascript:void(0);") + "\" Caption=\"" + name + "\">\n";
                for (int i = 0; i < arrName.Count; i++)
                {
                    htmlStr += "\t<Vassal Link=\"" + (arrLink[i].ToString() != string.Empty ? arrLink[i].ToString() : "javascript:void(0);") + "\" Caption=\"" + arrName[i].ToString() + "\"/>\n";
                }
                htmlStr += "</Item>\n";
            }
            return htmlStr;
        }

        /// <summary>菜单节点</summary>
        /// <param name="name">项目名称</param>
        /// <param name="link">项目连接</param>
        /// <param name="errmsg">错误信息</param>
        /// <returns></returns>
        public static string MenuItem(string name, string link, string errmsg)
        {
            string htmlStr = string.Empty;
            ArrayList arrName = new ArrayList();
            ArrayList arrLink = new ArrayList();
            // Two empty lists make the counts match, so the result is an Item with no Vassal
            // children. For example, name A with an empty link gives an Item with Link
            // javascript:void(0); and Caption A, followed directly by its closing tag.
            htmlStr = MenuItem(name, link, arrName, arrLink, errmsg);
            return htmlStr;
        }

        /// <summary>RSS输出</summary>
        /// <param name="title">RSS标题</param>
        /// <param name="link">RSS链接</param>
        /// <param name="intro">RSS介绍</param>
        /// <param name="pubDate">RSS发布日期</param>
        /// <param name="titles">日志标题数组</param>
        /// <param name="links">日志链接数组</param>
        /// <param name="categorys">日志分类数组</param>
        /// <param name="authors">日志作者数组</param>
        /// <param name="times">日志时间数组</param>
        /// <param name="contents">日志内容数组</param>
        /// <param name="password">日志密码数组</param>
        public static string FeedBody(string title, string link, string intro, string pubDate, ArrayList titles, ArrayList links, ArrayList categorys, ArrayList authors, ArrayList times, ArrayList contents, ArrayList password)
        {
            SetHeader();
            string html = string.Empty;
            html += "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
            html += "<rss version=\"2.0\">\n";
            html += "<channel>\n";
            html += "<title><![CDATA[" + title + "]]></title>\n";
            html += "<link><![CDATA[" + link + "]]></link>\n";
            html += "<description><![CDATA[" + intro + "]]></description>\n";
            html += "<pubDate><![CDATA[" + pubDate + "]]></pubDate>\n";
            try
            {
                // Items are written only when the six per-entry lists share one count; password is
                // not part of this check. On a mismatch the channel keeps its header fields but
                // has no items.
                if (titles.Count == links.Count && titles.Count == categorys.Count && titles.Count == authors.Count && titles.Count == times.Count && titles.Count == contents.Count)
                {
                    for (int i = 0; i < titles.Count; i++)
                    {
                        html += "<item>\n";
                        html += "<title><![CDATA[" + titles[i].ToString() + "]]></title>\n";
                        html += "<link><![CDATA[" + links[i].ToString() + "]]></link>\n";
                        html += "<category><![CDATA[" + categorys[i].ToString() + "]]></category>\n";
                        html += "<author><![CDATA[" + authors[i].ToString() + "]]></author>\n";
                        // When a password list is given and this entry's password is non-empty, a
                        // red Password Log marker replaces the entry's content in the description.
                        html += "<description><![CDATA[" + ((password != null && password[i].ToString() != string.Empty) ? "<span style=\"color:#FF0000;\">Password Log</span>" : contents[i].ToString()) + "]]></description>\n";
                        html += "<pubDate><![CDATA[" + times[i].ToString() + "]]></pubDate>\n";
                        html += "</item>\n";
                    }
                }
            }
            catch { }
            // These closing tags come after the try block, so an exception in the item loop is
            // swallowed and the channel and rss elements are still closed.
            html += "</channel>\n";
            html += "</rss>";
            return html;
        }
    }
}
