/*
 * Assembles the XML that drives front-end pages. GetXML puts site config, settings, statistics and
 * the caller's XML under one root element, followed by lists of categories, most-read articles,
 * random articles, navigation pages, latest comments, top tags and fellows. Every list except the
 * random articles is read through MyCache and queried only when its entry is missing. GetComment
 * and GetBoardList return paged fragments for one article's comments and for the board, caching
 * each page's rows and the total count. Row values go into CDATA sections as they are, and list
 * sizes come from the site settings.
 */
using System.Web;
using System.Text;
using System.Data;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Usual
{
    /// <summary>
    /// Raldabex 4 用户前端页模块静态类
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// 获取页面顶部XML
        /// </summary>
        /// <param name="attXML">附加XML</param>
        /// <param name="db">数据库操作对象</param>
        /// <returns>XML</returns>
        public static string GetXML(string attXML, MyDatabase db)
        {
            StringBuilder stb = new StringBuilder();
            // The settings supply the row limits for the hot, random, comment, tag and fellow
            // lists below.
            MyHashtable setting = Core.GetSetting(db);
            stb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
            stb.Append("<Raldabex.UI>\n");
            // The blocks follow a fixed order under the root: config, setting and statistics, then
            // the caller's XML, then the lists.
            stb.Append("<Global.Config>\n" + Core.GetConfigToXML + "</Global.Config>\n");
            stb.Append("<Global.Setting>\n" + Core.GetSettingToXML(db) + "</Global.Setting>\n");
            stb.Append("<Global.Statistics>\n" + Core.GetStatisticsToXML(db) + "</Global.Statistics>\n");
            // attXML is appended verbatim, so it must already be a well-formed fragment for the
            // result to parse.
            stb.Append(attXML);
            stb.Append("<Append.Categorys>\n");
            // Cache-aside: null means the entry is absent, so the rows are queried and stored.
            // While the entry stays cached, category changes in the database do not appear here.
            DataRowCollection drc_Categorys = MyCache.Get("Append_Categorys") as DataRowCollection;
            if (drc_Categorys == null)
            {
                // All categories are loaded, ordered by cate_Sorting ascending, with no row limit.
                drc_Categorys = db.GetDS("SELECT * FROM [" + Core.T_Category + "] ORDER BY [cate_Sorting] ASC", Core.T_Category).Tables[Core.T_Category].Rows;
                MyCache.Insert("Append_Categorys", drc_Categorys);
            }
            foreach (DataRow row in drc_Categorys)
            {
                stb.Append("<Item>\n");
                // Values are placed in CDATA without escaping, so characters such as < and & reach
                // the consumer as plain text.
                stb.Append("<Category.ID><![CDATA[" + row["cate_ID"] + "]]></Category.ID>\n");
                stb.Append("<Category.Label><![CDATA[" + row["cate_Label"] + "]]></Category.Label>\n");
                stb.Append("<Category.Name><![CDATA[" + row["cate_Name"] + "]]></Category.Name>\n");
                stb.Append("<Category.ArticleCount><![CDATA[" + row["cate_ArticleCount"] + "]]></Category.ArticleCount>\n");
                stb.Append("<Category.Sorting><![CDATA[" + row["cate_Sorting"] + "]]></Category.Sorting>\n");
                stb.Append("</Item>\n");
            }
            stb.Append("</Append.Categorys>\n");

            stb.Append("<Append.HotArticles>\n");
            // The cached rows keep the count that AppendHotArticleNum had when the entry was
            // filled; a changed setting takes effect only once the entry is gone.
            DataRowCollection drc_HotArticles = MyCache.Get("Append_HotArticles") as DataRowCollection;
            if (drc_HotArticles == null)
            {
                // The LEFT JOIN keeps articles with no matching category, whose cate_ fields then
                // come out empty. Only articles with nonzero art_Verify are included, ordered by
                // art_Reader descending and limited to AppendHotArticleNum rows.
                drc_HotArticles = db.GetDS("SELECT * FROM [" + Core.T_Article + "] LEFT JOIN [" + Core.T_Category + "] ON (" + Core.T_Article + ".art_CategoryID = " + Core.T_Category
                    + ".cate_ID) WHERE (" + Core.T_Article + ".art_Verify <> 0) ORDER BY " + Core.T_Article + ".art_Reader DESC", 0, Function.IntParse(setting["AppendHotArticleNum"]), Core.T_Article).Tables[Core.T_Article].Rows;
                MyCache.Insert("Append_HotArticles", drc_HotArticles);
            }
            foreach (DataRow row in drc_HotArticles)
            {
                stb.Append("<Item>\n");
                stb.Append("<Article.ID><![CDATA[" + row["art_ID"] + "]]></Article.ID>\n");
                stb.Append("<Article.Label><![CDATA[" + row["art_Label"] + "]]></Article.Label>\n");
                stb.Append("<Article.Tags><![CDATA[" + row["art_Tags"] + "]]></Article.Tags>\n");
                stb.Append("<Article.Title><![CDATA[" + row["art_Title"] + "]]></Article.Title>\n");
                stb.Append("<Article.Explain><![CDATA[" + row["art_Explain"] + "]]></Article.Explain>\n");
                stb.Append("<Article.Content><![CDATA[" + row["art_Content"] + "]]></Article.Content>\n");
                stb.Append("<Article.Publish><![CDATA[" + row["art_Publish"] + "]]></Article.Publish>\n");
                stb.Append("<Article.Password><![CDATA[" + row["art_Password"] + "]]></Article.Password>\n");
                stb.Append("<Article.Reader><![CDATA[" + row["art_Reader"] + "]]></Article.Reader>\n");
                stb.Append("<Article.Put><![CDATA[" + row["art_Put"] + "]]></Article.Put>\n");
                stb.Append("<Category.ID><![CDATA[" + row["cate_ID"] + "]]></Category.ID>\n");
                stb.Append("<Category.Label><![CDATA[" + row["cate_Label"] + "]]></Category.Label>\n");
                stb.Append("<Category.Name><![CDATA[" + row["cate_Name"] + "]]></Category.Name>\n");
                stb.Append("<Category.ArticleCount><![CDATA[" + row["cate_ArticleCount"] + "]]></Category.ArticleCount>\n");
                stb.Append("</Item>\n");
            }
            stb.Append("</Append.HotArticles>\n");

            stb.Append("<Append.RandomArticles>\n");
            // This list is not cached, so the database draws a new random selection on every call.
            // It uses the same join and filter as the hot list, limited to AppendRandomArticleNum
            // rows.
            foreach (DataRow row in db.GetDS("SELECT * FROM [" + Core.T_Article + "] LEFT JOIN [" + Core.T_Category + "] ON (" + Core.T_Article + ".art_CategoryID = " + Core.T_Category + ".cate_ID) WHERE ("
                + Core.T_Article + ".art_Verify <> 0) ORDER BY RANDOM(*)", 0, Function.IntParse(setting["AppendRandomArticleNum"]), Core.T_Article).Tables[Core.T_Article].Rows)
            {
                stb.Append("<Item>\n");
                stb.Append("<Article.ID><![CDATA[" + row["art_ID"] + "]]></Article.ID>\n");
                stb.Append("<Article.Label><![CDATA[" + row["art_Label"] + "]]></Article.Label>\n");
                stb.Append("<Article.Tags><![CDATA[" + row["art_Tags"] + "]]></Article.Tags>\n");
                stb.Append("<Article.Title><![CDATA[" + row["art_Title"] + "]]></Article.Title>\n");
                stb.Append("<Article.Explain><![CDATA[" + row["art_Explain"] + "]]></Article.Explain>\n");
                stb.Append("<Article.Content><![CDATA[" + row["art_Content"] + "]]></Article.Content>\n");
                stb.Append("<Article.Publish><![CDATA[" + row["art_Publish"] + "]]></Article.Publish>\n");
                stb.Append("<Article.Password><![CDATA[" + row["art_Password"] + "]]></Article.Password>\n");
                stb.Append("<Article.Reader><![CDATA[" + row["art_Reader"] + "]]></Article.Reader>\n");
                stb.Append("<Article.Put><![CDATA[" + row["art_Put"] + "]]></Article.Put>\n");
                stb.Append("<Category.ID><![CDATA[" + row["cate_ID"] + "]]></Category.ID>\n");
                stb.Append("<Category.Label><![CDATA[" + row["cate_Label"] + "]]></Category.Label>\n");
                stb.Append("<Category.Name><![CDATA[" + row["cate_Name"] + "]]></Category.Name>\n");
                stb.Append("<Category.ArticleCount><![CDATA[" + row["cate_ArticleCount"] + "]]></Category.ArticleCount>\n");
                stb.Append("</Item>\n");
            }
            stb.Append("</Append.RandomArticles>\n");

            stb.Append("<Append.Pages>\n");
            DataRowCollection drc_Pages = MyCache.Get("Append_Pages") as DataRowCollection;
            if (drc_Pages == null)
            {
                // Only pages with both pg_Verify and pg_IsNav nonzero are included. This GetDS
                // overload takes no start or count, so every matching page is listed in pg_Sorting
                // order.
                drc_Pages = db.GetDS("SELECT * FROM [" + Core.T_Page + "] WHERE ([pg_Verify] <> 0 AND [pg_IsNav] <> 0) ORDER BY [pg_Sorting] ASC", Core.T_Page).Tables[Core.T_Page].Rows;
                MyCache.Insert("Append_Pages", drc_Pages);
            }
            foreach (DataRow row in drc_Pages)
            {
                stb.Append("<Item>\n");
                stb.Append("<Page.ID><![CDATA[" + row["pg_ID"] + "]]></Page.ID>\n");
                stb.Append("<Page.Label><![CDATA[" + row["pg_Label"] + "]]></Page.Label>\n");
                stb.Append("<Page.Title><![CDATA[" + row["pg_Title"] + "]]></Page.Title>\n");
                stb.Append("<Page.Content><![CDATA[" + row["pg_Content"] + "]]></Page.Content>\n");
                stb.Append("</Item>\n");
            }
            stb.Append("</Append.Pages>\n");

            stb.Append("<Append.Comments>\n");
            DataRowCollection drc_Comments = MyCache.Get("Append_Comments") as DataRowCollection;
            if (drc_Comments == null)
            {
                // A comment is included only when both its own cmt_Verify and its article's
                // art_Verify are nonzero. Newest first, up to AppendCommentNum rows.
                drc_Comments = db.GetDS("SELECT * FROM [" + Core.T_Comment + "] LEFT JOIN [" + Core.T_Article + "] ON (" + Core.T_Comment + ".cmt_ArticleID = " + Core.T_Article
                    + ".art_ID) WHERE (" + Core.T_Article + ".art_Verify <> 0) AND (" + Core.T_Comment + ".cmt_Verify <> 0) ORDER BY " + Core.T_Comment + ".cmt_Publish DESC", 0,
                    Function.IntParse(setting["AppendCommentNum"]), Core.T_Comment).Tables[Core.T_Comment].Rows;
                MyCache.Insert("Append_Comments", drc_Comments);
            }
            foreach (DataRow row in drc_Comments)
            {
                stb.Append("<Item>\n");
                stb.Append("<Comment.ID><![CDATA[" + row["cmt_ID"] + "]]></Comment.ID>\n");
                stb.Append("<Comment.Author><![CDATA[" + row["cmt_Author"] + "]]></Comment.Author>\n");
                stb.Append("<Comment.Content><![CDATA[" + row["cmt_Content"] + "]]></Comment.Content>\n");
                stb.Append("<Comment.Reply><![CDATA[" + row["cmt_Reply"] + "]]></Comment.Reply>\n");
                stb.Append("<Comment.Publish><![CDATA[" + row["cmt_Publish"] + "]]></Comment.Publish>\n");
                stb.Append("<Comment.Verify><![CDATA[" + row["cmt_Verify"] + "]]></Comment.Verify>\n");
                stb.Append("<Article.ID><![CDATA[" + row["art_ID"] + "]]></Article.ID>\n");
                stb.Append("<Article.Label><![CDATA[" + row["art_Label"] + "]]></Article.Label>\n");
                stb.Append("<Article.Title><![CDATA[" + row["art_Title"] + "]]></Article.Title>\n");
                stb.Append("</Item>\n");
            }
            stb.Append("</Append.Comments>\n");

            stb.Append("<Append.Tags>\n");
            DataRowCollection drc_Tags = MyCache.Get("Append_Tags") as DataRowCollection;
            if (drc_Tags == null)
            {
                // Most-used tags first, limited to AppendTagNum rows.
                drc_Tags = db.GetDS("SELECT * FROM [" + Core.T_Tag + "] ORDER BY [tag_ArticleCount] DESC", 0, Function.IntParse(setting["AppendTagNum"]), Core.T_Tag).Tables[Core.T_Tag].Rows;
                MyCache.Insert("Append_Tags", drc_Tags);
            }
            foreach (DataRow row in drc_Tags)
            {
                stb.Append("<Item>\n");
                stb.Append("<Tag.Name><![CDATA[" + row["tag_Name"] + "]]></Tag.Name>\n");
                // This name differs in case from tag_ArticleCount. DataRow lookup by column name
                // falls back to a case-insensitive match, so it still resolves to that column.
                stb.Append("<Tag.ArticleCount><![CDATA[" + row["Tag_ArticleCount"] + "]]></Tag.ArticleCount>\n");
                stb.Append("</Item>\n");
            }
            stb.Append("</Append.Tags>\n");

            stb.Append("<Append.Fellows>\n");
            DataRowCollection drc_Fellows = MyCache.Get("Append_Fellows") as DataRowCollection;
            if (drc_Fellows == null)
            {
                // Only fellows with flw_Verify and flw_IsIndex nonzero are included, in
                // flw_Sorting order, up to AppendFellowNum rows.
                drc_Fellows = db.GetDS("SELECT * FROM [" + Core.T_Fellow + "] WHERE ([flw_Verify] <> 0 AND [flw_IsIndex] <> 0) ORDER BY [flw_Sorting] ASC", 0, Function.IntParse(setting["AppendFellowNum"]), Core.T_Fellow).Tables[Core.T_Fellow].Rows;
                MyCache.Insert("Append_Fellows", drc_Fellows);
            }
            foreach (DataRow row in drc_Fellows)
            {
                stb.Append("<Item>\n");
                stb.Append("<Fellow.ID><![CDATA[" + row["flw_ID"] + "]]></Fellow.ID>\n");
                stb.Append("<Fellow.Name><![CDATA[" + row["flw_Name"] + "]]></Fellow.Name>\n");
                stb.Append("<Fellow.URL><![CDATA[" + row["flw_URL"] + "]]></Fellow.URL>\n");
                stb.Append("<Fellow.Explain><![CDATA[" + row["flw_Explain"] + "]]></Fellow.Explain>\n");
                stb.Append("<Fellow.Style><![CDATA[" + row["flw_Style"] + "]]></Fellow.Style>\n");
                stb.Append("</Item>\n");
            }
            stb.Append("</Append.Fellows>\n");
            stb.Append("</Raldabex.UI>");
            return stb.ToString();
        }

        /// <summary>
        /// 获取指定文章评论列表的XML
        /// </summary>
        /// <param name="articleID">文章ID</param>
        /// <param name="setting">网站参数表对象</param>
        /// <param name="db">数据库操作对象</param>
        /// <returns>XML</returns>
        public static string GetComment(int articleID, int pageNum, MyHashtable setting, MyDatabase db)
        {
            int page = 0;
            try
            {
                page = pageNum;
            }
            catch
            {
                page = 1;
            }
            // Page numbers below 1 are treated as page 1.
            if (page < 1)
            {
                page = 1;
            }
            // Comments per page come from CommentNum, raised to at least 1; for example, with
            // CommentNum 10, page 3 starts at offset 20.
            int pageSize = Function.IntParse(setting["CommentNum"]);
            if (pageSize < 1)
            {
                pageSize = 1;
            }
            int pageStart = (page - 1) * pageSize;
            string sqlWhere = string.Empty;
            // One filter serves both the page query and the count: this article's comments with
            // nonzero cmt_Verify.
            sqlWhere += " WHERE (" + Core.T_Comment + ".cmt_ArticleID = " + articleID + " AND " + Core.T_Comment + ".cmt_Verify <> 0)";
            string resultString = string.Empty;
            resultString += "<This.Comments>\n";
            // The list cache key uses the raw pageNum, not the adjusted page. For example, pageNum
            // 0 and 1 are cached as separate entries, although both load page 1.
            DataRowCollection drc = MyCache.Get("This_Comments_List_" + articleID + "_" + pageNum) as DataRowCollection;
            if (drc == null)
            {
                // GetDS returns pageSize rows starting at pageStart, newest cmt_Publish first.
                drc = db.GetDS("SELECT * FROM [" + Core.T_Comment + "]" + sqlWhere + " ORDER BY " + Core.T_Comment + ".cmt_Publish DESC", pageStart, pageSize, Core.T_Comment).Tables[Core.T_Comment].Rows;
                MyCache.Insert("This_Comments_List_" + articleID + "_" + pageNum, drc);
            }
            foreach (DataRow row in drc)
            {
                resultString += "<Item>\n";
                resultString += "<Comment.ID><![CDATA[" + row["cmt_ID"] + "]]></Comment.ID>\n";
                resultString += "<Comment.Author><![CDATA[" + row["cmt_Author"] + "]]></Comment.Author>\n";
                resultString += "<Comment.Title><![CDATA[" + row["cmt_Title"] + "]]></Comment.Title>\n";
                resultString += "<Comment.Mail><![CDATA[" + row["cmt_Mail"] + "]]></Comment.Mail>\n";
                resultString += "<Comment.URL><![CDATA[" + row["cmt_URL"] + "]]></Comment.URL>\n";
                resultString += "<Comment.Content><![CDATA[" + row["cmt_Content"] + "]]></Comment.Content>\n";
                resultString += "<Comment.Reply><![CDATA[" + row["cmt_Reply"] + "]]></Comment.Reply>\n";
                resultString += "<Comment.IsTB><![CDATA[" + row["cmt_IsTB"] + "]]></Comment.IsTB>\n";
                resultString += "<Comment.Publish><![CDATA[" + row["cmt_Publish"] + "]]></Comment.Publish>\n";
                resultString += "</Item>\n";
            }
            resultString += "<Pages>\n";
            // The total is cached per article only, so all pages of one article share it.
            object appendPostCount = MyCache.Get("This_Comments_Pages_" + articleID);
            if (appendPostCount == null)
            {
                appendPostCount = db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Comment + "]" + sqlWhere);
                MyCache.Insert("This_Comments_Pages_" + articleID, appendPostCount);
            }
            // GetPagesToXML builds the pager from the total. {P} in the link is the page
            // placeholder, and the article ID is written into each call.
            resultString += Function.GetPagesToXML(Function.IntParse(appendPostCount), page, pageSize, "javascript:System.Comment.SelectPage(" + articleID + ", {P});");
            resultString += "</Pages>\n";
            resultString += "</This.Comments>\n";
            return resultString;
        }

        /// <summary>
        /// 获取留言板列表的XML
        /// </summary>
        /// <param name="setting">网站参数表对象</param>
        /// <param name="db">数据库操作对象</param>
        /// <returns>XML</returns>
        public static string GetBoardList(int pageNum, MyHashtable setting, MyDatabase db)
        {
            int page = 0;
            try
            {
                page = pageNum;
            }
            catch
            {
                page = 1;
            }
            if (page < 1)
            {
                page = 1;
            }
            // The page size comes from PlusBoardNum and is raised to at least 1; page clamping and
            // offsets work as in GetComment.
            int pageSize = Function.IntParse(setting["PlusBoardNum"]);
            if (pageSize < 1)
            {
                pageSize = 1;
            }
            int pageStart = (page - 1) * pageSize;
            string sqlWhere = string.Empty;
            // The filter keeps only entries with nonzero brd_Verify, for both the list and the
            // count.
            sqlWhere += " WHERE [brd_Verify] <> 0";
            string resultString = string.Empty;
            resultString += "<This.Boards>\n";
            // Each raw pageNum gets its own cache entry, while the total below uses a single key
            // for the whole board.
            DataRowCollection drc = MyCache.Get("This_Boards_List_" + pageNum) as DataRowCollection;
            if (drc == null)
            {
                drc = db.GetDS("SELECT * FROM [" + Core.T_Board + "]" + sqlWhere + " ORDER BY [brd_Publish] DESC", pageStart, pageSize, Core.T_Board).Tables[Core.T_Board].Rows;
                MyCache.Insert("This_Boards_List_" + pageNum, drc);
            }
            foreach (DataRow row in drc)
            {
                resultString += "<Item>\n";
                resultString += "<Board.ID><![CDATA[" + row["brd_ID"] + "]]></Board.ID>\n";
                resultString += "<Board.Author><![CDATA[" + row["brd_Author"] + "]]></Board.Author>\n";
                resultString += "<Board.Mail><![CDATA[" + row["brd_Mail"] + "]]></Board.Mail>\n";
                resultString += "<Board.URL><![CDATA[" + row["brd_URL"] + "]]></Board.URL>\n";
                resultString += "<Board.Content><![CDATA[" + row["brd_Content"] + "]]></Board.Content>\n";
                resultString += "<Board.Reply><![CDATA[" + row["brd_Reply"] + "]]></Board.Reply>\n";
                resultString += "<Board.Publish><![CDATA[" + row["brd_Publish"] + "]]></Board.Publish>\n";
                resultString += "</Item>\n";
            }
            resultString += "<Pages>\n";
            object appendPostCount = MyCache.Get("This_Boards_Pages");
            if (appendPostCount == null)
            {
                appendPostCount = db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Board + "]" + sqlWhere);
                MyCache.Insert("This_Boards_Pages", appendPostCount);
            }
            // The pager link calls the board's SelectPage with {P} replaced by each page number.
            resultString += Function.GetPagesToXML(Function.IntParse(appendPostCount), page, pageSize, "javascript:System.Board.SelectPage({P});");
            resultString += "</Pages>\n";
            resultString += "</This.Boards>\n";
            return resultString;
        }
    }
}
