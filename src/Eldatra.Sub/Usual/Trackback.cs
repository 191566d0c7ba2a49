/*
 * Receives trackback pings. Display runs Post for the article named by the ArticleLabel or
 * ArticleID query value and writes a small XML response with an error flag and a message. Post
 * reads the ping fields from the form, collects every validation failure into one string, and
 * stores the ping as a comment only when that string stays empty, so an empty result means
 * success.
 */
using System;
using System.Web;
using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Usual.Handle.Class;

namespace Eldatra.Sub.Usual
{
    public static class Trackback
    {
        #region "Receive"

        public static void Display(MyLanguageHashtable lang, MyDatabase db)
        {
            // Post runs before the content type is set, and its returned text decides the whole
            // response.
            String oXML = String.Empty, message = Post(Function.GET("ArticleLabel"), Function.IntParse(Function.GET("ArticleID")), lang, db);

            HttpContext.Current.Response.ContentType = "text/xml";

            oXML += "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
            oXML += "<response>\n";
            // Error is 0 only when Post returned an empty string; otherwise the message is Post's
            // accumulated text.
            oXML += "<error>" + (message == String.Empty ? "0" : "1") + "</error>\n";
            oXML += "<message>" + (message == String.Empty ? lang["SuccessTrackBackSend"].ToString() : message) + "</message>\n";
            oXML += "</response>";

            HttpContext.Current.Response.Write(oXML);
        }

        private static String Post(String label, Int32 id, MyLanguageHashtable lang, MyDatabase db)
        {
            MyHashtable setting = Core.GetSetting(db);
            String error = String.Empty;

            // When SwitchTrackback is 0 no ping is processed, and the only error is
            // TrackBackNotToReceive.
            if (Function.IntParse(setting["SwitchTrackback"]) != 0)
            {
                // A non-empty label wins: the article id comes from looking the label up, and
                // otherwise the ArticleID value is used as given.
                Int32 article = (label != String.Empty ? Function.IntParse(db.ExecuteScalar("SELECT [art_ID] FROM [" + Core.T_Article + "] WHERE [art_Label] = '" + Function.SQLiteEncode(label) + "'")) : id);
                String title = Function.POST("title"),
                       excerpt = Function.POST("excerpt"),
                       url = Function.POST("url"),
                       blogName = Function.POST("blog_name");

                // A missing title falls back to the URL.
                if (title == String.Empty) title = url;

                //基本验证
                if (article == 0 || Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE [art_ID] = " + article.ToString()).ToString()) < 1)
                    error += "文章编号错误。";
                if (excerpt.Length < 1)
                    error += lang["TrackBackExcerptLength"].ToString();
                // Long excerpts are cut to 252 characters plus three dots; for example, 300
                // characters become 255. The filter checks below see the shortened text.
                if (excerpt.Length > 255)
                    excerpt = excerpt.Substring(0, 252) + "...";

                //高级验证
                if (Function.ObjectToString(setting["Filter"]) != String.Empty)
                {
                    foreach (String spam in Function.ObjectToString(setting["Filter"]).Split(','))
                    {
                        if (spam != String.Empty && excerpt.Contains(spam))
                            error = error.Replace(lang["FailureFilter"].ToString(), String.Empty) + lang["FailureFilter"].ToString();
                    }
                }
                if (url == String.Empty)
                    error += lang["TrackBackNoURL"].ToString();
                if (blogName == String.Empty)
                    error += lang["TrackBackNoBlogName"].ToString();

                //过滤器
                String filter = Function.ObjectToString(setting["Filter"]);
                if (filter != String.Empty)
                {
                    String isFilter = String.Empty;
                    foreach (String spam in filter.Split(','))
                    {
                        // Prefixing a dot moves a match at the start of the excerpt to index 1, so
                        // it still counts as greater than 0, while an empty filter word, which
                        // matches at index 0, is ignored.
                        if (("." + excerpt).IndexOf(spam) > 0)
                        {
                            isFilter = lang["TrackBackExcerptFilter"].ToString();
                            // Stops at the first match whose message text is non-empty.
                            if (isFilter != String.Empty) break;
                        }
                    }
                    error += isFilter;
                }

                //开始向数据库发送交互信号
                if (error == String.Empty)
                {
                    Comment.Insert(article, blogName, title, String.Empty, url, excerpt, 1, Function.IntParse(setting["AutoVerifyTrackback"]), db);
                    // Clears cached comment, feed, article and statistics entries so pages pick up
                    // the new comment.
                    MyCache.RemoveByPattern("(Append_Comments|Feed_Comments|This_Article_(.*)|System_Statistics_(.*)|This_Comments_(.*))");
                }
            }
            else
            {
                error += lang["TrackBackNotToReceive"].ToString();
            }

            return error;
        }

        #endregion
    }
}
