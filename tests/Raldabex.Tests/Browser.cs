/*
 * Lets tests act as a browser against the site. One HttpClient shares the public CookieContainer,
 * so cookies from any response go out with later requests from the same instance, while separate
 * instances act as separate visitors. Send is the one synchronous request path, and the other
 * helpers read its buffered body. Handle and Usual split admin XML or front-end HTML answers into
 * Message and Content. Login gets its verify code through VerifyCode and DecodePng.
 */
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Raldabex.Tests;

/// <summary>像浏览器一样访问网站：保存 Cookie，提交表单，读出验证码。</summary>
public sealed class Browser
{
    private readonly HttpClient client;
    public CookieContainer Cookies { get; } = new CookieContainer();
    public string BaseUrl { get; }

    public Browser(string baseUrl)
    {
        BaseUrl = baseUrl;
        client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { BaseAddress = new Uri(baseUrl) };
    }

    public HttpResponseMessage Send(HttpMethod method, string url, HttpContent content = null)
    {
        var response = client.Send(new HttpRequestMessage(method, url) { Content = content });
        // Status codes are not checked, so error pages are returned like any other answer;
        // buffering lets the later ReadAs...Result calls read the body from memory.
        response.Content.LoadIntoBufferAsync().Wait();
        return response;
    }

    public string Get(string url) => Send(HttpMethod.Get, url).Content.ReadAsStringAsync().Result;

    /// <summary>
    /// Field order and repeated keys are kept, which the category form needs in order to post one
    /// group of fields per row.
    /// </summary>
    public string Post(string url, params (string, string)[] fields) =>
        Send(HttpMethod.Post, url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))).Content.ReadAsStringAsync().Result;

    /// <summary>以 multipart 表单上传文件（字段 sysFilesUpload）</summary>
    public string Upload(string url, string fileName, byte[] data)
    {
        var form = new MultipartFormDataContent { { new ByteArrayContent(data), "sysFilesUpload", fileName } };
        return Send(HttpMethod.Post, url, form).Content.ReadAsStringAsync().Result;
    }

    public string Cookie(string name) => Uri.UnescapeDataString(Cookies.GetCookies(new Uri(BaseUrl))[name]?.Value ?? "");

    /// <summary>后台处理：返回 Message 与 Content</summary>
    public (string Message, string Content) Handle(string query, params (string, string)[] fields)
    {
        string answer = fields.Length > 0 ? Post("/Manage/Handle.aspx?" + query, fields) : Get("/Manage/Handle.aspx?" + query);
        // Throws if the answer is not XML, or if it lacks a Message or Content element, since
        // Element then returns null.
        var xml = XElement.Parse(answer);
        return (xml.Element("Message").Value, xml.Element("Content").Value);
    }

    /// <summary>前台 Ajax 处理：返回 Message 与 Content 片段</summary>
    public (string Message, string Content) Usual(string query, params (string, string)[] fields)
    {
        string answer = fields.Length > 0 ? Post("/Default.aspx?Go=Handle&" + query, fields) : Get("/Default.aspx?Go=Handle&" + query);
        // The pattern must match the whole answer; when it does not, both groups are empty and two
        // empty strings are returned.
        var match = Regex.Match(answer, "^<div class=\"Message\">(.*?)</div><div class=\"Content\">(.*)</div>$", RegexOptions.Singleline);
        return (WebUtility.HtmlDecode(match.Groups[1].Value), match.Groups[2].Value);
    }

    public void Login(string uid, string pwd)
    {
        // Success is judged by the Manager_UID cookie equalling uid; the message is used only in
        // the exception.
        var answer = Handle("Class=Entry&Mode=Login&Job=Post", ("sysUserUID", uid), ("sysUserPWD", pwd), ("sysVerifyCode", VerifyCode()));
        if (Cookie("Manager_UID") != uid) throw new Exception("登录失败：" + answer.Message);
    }

    /// <summary>验证码的字符与 5×7 点阵，取自网站的 Verifycode.cs</summary>
    private static readonly string Source = File.ReadAllText(Path.Combine(SiteFixture.FindRoot(), "src/Eldatra.Sub/Global/Verifycode.cs"));
    private static readonly string Chars = Regex.Match(Source, "Chars = \"(\\w+)\"").Groups[1].Value;
    /// <summary>
    /// Holds every 35-digit 0/1 literal in the source, in order; glyph n stands for Chars[n].
    /// </summary>
    private static readonly string[] Glyphs = Regex.Matches(Source, "\"([01]{35})\"").Select(m => m.Groups[1].Value).ToArray();

    /// <summary>取一张验证码图片，按 5×7 点阵读出文字</summary>
    public string VerifyCode()
    {
        var response = Send(HttpMethod.Get, "/Global/Verifycode.aspx");
        if (response.Content.Headers.ContentType.MediaType != "image/png") throw new Exception("验证码不是 PNG");
        var (width, pixels) = DecodePng(response.Content.ReadAsByteArrayAsync().Result);
        string code = "";
        for (int k = 0; k < 3; k++)
        {
            var bits = new char[35];
            for (int b = 0; b < 35; b++)
            {
                // Gives the offset of the sampled pixel in the RGBA array: for k = 1, b = 7, row 7
                // / 5 = 1 gives y = 3 + 2 = 5 and column 7 % 5 = 2 gives x = 4 + 14 + 4 = 22, so p
                // = (5 * width + 22) * 4.
                int p = ((3 + b / 5 * 2) * width + 4 + k * 14 + b % 5 * 2) * 4;
                bits[b] = pixels[p] == 0 && pixels[p + 1] == 0 && pixels[p + 2] == 128 ? '1' : '0';
            }
            int index = Array.IndexOf(Glyphs, new string(bits));
            // An unmatched dot pattern yields "?" for that position.
            code += index < 0 ? "?" : Chars[index].ToString();
        }
        return code;
    }

    /// <summary>解出 8 位 RGB/RGBA 的 PNG，返回宽度与 RGBA 像素</summary>
    private static (int, byte[]) DecodePng(byte[] png)
    {
        int pos = 8, width = 0, height = 0, colorType = 0;
        var idat = new MemoryStream();
        while (pos < png.Length)
        {
            int length = png[pos] << 24 | png[pos + 1] << 16 | png[pos + 2] << 8 | png[pos + 3];
            string type = System.Text.Encoding.ASCII.GetString(png, pos + 4, 4);
            if (type == "IHDR")
            {
                width = png[pos + 8] << 24 | png[pos + 9] << 16 | png[pos + 10] << 8 | png[pos + 11];
                height = png[pos + 12] << 24 | png[pos + 13] << 16 | png[pos + 14] << 8 | png[pos + 15];
                colorType = png[pos + 17];
            }
            if (type == "IDAT") idat.Write(png, pos + 8, length);
            // Each chunk is 4 length bytes, 4 type bytes, the data and a 4-byte CRC.
            pos += length + 12;
        }
        idat.Position = 0;
        var raw = new MemoryStream();
        // IDAT data is concatenated before decompressing, since one zlib stream may span several
        // chunks.
        new ZLibStream(idat, CompressionMode.Decompress).CopyTo(raw);
        byte[] data = raw.ToArray();
        // Colour type 6 is RGBA with 4 bytes per pixel; any other type is read as RGB.
        int bpp = colorType == 6 ? 4 : 3, stride = width * bpp, i = 0;
        var rgba = new byte[width * height * 4];
        var prev = new byte[stride];
        for (int y = 0; y < height; y++)
        {
            byte filter = data[i++];
            var line = new byte[stride];
            for (int x = 0; x < stride; x++)
            {
                // a, b and c are the left, upper and upper-left bytes of the same channel; on the
                // first row prev is all zero.
                int a = x >= bpp ? line[x - bpp] : 0, b = prev[x], c = x >= bpp ? prev[x - bpp] : 0, p = a + b - c;
                // Filters 1 to 4 are Sub, Up, Average and Paeth; Paeth with a = 10, b = 20, c = 15
                // gives p = 15 and distances 5, 5 and 0, so c is used.
                int predictor = filter switch
                {
                    1 => a,
                    2 => b,
                    3 => (a + b) / 2,
                    4 => Math.Abs(p - a) <= Math.Abs(p - b) && Math.Abs(p - a) <= Math.Abs(p - c) ? a : Math.Abs(p - b) <= Math.Abs(p - c) ? b : c,
                    _ => 0
                };
                // The byte cast keeps the sum modulo 256.
                line[x] = (byte)(data[i++] + predictor);
            }
            // Only RGB is copied, so every alpha byte of the result stays 0.
            for (int x = 0; x < width; x++)
                for (int ch = 0; ch < 3; ch++) rgba[(y * width + x) * 4 + ch] = line[x * bpp + ch];
            prev = line;
        }
        return (width, rgba);
    }
}
