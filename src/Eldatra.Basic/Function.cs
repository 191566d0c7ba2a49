/*
 * Static helpers shared by the web application: reading query, form, cookie and session values
 * through HttpContext.Current, escaping text for SQL literals, HTML and URLs, building pager
 * markup, hashing, mail, watermarking, ZIP extraction, trackback sending, tag balancing and file
 * access relative to the site root. Most helpers pass input through ObjectToString first, so null
 * is treated as an empty string instead of throwing. Any helper using HttpContext.Current needs a
 * live request, and VerifyCodeCheck also needs the session. ZipSetFree relies on InFolder to keep
 * each entry under the target folder, and GetPages and GetPagesToXML share their page count from
 * PageTotal.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace Eldatra.Basic
{
    /// <summary>
    /// 常用函数
    /// </summary>
    public static class Function
    {
        /// <summary>转换为整数，失败返回0</summary>
        public static int IntParse(this object value)
        {
            // TryParse leaves result at 0 on failure, so " 42 " gives 42 after trimming while
            // "12.5", "abc" or an out-of-range number gives 0; callers treat 0 as no value.
            int result;
            int.TryParse(ObjectToString(value).Trim(), out result);
            return result;
        }

        /// <summary>转换为字符串，null 返回空字符串</summary>
        public static string ObjectToString(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>URL 参数</summary>
        public static string GET(string name)
        {
            // The ?? turns a missing query key into an empty string, so callers compare with
            // string.Empty rather than null.
            return HttpContext.Current.Request.QueryString[name] ?? string.Empty;
        }

        /// <summary>表单字段</summary>
        public static string POST(string name)
        {
            // When a field is posted several times the collection indexer joins its values with
            // commas, so a value that itself holds a comma can't be split back; POSTValues keeps
            // them apart.
            return HttpContext.Current.Request.Form[name] ?? string.Empty;
        }

        /// <summary>同名表单字段的全部值（每个一项，值中可以有逗号）</summary>
        public static string[] POSTValues(string name)
        {
            // A missing field gives an empty array, so loops over the result simply do nothing.
            return HttpContext.Current.Request.Form.GetValues(name) ?? new string[0];
        }

        /// <summary>SQL 字符串转义</summary>
        public static string SQLiteEncode(string value)
        {
            // Only single quotes are doubled, e.g. O'Neil becomes O''Neil, the form a value needs
            // to sit between quotes in a built SQL statement.
            return ObjectToString(value).Replace("'", "''");
        }

        /// <summary>HTML 编码</summary>
        public static string HTMLEncode(this string value)
        {
            return HttpUtility.HtmlEncode(ObjectToString(value));
        }

        /// <summary>URL 编码</summary>
        public static string URLEncode(string value)
        {
            return HttpUtility.UrlEncode(ObjectToString(value));
        }

        /// <summary>URL 解码</summary>
        public static string URLDecode(string value)
        {
            return HttpUtility.UrlDecode(ObjectToString(value));
        }

        /// <summary>写入会话 Cookie</summary>
        public static void CookieSet(string name, string value)
        {
            // Days 0 means no Expires is set, so the browser keeps the cookie only for its
            // session.
            CookieSet(name, value, 0);
        }

        /// <summary>写入保存若干天的 Cookie</summary>
        public static void CookieSet(string name, string value, int days)
        {
            // The value is percent-escaped so characters such as ';' or ',' survive in the header;
            // CookieGet reverses this with UnescapeDataString.
            HttpCookie cookie = new HttpCookie(name, Uri.EscapeDataString(ObjectToString(value)));
            // The path comes from the AppPath configuration entry, so the cookie is sent back only
            // for requests under that path.
            cookie.Path = ObjectToString(Core.GetConfig["AppPath"]);
            if (days > 0)
            {
                // Negative days behave like 0 and give a session cookie.
                cookie.Expires = DateTime.Now.AddDays(days);
            }
            // Set replaces a cookie of the same name already added to this response instead of
            // adding a second one.
            HttpContext.Current.Response.Cookies.Set(cookie);
        }

        /// <summary>读取 Cookie</summary>
        public static string CookieGet(string name)
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies[name];
            return cookie == null ? string.Empty : Uri.UnescapeDataString(cookie.Value);
        }

        /// <summary>读取会话变量</summary>
        public static object SessionGet(string name)
        {
            return HttpContext.Current.Session[name];
        }

        /// <summary>核对验证码：会话中的验证码只能用一次，没有验证码时不通过</summary>
        public static bool VerifyCodeCheck(string code)
        {
            string session = ObjectToString(SessionGet("Verifycode"));
            // The stored code is removed before comparing, so each code can be checked once: a
            // second try with the same code fails even if the first failed for another reason.
            HttpContext.Current.Session.Remove("Verifycode");
            // An empty stored code always fails, even against empty input; the input is lowercased
            // and compared exactly, so a match needs the stored code to be lowercase.
            return session != string.Empty && ObjectToString(code).ToLower() == session;
        }

        /// <summary>后台分页链接，{P} 为页码</summary>
        public static string GetPages(int count, int page, int size, string url)
        {
            int total = PageTotal(count, size);
            string html = "<div class=\"sysPages\">";
            for (int i = 1; i <= total; i++)
            {
                // The current page is bold with no link; every other number links to url with {P}
                // replaced, e.g. page 3 of 'List.aspx?Page={P}' gives 'List.aspx?Page=3'.
                html += i == page ? " <b>" + i + "</b>" : " <a href=\"" + url.Replace("{P}", i.ToString()) + "\">" + i + "</a>";
            }
            return html + "</div>\n";
        }

        /// <summary>前台分页XML，{P} 为页码</summary>
        public static string GetPagesToXML(int count, int page, int size, string url)
        {
            int total = PageTotal(count, size);
            // Count, current page and total come first, then one Item per page; the URL sits in
            // CDATA so characters like & need no escaping.
            string xml = "<Count>" + count + "</Count>\n<Page>" + page + "</Page>\n<Total>" + total + "</Total>\n";
            for (int i = 1; i <= total; i++)
            {
                xml += "<Item><Number>" + i + "</Number><URL><![CDATA[" + url.Replace("{P}", i.ToString()) + "]]></URL></Item>\n";
            }
            return xml;
        }

        /// <summary>
        /// Ceiling division: count 25 with size 10 gives (25+9)/10 = 3 pages, count 20 gives 2,
        /// count 0 gives 1 through Math.Max; a size below 1 gives one page instead of dividing by
        /// zero.
        /// </summary>
        private static int PageTotal(int count, int size)
        {
            return size < 1 ? 1 : Math.Max(1, (count + size - 1) / size);
        }

        /// <summary>当前时间</summary>
        public static string GetNow()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>格式化时间，无效时为当前时间</summary>
        public static string GetNow(string value)
        {
            DateTime time;
            // TryParse follows the server's current culture; text it can't read yields the current
            // time rather than an error.
            return DateTime.TryParse(value, out time) ? time.ToString("yyyy-MM-dd HH:mm:ss") : GetNow();
        }

        /// <summary>路径中的文件或目录名</summary>
        public static string GetBaseName(string path)
        {
            // Backslashes become slashes and trailing slashes are cut so a directory path still
            // yields its last name, e.g. 'Theme\Demo\' gives 'Demo'; separators are then turned
            // into the platform's own so Path.GetFileName splits them.
            return Path.GetFileName(ObjectToString(path).Replace('\\', '/').TrimEnd('/').Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>密码单向加密（SHA-256）</summary>
        public static string StringEncryption(string value)
        {
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(ObjectToString(value)));
            }
            // BitConverter gives pairs like 'AB-CD'; dropping dashes and lowercasing yields a
            // 64-character lowercase hex string, the same for the same input each time.
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
        }

        /// <summary>保留换行显示</summary>
        public static string Pre(object value)
        {
            // CRLF is folded to LF first so one line break becomes one <br/>, not two; a lone CR
            // is left as it is.
            return ObjectToString(value).Replace("\r\n", "\n").Replace("\n", "<br/>");
        }

        /// <summary>通过 SMTP 发送 HTML 邮件</summary>
        public static void SendMail(string from, string to, string subject, string body, string host, int port, string uid, string pwd)
        {
            using (MailMessage message = new MailMessage(from, to, subject, body))
            {
                message.IsBodyHtml = true;
                message.BodyEncoding = Encoding.UTF8;
                message.SubjectEncoding = Encoding.UTF8;
                // A port of 0 or below falls back to the standard SMTP port 25.
                using (SmtpClient client = new SmtpClient(host, port > 0 ? port : 25))
                {
                    // Credentials are set only when a user name is given; otherwise the message is
                    // sent without authenticating.
                    if (uid != string.Empty)
                    {
                        client.Credentials = new NetworkCredential(uid, pwd);
                    }
                    client.Send(message);
                }
            }
        }

        /// <summary>在九宫格的某个位置加上水印图片</summary>
        public static void CreateCopyRightImage(string sourcePath, string targetPath, string markPath, int seat, bool deleteSource)
        {
            // Paths are site-relative and mapped to disk; the mapped source path is kept so the
            // file can be deleted after the images are released.
            string source = HttpContext.Current.Server.MapPath(sourcePath);
            using (Image original = Image.FromFile(source))
            using (Bitmap image = new Bitmap(original))
            using (Image mark = Image.FromFile(HttpContext.Current.Server.MapPath(markPath)))
            {
                // Seat 1 to 9 picks a cell of a 3x3 grid row by row: 1 is top-left, 5 the centre,
                // 9 bottom-right. Seat 0 gives column -1 and row 0, which the clamping below turns
                // into the top-left corner.
                int column = (seat - 1) % 3, row = (seat - 1) / 3;
                // The offset is none, half or all of the free width: with an 800px image and a
                // 200px mark, column 1 gives 300 and column 2 gives 600; a mark wider than the
                // image keeps x at 0.
                int x = Math.Max(0, (image.Width - mark.Width) * column / 2);
                int y = Math.Max(0, (image.Height - mark.Height) * row / 2);
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    // Drawing happens on the Bitmap copy, not on the loaded image, which only
                    // supplies its format for saving.
                    graphics.DrawImage(mark, x, y, mark.Width, mark.Height);
                }
                // An image whose format is the in-memory bitmap has no file encoder, so it is
                // saved as PNG; otherwise the source format is kept.
                image.Save(HttpContext.Current.Server.MapPath(targetPath), original.RawFormat.Equals(ImageFormat.MemoryBmp) ? ImageFormat.Png : original.RawFormat);
            }
            // Deletion comes after the using blocks have disposed the images, since Image.FromFile
            // holds the file open until then.
            if (deleteSource)
            {
                File.Delete(source);
            }
        }

        /// <summary>解压 ZIP 文件到目录，覆盖同名文件；有条目落在目录之外时停止并返回 false</summary>
        public static bool ZipSetFree(string zipPath, string folder)
        {
            try
            {
                string root = HttpContext.Current.Server.MapPath(folder);
                using (ZipArchive archive = ZipFile.OpenRead(HttpContext.Current.Server.MapPath(zipPath)))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string target = Path.Combine(root, entry.FullName);
                        // The check runs before anything is written for this entry; at the first
                        // entry that would land outside the folder the method returns false, and
                        // entries already extracted stay on disk.
                        if (!InFolder(folder, entry.FullName))
                        {
                            return false;
                        }
                        // Parent folders are created for each entry, since an archive need not
                        // list its directories as entries.
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // Directory entries have an empty Name, so they only create the folder;
                        // file entries overwrite existing files.
                        if (entry.Name != string.Empty)
                        {
                            entry.ExtractToFile(target, true);
                        }
                    }
                }
                return true;
            }
            catch
            {
                // Any failure, such as a missing archive or a locked file, is reported only as
                // false.
                return false;
            }
        }

        /// <summary>相对路径是否仍在目录（相对网站根目录）之内</summary>
        public static bool InFolder(string folder, string path)
        {
            // A trailing separator is forced onto the root so the prefix test can't match a
            // sibling folder with a longer name, e.g. root 'Theme\' does not prefix 'Theme2\x'.
            string root = Path.GetFullPath(HttpContext.Current.Server.MapPath(folder)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves '..' segments first, so 'a/../../x' is judged by where it
            // really ends up.
            return Path.GetFullPath(Path.Combine(root, path)).StartsWith(root);
        }

        /// <summary>截取字符串</summary>
        public static string StringCut(string value, int length, bool addDots)
        {
            value = ObjectToString(value);
            // Dots are added after cutting, so a cut result has length + 3 characters; a string no
            // longer than length comes back unchanged without dots.
            return value.Length > length ? value.Substring(0, length) + (addDots ? "..." : string.Empty) : value;
        }

        /// <summary>按长度把字符串分成若干段（长度小于1时不分）</summary>
        public static ArrayList GetSeparateSubString(string value, int length)
        {
            ArrayList list = new ArrayList();
            value = ObjectToString(value);
            // A length below 1 would never advance the loop, so the whole string is returned as
            // one item; an empty string with a valid length gives an empty list.
            if (length < 1)
            {
                list.Add(value);
                return list;
            }
            for (int i = 0; i < value.Length; i += length)
            {
                // The last piece takes whatever is left: 'abcdefg' with length 3 gives 'abc',
                // 'def', 'g'.
                list.Add(value.Substring(i, Math.Min(length, value.Length - i)));
            }
            return list;
        }

        /// <summary>发送引用通告，返回“错误|消息”</summary>
        public static string SendTrackback(string trackbackURL, string url, string blogName, string title, string excerpt)
        {
            try
            {
                // Fields are form-encoded as UTF-8, matching the charset sent in the content type
                // below.
                string data = "title=" + HttpUtility.UrlEncode(title) + "&excerpt=" + HttpUtility.UrlEncode(excerpt) + "&url=" + HttpUtility.UrlEncode(url) + "&blog_name=" + HttpUtility.UrlEncode(blogName);
                string answer;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded; charset=utf-8";
                    answer = client.UploadString(trackbackURL.Trim(), data);
                }
                XmlDocument document = new XmlDocument();
                document.LoadXml(answer);
                XmlNode message = document.SelectSingleNode("/response/message");
                // The error text goes through IntParse, so a non-numeric value becomes 0; a
                // missing error node throws and is caught below, while a missing message node just
                // gives an empty message.
                return IntParse(document.SelectSingleNode("/response/error").InnerText) + "|" + (message == null ? string.Empty : message.InnerText);
            }
            catch (Exception e)
            {
                // Network, XML and missing-node failures all come back as error 1 with the
                // exception text.
                return "1|" + e.Message;
            }
        }

        /// <summary>补齐截断后未闭合的标签</summary>
        public static string HTMLMatch(string html)
        {
            // A tag cut off at the end, like '<a hr', is removed first so it is neither matched
            // nor left broken.
            html = Regex.Replace(ObjectToString(html), "<[^>]*$", string.Empty);
            ArrayList open = new ArrayList();
            foreach (Match tag in Regex.Matches(html, @"<(/?)([A-Za-z][A-Za-z0-9]*)[^>]*?(/?)>"))
            {
                string name = tag.Groups[2].Value.ToLower();
                // Self-closing tags and void elements never take a closer, so they are not
                // tracked.
                if (tag.Groups[3].Value == "/" || Regex.IsMatch(name, "^(br|hr|img|input|meta|link|area|base|col|param|embed)$"))
                {
                    continue;
                }
                if (tag.Groups[1].Value == string.Empty)
                {
                    open.Add(name);
                }
                else if (open.LastIndexOf(name) >= 0)
                {
                    // A closer removes its latest matching opener and everything opened after it,
                    // so '<div><b>x</div>' leaves nothing open; a closer with no opener is
                    // ignored.
                    open.RemoveRange(open.LastIndexOf(name), open.Count - open.LastIndexOf(name));
                }
            }
            // Closers are added innermost first: '<div><p>text' becomes '<div><p>text</p></div>'.
            for (int i = open.Count - 1; i >= 0; i--)
            {
                html += "</" + open[i] + ">";
            }
            return html;
        }

        /// <summary>服务运行时间，格式参数依次为天、时、分、秒</summary>
        public static string GetServerRunTime(string format)
        {
            // Measured from the start of the current process, so it starts over whenever that
            // process restarts.
            TimeSpan span = DateTime.Now - Process.GetCurrentProcess().StartTime;
            // Fields are the components, not totals: format '{0}d {1}h' after 2 days 5 hours gives
            // '2d 5h'.
            return string.Format(format, span.Days, span.Hours, span.Minutes, span.Seconds);
        }

        /// <summary>服务器操作系统</summary>
        public static string GetServerOS
        {
            get { return Environment.OSVersion.ToString(); }
        }

        /// <summary>随机字母与数字（以字母开头）</summary>
        public static string GetRandomString(int length)
        {
            const string letters = "abcdefghijklmnopqrstuvwxyz";
            const string chars = letters + "0123456789";
            Random random = new Random();
            StringBuilder stb = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                // Only the first character comes from letters alone; the rest also use digits.
                // Length 0 or below gives an empty string.
                stb.Append(i == 0 ? letters[random.Next(letters.Length)] : chars[random.Next(chars.Length)]);
            }
            return stb.ToString();
        }

        /// <summary>访问者IP</summary>
        public static string GetIPAddress
        {
            get { return ObjectToString(HttpContext.Current.Request.UserHostAddress); }
        }

        /// <summary>读取文件（相对网站根目录）</summary>
        public static string GetFileContent(string path)
        {
            return File.ReadAllText(HttpContext.Current.Server.MapPath(path));
        }

        /// <summary>写入文件（相对网站根目录），overwrite 为 false 时追加</summary>
        public static void FileWrite(string path, string content, bool overwrite)
        {
            string file = HttpContext.Current.Server.MapPath(path);
            if (overwrite)
            {
                File.WriteAllText(file, content);
            }
            else
            {
                // Appending creates a missing file, but neither branch creates its folder, unlike
                // FileCopy.
                File.AppendAllText(file, content);
            }
        }

        /// <summary>复制文件（相对网站根目录），覆盖已有文件</summary>
        public static bool FileCopy(string sourcePath, string targetPath)
        {
            try
            {
                string target = HttpContext.Current.Server.MapPath(targetPath);
                // The target folder is created first so copying into a new folder works; an
                // existing target file is overwritten.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(HttpContext.Current.Server.MapPath(sourcePath), target, true);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
