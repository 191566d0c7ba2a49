/*
 * Draws a three-character verification image and keeps its text in session. Characters are picked
 * at random from Chars, stored lowercased under "Verifycode", and drawn into a 50×20 PNG over six
 * random silver lines. Each character's dot pattern comes from the Glyphs entry at the same index.
 * The image is written to the response with caching disabled, so each request gets a new code.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;

namespace Eldatra.Sub.Global
{
    /// <summary>
    /// 验证码图片
    /// </summary>
    public static class Verifycode
    {
        /// <summary>可用字符</summary>
        private const string Chars = "ABCDEFHKMNPRSTUVWXY2345678";

        /// <summary>5×7 点阵字形，与 Chars 一一对应，自上而下每行5位</summary>
        private static readonly string[] Glyphs = {
            "01110100011000111111100011000110001", "11110100011000111110100011000111110", "01110100011000010000100001000101110",
            "11100100101000110001100011001011100", "11111100001000011110100001000011111", "11111100001000011110100001000010000",
            "10001100011000111111100011000110001", "10001100101010011000101001001010001", "10001110111010110101100011000110001",
            "10001100011100110101100111000110001", "11110100011000111110100001000010000", "11110100011000111110101001001010001",
            "01111100001000001110000010000111110", "11111001000010000100001000010000100", "10001100011000110001100011000101110",
            "10001100011000110001100010101000100", "10001100011000110101101011010101010", "10001100010101000100010101000110001",
            "10001100010101000100001000010000100", "01110100010000100010001000100011111", "11111000100010000010000011000101110",
            "00010001100101010010111110001000010", "11111100001111000001000011000101110", "00110010001000011110100011000101110",
            "11111000010001000100010000100001000", "01110100011000101110100011000101110"
        };

        /// <summary>
        /// 输出3个字符的验证码图片，小写文本保存在会话 Verifycode 中
        /// </summary>
        public static void Display()
        {
            Random random = new Random();
            string code = string.Empty;
            for (int i = 0; i < 3; i++)
            {
                // Chars has 26 entries and Glyphs has 26 strings in the same order, so any change
                // to one must be matched in the other.
                code += Chars[random.Next(Chars.Length)];
            }
            // The code is stored lowercased, for example "K7A" is saved as "k7a".
            HttpContext.Current.Session["Verifycode"] = code.ToLower();

            using (Bitmap image = new Bitmap(50, 20))
            using (Graphics graphics = Graphics.FromImage(image))
            using (Brush brush = new SolidBrush(Color.FromArgb(0, 0, 128)))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                for (int i = 0; i < 6; i++)
                {
                    graphics.DrawLine(Pens.Silver, random.Next(50), random.Next(20), random.Next(50), random.Next(20));
                }
                // 每个字符占14像素宽，点阵的每一点画成2×2
                for (int i = 0; i < code.Length; i++)
                {
                    // Each glyph string holds 35 bits, read as seven rows of five.
                    string glyph = Glyphs[Chars.IndexOf(code[i])];
                    for (int bit = 0; bit < glyph.Length; bit++)
                    {
                        if (glyph[bit] == '1')
                        {
                            // The column is bit % 5 and the row is bit / 5, each scaled by 2 and
                            // offset by the character's 14-pixel slot. For example, bit 34 of the
                            // third character (i = 2) lands at x = 4 + 28 + 8 = 40 and y = 3 + 12
                            // = 15. That is the furthest dot drawn, so everything fits inside
                            // 50×20.
                            graphics.FillRectangle(brush, 4 + i * 14 + bit % 5 * 2, 3 + bit / 5 * 2, 2, 2);
                        }
                    }
                }
                image.Save(stream, ImageFormat.Png);
                HttpContext.Current.Response.ContentType = "image/png";
                // No-cache stops the browser from reusing an older image whose code no longer
                // matches the session.
                HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                HttpContext.Current.Response.BinaryWrite(stream.ToArray());
            }
        }
    }
}
