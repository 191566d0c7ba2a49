/*
 * Builds the article-management responses of the admin handler: Display reads the Mode query value
 * and routes to the editor (form or save), tag suggestions, or the paged article list with its
 * verify and delete jobs. Every branch wraps its message and HTML in XML.HandleBody. Saves and
 * bulk jobs send one batch of concatenated SQL statements through db, then refresh category
 * counts, statistics and tag counts, and on success embed a freshly rendered list. When a Job
 * value is present, Display afterwards clears the cached fragments built from articles,
 * categories, tags and statistics.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Collections;
using System.Web;
using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Global.Control;

namespace Eldatra.Sub.Manage.Handle.Class
{
    /// <summary>
    /// Holds no state of its own; every method reads the current request through Function.GET and
    /// Function.POST and receives the language table and database from the caller.
    /// </summary>
    public static class Article
    {
        public static string Display(MyLanguageHashtable lang, MyDatabase db)
        {
            string result = string.Empty;

            // Any Mode other than "Post" or "SelectTags", including an empty one, falls through to
            // the list view.
            switch (Function.GET("Mode"))
            {
                case "Post":
                    result = Post(lang, Function.IntParse(Function.GET("ID")), db);
                    break;
                case "SelectTags":
                    result = SelectTags(lang, db);
                    break;
                default:
                    result = List(lang, Function.IntParse(Function.GET("CategoryID")), Function.GET("Key"), Function.IntParse(Function.GET("Page")), db);
                    break;
            }

            // Runs after the branch whenever Job is non-empty, whether the job succeeded, failed
            // validation or was caught as an exception, so cached pages are always rebuilt after
            // an attempted change.
            if (Function.GET("Job") != string.Empty)
            {
                MyCache.RemoveByPattern("(Append_HotArticles|Append_Categorys|Append_Tags|This_Tags|Feed_Articles|System_Statistics_(.*)|This_Article(.*))");
            }

            return result;
        }

        /// <summary>
        /// Loads the existing article row first, then either saves the posted fields (Job=Post) or
        /// renders the edit form filled from that row; an articleID of 0 is treated as a new
        /// article.
        /// </summary>
        private static string Post(MyLanguageHashtable lang, int articleID, MyDatabase db)
        {
            // Maps column name to the HTML-encoded text of the loaded row; it stays empty when the
            // query returns no row, which gives the blank form for a new article.
            MyHashtable article = new MyHashtable();
            MyHashtable setting = Core.GetSetting(db);

            #region 获取日志数据
            // Asks for at most one row, using the same offset and count arguments that listCode
            // uses for paging.
            DataSet articleDataSet = db.GetDS("SELECT * FROM [" + Core.T_Article + "] WHERE [art_ID] = "+articleID.ToString(), 0, 1, Core.T_Article);
            foreach (DataRow dr in articleDataSet.Tables[Core.T_Article].Rows)
            {
                for (int i = 0; i < articleDataSet.Tables[Core.T_Article].Columns.Count; i++)
                {
                    string colName = articleDataSet.Tables[Core.T_Article].Columns[i].ColumnName;
                    // Values are stored encoded so the form can place them straight into HTML;
                    // that is why art_Tags is decoded again before splitting.
                    article.Add(colName, Function.HTMLEncode(dr[colName].ToString()));
                }
            }
            articleDataSet.Dispose();
            #endregion

            // Captures the tags the article had before this save, so tags removed by the edit are
            // recounted too; e.g. old "a,b" and new "b,c" recounts a, b and c.
            string[] articleTagNames = HttpUtility.HtmlDecode(Function.ObjectToString(article["art_Tags"])).Split(',');

            string resultXmlBody = string.Empty;

            if (Function.GET("Job") == "Post")
            {
                #region 操作动作
                try
                {
                    #region 初始化变量

                    int categoryID = Function.IntParse(Function.POST("sysArticleCategoryID"));
                    string title = Function.POST("sysArticleTitle");
                    string tags = Function.POST("sysArticleTags");
                    string[] tagNames = tags.Split(',');
                    string label = Function.POST("sysArticleLabel");
                    string content = Function.POST("sysArticleContent");
                    // Marks every CutRegular match with CutString and keeps only the text before
                    // the first marker, e.g. a marker at index 120 keeps 120 characters; a marker
                    // at index 0, or none, leaves the whole content.
                    string explain = Regex.Replace(content, Core.CutRegular, Core.CutString);
                    int explainIndex = explain.IndexOf(Core.CutString);
                    if (explainIndex > 0)
                    {
                        explain = explain.Substring(0, explainIndex);
                    }
                    explain = Function.HTMLMatch(explain);
                    string publish = Function.GetNow(Function.POST("sysArticlePublish"));
                    int verify = Function.IntParse(Function.POST("sysArticleVerify"));
                    int put = Function.IntParse(Function.POST("sysArticlePut"));
                    string password = Function.POST("sysArticlePassword");
                    string trackbackList = Function.POST("sysArticleTrackbackList");
                    #endregion

                    #region 检查输入有效性
                    // Each failing check overwrites checkCode, so only the last failure is
                    // reported: title, then category, then label format, then duplicate label. A
                    // short title with a duplicate label reports the title message.
                    string checkCode = string.Empty;

                    // When editing, the article's own row is excluded, so saving again with an
                    // unchanged label is not counted as a duplicate.
                    if (Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE" + (articleID != 0 ? " [art_ID] <> " + articleID.ToString() + " AND" : string.Empty) + " [art_Label] = '" + Function.SQLiteEncode(label) + "'")) > 0)
                    {
                        checkCode = lang["FailureArticleLabelRepeat"].ToString();
                    }
                    if (Regex.IsMatch(label, Core.LabelRegular) == false)
                    {
                        checkCode = lang["FailureArticleLabel"].ToString();
                    }
                    // A category ID of 0 or one with no matching category row is rejected.
                    if (categoryID == 0 || Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Category + "] WHERE [cate_ID] = " + categoryID.ToString())) == 0)
                    {
                        checkCode = lang["FailureArticleCategory"].ToString();
                    }
                    // Title length must be 3 to 100 characters inclusive; 2 or 101 characters
                    // fail.
                    if (title.Length < 3 || title.Length > 100)
                    {
                        checkCode = lang["FailureArticleTitle"].ToString();
                    }
                    #endregion

                    if (checkCode != string.Empty)
                    {
                        resultXmlBody += XML.HandleBody(checkCode, string.Empty);
                    }
                    else
                    {
                        #region 生成动作SQL
                        // All statements are appended into one string and executed together later,
                        // so nothing is written until validation and trackback sending have
                        // finished.
                        string sql = string.Empty;

                        // Editing updates the row in place and recounts the category the article
                        // belonged to before the save, because the article may have moved to
                        // another category.
                        if (articleID != 0)
                        {
                            sql = sql + "UPDATE [" + Core.T_Article + "] SET [art_CategoryID] = " + categoryID.ToString() + ", [art_Title] = '" + Function.SQLiteEncode(title) + "', [art_Tags] = '" + Function.SQLiteEncode(tags) + "', [art_Label] = '" + Function.SQLiteEncode(label) + "', [art_Content] = '" + Function.SQLiteEncode(content) + "', [art_Explain] = '" + Function.SQLiteEncode(explain) + "', [art_Author] = '" + Function.SQLiteEncode(Function.CookieGet("Manager_Name")) + "', [art_Publish] = '" + Function.SQLiteEncode(publish) + "', [art_Verify] = " + verify.ToString() + ", [art_Put] = " + put.ToString() + ", [art_Password] = '" + Function.SQLiteEncode(password) + "' WHERE [art_ID] = "+ articleID.ToString() +";";
                            // Uses the category from the row loaded before the update, not the
                            // posted one; the posted category is recounted below for both new and
                            // edited articles.
                            sql = sql + "UPDATE [" + Core.T_Category + "] SET [cate_ArticleCount] = (SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE [art_CategoryID] = " + Function.IntParse(article["art_CategoryID"]).ToString() + ") WHERE [cate_ID] = " + Function.IntParse(article["art_CategoryID"]).ToString() + ";";
                        }
                        else
                        {
                            sql = sql + "INSERT INTO [" + Core.T_Article + "] ([art_CategoryID], [art_Title], [art_Tags], [art_Label], [art_Content], [art_Explain], [art_Author], [art_Publish], [art_Verify], [art_Put], [art_Password]) VALUES (" + categoryID.ToString() + ", '" + Function.SQLiteEncode(title) + "', '" + Function.SQLiteEncode(tags) + "', '" + Function.SQLiteEncode(label) + "', '" + Function.SQLiteEncode(content) + "', '" + Function.SQLiteEncode(explain) + "', '" + Function.SQLiteEncode(Function.CookieGet("Manager_Name")) + "', '" + Function.SQLiteEncode(publish) + "', " + verify.ToString() + ", " + put.ToString() + ", '" + Function.SQLiteEncode(password) + "');";
                        }
                        // Recounts the posted category for inserts and edits alike; for an edit
                        // that keeps the same category, that category is simply counted twice.
                        sql = sql + "UPDATE [" + Core.T_Category + "] SET [cate_ArticleCount] = (SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE [art_CategoryID] = " + categoryID.ToString() + ") WHERE [cate_ID] = " + categoryID.ToString() + ";";

                        // Each non-empty line of the posted list is pinged, and a trackback row
                        // records the returned error code, message, target URL and time.
                        foreach (string trackback in trackbackList.Split('\n'))
                        {
                            if (trackback != string.Empty)
                            {
                                // Sends the article's link (site URL + "/Article/" + label +
                                // ".aspx"), the site caption, the title and the excerpt with tags
                                // stripped; the result is read as "code|message", so a result
                                // without "|" throws on index 1 and reaches the catch before any
                                // SQL runs.
                                string[] trackbackResult = Function.SendTrackback(trackback, Function.ObjectToString(setting["URL"]) + "/Article/" + label + ".aspx", Function.ObjectToString(setting["Caption"]), title, Regex.Replace(explain, "<[^>]+>", string.Empty)).Split('|');
                                sql = sql + "INSERT INTO [" + Core.T_Trackback + "] ([tb_Error], [tb_Message], [tb_URL], [tb_Publish]) VALUES (" + Function.IntParse(trackbackResult[0]).ToString() + ", '" + Function.SQLiteEncode(trackbackResult[1]) + "', '" + Function.SQLiteEncode(trackback) + "', '" + Function.SQLiteEncode(Function.GetNow()) + "');";
                            }
                        }

                        // Statistics refresh SQL is appended so it runs in the same batch after
                        // the article and category changes.
                        sql = sql + Core.GetStatisticsSQL;

                        db.ExecuteNonQuery(sql);
                        // Tag work runs after the batch: new names are inserted, then both the old
                        // and the new tag sets are recounted.
                        TagOperate.Insert(tagNames, db);
                        TagOperate.Count(articleTagNames, db);
                        TagOperate.Count(tagNames, db);

                        // On success the reply also carries the first page of the unfiltered list.
                        resultXmlBody += XML.HandleBody(lang["SuccessArticleSave"].ToString(), listCode(lang, 0, string.Empty, 0, db));
                        #endregion
                    }
                }
                catch (Exception e)
                {
                    // Any exception text becomes the response message with no body, and no list is
                    // rendered.
                    resultXmlBody += XML.HandleBody(e.Message, string.Empty);
                }
                #endregion
            }
            else
            {
                #region 布局表单
                // formTitle and formContent are parallel lists: the i-th title labels the i-th
                // content row, and the empty title pairs with the tag-suggestion container, so
                // both lists must keep the same order.
                ArrayList formTitle = new ArrayList();
                formTitle.Add(lang["ArticleTitle"].ToString());
                formTitle.Add(lang["ArticleTags"].ToString());
                formTitle.Add(string.Empty);
                formTitle.Add(lang["ArticleLabel"].ToString());
                formTitle.Add(lang["ArticleContent"].ToString());
                formTitle.Add(lang["UploadList"].ToString());
                formTitle.Add(lang["ArticlePublish"].ToString());
                formTitle.Add(lang["ArticleVerify"].ToString());
                formTitle.Add(lang["ArticlePut"].ToString());
                formTitle.Add(lang["ArticlePassword"].ToString());
                formTitle.Add(lang["ArticleTrackbackList"].ToString());
                string formCode = string.Empty;

                ArrayList categoryValue = new ArrayList();
                ArrayList categoryCaption = new ArrayList();

                // Category options follow cate_Sorting, with names HTML-encoded for display.
                foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Category + "] ORDER BY [cate_Sorting] ASC",Core.T_Category).Tables[Core.T_Category].Rows)
                {
                    categoryValue.Add(dr["cate_ID"].ToString());
                    categoryCaption.Add(Function.HTMLEncode(dr["cate_Name"].ToString()));
                }

                // A new article defaults its publish time to the current time.
                if (Function.ObjectToString(article["art_Publish"]) == string.Empty)
                {
                    article["art_Publish"] = Function.GetNow();
                }

                ArrayList formContent = new ArrayList();
                formContent.Add(Elements.Input("text", "sysArticleTitle", Function.ObjectToString(article["art_Title"]), 50, 255, string.Empty) + Elements.Select("sysArticleCategoryID", 0, categoryValue, categoryCaption, Function.IntParse(article["art_CategoryID"]).ToString(), string.Empty));
                formContent.Add(Elements.Input("text", "sysArticleTags", Function.ObjectToString(article["art_Tags"]), 60, 255, "onfocus=\"javascript:System.Article.TagsSelectStart();\" onblur=\"javascript:System.Article.TagsSelectEnd();\"") + lang["IntroArticleTags"].ToString());
                formContent.Add("<div id=\"sysArticleTagsCue\"></div>");
                // A new article gets a random 30-character label that the user may replace.
                formContent.Add(Elements.Input("text", "sysArticleLabel", Function.ObjectToString(article["art_Label"]) != string.Empty ? Function.ObjectToString(article["art_Label"]) : Function.GetRandomString(30), 80, 255, string.Empty) + lang["IntroArticleLabel"].ToString());
                // Adds an embedded plugin button below the editor only when the BokeCCID setting
                // parses to a positive number.
                formContent.Add(Elements.Editor("sysArticleContent", Function.ObjectToString(article["art_Content"]), 0, 400, "Default") + (Function.IntParse(setting["BokeCCID"]) > 0 ? "<br/><embed src=\"http://union.bokecc.com/flash/plugin/plugin.swf?userID=" + Function.ObjectToString(setting["BokeCCID"]) + "&type=normal\" type=\"application/x-shockwave-flash\" width=\"72\" height=\"24\" allowScriptAccess=\"always\" wmode=\"transparent\"></embed>" : string.Empty));
                formContent.Add("<div id=\"sysUploadFilesList\"></div>");
                // The button writes the server time taken when the form was rendered, not the time
                // of the click.
                formContent.Add(Elements.Input("text", "sysArticlePublish", Function.ObjectToString(article["art_Publish"]), 20, 19, string.Empty) + Elements.Button(string.Empty, string.Empty, lang["ArticlePublishSetNow"].ToString(), "javascript:document.getElementById('sysArticlePublish').value='" + Function.GetNow() + "'"));
                // A stored value of 0 checks the first radio; any non-zero value checks the
                // second, and the same rule applies to the art_Put radios below.
                formContent.Add(Elements.Radio("sysArticleVerify0", "sysArticleVerify", "0", lang["ArticleVerifyFalse"].ToString(), Function.IntParse(article["art_Verify"]) == 0, string.Empty) + "&nbsp;&nbsp;" + Elements.Radio("sysArticleVerify1", "sysArticleVerify", "1", lang["ArticleVerifyTrue"].ToString(), Function.IntParse(article["art_Verify"]) != 0, string.Empty));
                formContent.Add(Elements.Radio("sysArticlePut0", "sysArticlePut", "0", lang["ArticlePutFalse"].ToString(), Function.IntParse(article["art_Put"]) == 0, string.Empty) + "&nbsp;&nbsp;" + Elements.Radio("sysArticlePut1", "sysArticlePut", "1", lang["ArticlePutTrue"].ToString(), Function.IntParse(article["art_Put"]) != 0, string.Empty));
                formContent.Add(Elements.Input("text", "sysArticlePassword", Function.ObjectToString(article["art_Password"]), 20, 255, string.Empty) + Elements.Button(string.Empty, string.Empty, lang["ArticlePasswordClear"].ToString(), "javascript:document.getElementById('sysArticlePassword').value=''") + lang["IntroArticlePassword"].ToString());
                // The trackback list always starts empty, so saving again only pings URLs typed in
                // for that save.
                formContent.Add(Elements.Textarea("sysArticleTrackbackList", string.Empty, 80, 5, string.Empty) + lang["IntroArticleTrackbackList"].ToString());

                #region 输出表单
                formCode += Elements.Caption(lang["InsertArticle"].ToString());
                formCode += Elements.Body("sysArticleMainForm", string.Empty, string.Empty, "post", formTitle, formContent, lang["ErrorArray"].ToString());

                #region 输出文件上传表单
                // The upload form posts to the Upload handler with the editor and list IDs, so
                // uploaded files can be attached to the content editor and shown in the upload
                // list container.
                formCode += Elements.UploadBody("sysFilesUploadForm", "sysFilesUpload", lang["UploadFiles"].ToString(), "Handle.aspx?Class=Upload&Mode=Attach&Job=Post&EditorID=sysArticleContent&StateID=sysUploadFilesList", "hiddenFilesUploadTarget", lang["ButtonUpload"].ToString());
                #endregion
                #endregion

                // The title and content lists are reused for a second form that holds only the
                // save and reset buttons.
                formTitle.Clear();
                formTitle.Add(string.Empty);
                formContent.Clear();
                // The save script passes articleID, so the request goes back to Post for the same
                // article, or inserts a new one when it is 0.
                formContent.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:System.Article.Post(" + articleID.ToString() + ", document.forms['sysArticleMainForm'].sysArticleCategoryID.value, document.forms['sysArticleMainForm'].sysArticleTitle.value, document.forms['sysArticleMainForm'].sysArticleTags.value, document.forms['sysArticleMainForm'].sysArticleLabel.value, System.Get.EditorXHTML('sysArticleContent'), document.forms['sysArticleMainForm'].sysArticlePublish.value, System.Get.RadioValue('sysArticleVerify'), System.Get.RadioValue('sysArticlePut'), document.forms['sysArticleMainForm'].sysArticlePassword.value, document.forms['sysArticleMainForm'].sysArticleTrackbackList.value);") + Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
                formCode += Elements.Body(string.Empty, string.Empty, string.Empty, "post", formTitle, formContent, lang["ErrorArray"].ToString());
                #endregion

                resultXmlBody += XML.HandleBody(string.Empty, formCode);
            }

            return resultXmlBody;
        }

        /// <summary>
        /// Returns up to ten tags whose names contain the posted sysTag text, as comma-separated
        /// links that insert the tag into the tag field.
        /// </summary>
        private static string SelectTags(MyLanguageHashtable lang, MyDatabase db)
        {
            string resultXmlBody = string.Empty;

            string tagString = string.Empty;
            string tag = Function.POST("sysTag");
            // An empty sysTag skips the query and returns an empty body.
            if (tag.Length > 0)
            {
                foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Tag + "] WHERE [tag_Name] LIKE '%" + Function.SQLiteEncode(tag) + "%'", 0, 10, Core.T_Tag).Tables[Core.T_Tag].Rows)
                {
                    // The name is JavaScript-string-encoded and then HTML-encoded for the onclick
                    // attribute, and only HTML-encoded for the visible link text.
                    tagString = tagString + "<a href=\"#\" onclick=\"javascript:System.Article.TagsSelectInsert('" + Function.HTMLEncode(HttpUtility.JavaScriptStringEncode(dr["tag_Name"].ToString())) + "');return false;\">" + Function.HTMLEncode(dr["tag_Name"].ToString()) + "</a>, ";
                }
            }
            // Removes the trailing ", " left after the last link.
            if (tagString.Length > 0) { tagString = tagString.Substring(0, tagString.Length - 2); }
            resultXmlBody += XML.HandleBody(string.Empty, tagString);

            return resultXmlBody;
        }

        /// <summary>
        /// Runs a Verify or Delete job on the checked articles if requested, then returns the list
        /// for the same category, search key and page.
        /// </summary>
        private static string List(MyLanguageHashtable lang, int cateID, string key, int page, MyDatabase db)
        {
            string resultXmlBody = string.Empty;

            if (key != string.Empty)
            {
                // Strips single and double quotes from the search key before it is used in SQL and
                // in the pager script.
                key = key.Replace("'","").Replace("\"","");
            }

            #region 操作
            switch (Function.GET("Job"))
            {
                case "Verify":
                    #region 审核
                    try
                    {
                        string check = Function.POST("sysArticleItemCheckBox");
                        // An empty selection becomes "0", so the IN list is never empty.
                        if (check == string.Empty)
                        {
                            check = "0";
                        }
                        check = ToIdList(check);

                        string sql = string.Empty;

                        // Sets art_Verify to the State query value for every checked ID and
                        // reports the affected row count through the message format.
                        sql = sql + "UPDATE [" + Core.T_Article + "] SET [art_Verify] = " + Function.IntParse(Function.GET("State")).ToString() + " WHERE [art_ID] IN (" + Function.HTMLEncode(check) + ");";

                        int rows = db.ExecuteNonQuery(sql);

                        resultXmlBody += XML.HandleBody(string.Format(lang["SuccessArticleVerify"].ToString(),rows), listCode(lang, cateID, key, page, db));
                    }
                    catch (Exception e)
                    {
                        resultXmlBody += XML.HandleBody(e.Message,string.Empty);
                    }
                    break;
                    #endregion
                case "Delete":
                    #region 删除
                    try
                    {
                        string check = Function.POST("sysArticleItemCheckBox");
                        if (check == string.Empty)
                        {
                            check = "0";
                        }
                        check = ToIdList(check);

                        string sql = string.Empty;

                        // Deletes the comments of the checked articles before the articles
                        // themselves, then recounts every category with a correlated subquery and
                        // refreshes statistics.
                        sql = sql + "DELETE FROM [" + Core.T_Comment + "] WHERE [cmt_ArticleID] IN (" + Function.HTMLEncode(check) + ");";
                        sql = sql + "DELETE FROM [" + Core.T_Article + "] WHERE [art_ID] IN (" + Function.HTMLEncode(check) + ");";
                        sql = sql + "UPDATE [" + Core.T_Category + "] SET [cate_ArticleCount] = (SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE [art_CategoryID] = [cate_ID]);";
                        sql = sql + Core.GetStatisticsSQL;

                        // Counted before the batch runs, so the message reports how many of the
                        // checked articles existed when the job started.
                        int rows = Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE [art_ID] IN (" + check + ")"));
                        db.ExecuteNonQuery(sql);
                        // The overload taking only db is used because this path never reads the
                        // deleted articles' tags.
                        TagOperate.Count(db);

                        resultXmlBody += XML.HandleBody(string.Format(lang["SuccessArticleDelete"].ToString(),rows), listCode(lang, cateID, key, page, db));
                    }
                    catch (Exception e)
                    {
                        resultXmlBody += XML.HandleBody(e.Message,string.Empty);
                    }
                    break;
                    #endregion
                default:
                    resultXmlBody += XML.HandleBody(string.Empty, listCode(lang, cateID, key, page, db));
                    break;
            }
            #endregion

            return resultXmlBody;
        }

        /// <summary>
        /// Trims each comma-separated item and passes it through Function.IntParse, then rejoins
        /// them; e.g. "3, 7" becomes "3,7".
        /// </summary>
        private static string ToIdList(string check)
        {
            ArrayList ids = new ArrayList();
            foreach (string item in check.Split(','))
            {
                ids.Add(Function.IntParse(item.Trim()).ToString());
            }
            return string.Join(",", (string[])ids.ToArray(typeof(string)));
        }

        private static string listCode(MyLanguageHashtable lang, int cateID, string key, int page, MyDatabase db)
        {
            int pageRealPage = 0;
            try
            {
                pageRealPage = page;
            }
            catch
            {
                pageRealPage = 1;
            }

            // Pages below 1 are clamped to 1.
            if (pageRealPage < 1)
            {
                pageRealPage = 1;
            }

            // Shows 20 articles per page; page 3 gives offset (3-1)*20 = 40, i.e. rows 41 to 60.
            int articleList = 20;
            int articleListBegin = (pageRealPage - 1) * articleList;

            ArrayList formTitle = new ArrayList();
            formTitle.Add(lang["Search"].ToString());

            ArrayList formContent = new ArrayList();
            formContent.Add(Elements.Input("text", "sysArticleSearchKey", string.Empty, 30, 255, string.Empty) + Elements.Button(string.Empty, string.Empty, lang["ButtonSearch"].ToString(), "javascript:System.Article.SelectPage(" + cateID.ToString() + ", this.form.sysArticleSearchKey.value, 1);"));

            #region 生成列表类表单
            // Builds an optional WHERE from the category and the search key; cateID 5 with key "x"
            // gives " WHERE [art_CategoryID] = 5 AND ([art_Title] LIKE '%x%' OR [art_Content] LIKE
            // '%x%')".
            string sqlWhere = string.Empty;
            if (cateID != 0)
            {
                sqlWhere = sqlWhere + " [art_CategoryID] = " + cateID.ToString();
            }
            if (key != string.Empty)
            {
                sqlWhere = sqlWhere + (cateID != 0 ? " AND" : string.Empty) + " ([art_Title] LIKE '%" + Function.SQLiteEncode(key) + "%' OR [art_Content] LIKE '%" + Function.SQLiteEncode(key) + "%')";
            }
            if (sqlWhere != string.Empty)
            {
                sqlWhere = " WHERE" + sqlWhere;
            }

            // The left join keeps articles whose category row is missing, and the newest publish
            // time comes first.
            foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Article + "] LEFT JOIN [" + Core.T_Category + "] ON ([" + Core.T_Article + "].art_CategoryID = [" + Core.T_Category + "].cate_ID)" + sqlWhere + " ORDER BY "+Core.T_Article+".art_Publish DESC", articleListBegin, articleList, Core.T_Article).Tables[Core.T_Article].Rows)
            {
                formTitle.Add(Elements.CheckBox("sysArticleItemCheckBox_" + dr["art_ID"].ToString(), "sysArticleItemCheckBox", dr["art_ID"].ToString(), string.Empty, false, false, string.Empty));

                string style = string.Empty;
                // Articles with art_Put set are shown bold and unverified ones red; both give the
                // class "sysBold sysRed".
                if (Function.IntParse(dr["art_Put"]) != 0)
                {
                    style = style + "sysBold";
                }
                if (Function.IntParse(dr["art_Verify"]) == 0)
                {
                    style = style + (style != string.Empty ? " sysRed" : "sysRed");
                }

                // The bracketed category name reloads the list for that category with no key on
                // page 1, and the title opens the editor for that article.
                formContent.Add(Elements.Href("javascript:System.Article.SelectPage(" + dr["cate_ID"].ToString() + ", '', 1);", "[" + dr["cate_Name"].ToString() + "]", string.Empty, false) + " " + Elements.Href("javascript:System.Article.Edit(" + dr["art_ID"].ToString() + ");", style != string.Empty ? "<span class=\"" + style + "\">" + Function.HTMLEncode(dr["art_Title"].ToString()) + "</span>" : Function.HTMLEncode(dr["art_Title"].ToString()), Function.HTMLEncode(dr["art_Title"].ToString()), false) + " (" + Function.HTMLEncode(dr["art_Publish"].ToString()) + ")");
            }
            #endregion

            // The final row has an empty title and holds the select-all, delete, verify and reset
            // buttons.
            formTitle.Add(string.Empty);
            formContent.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonReverse"].ToString(), "javascript:System.SelectAll(this.form);") + Elements.Button(string.Empty, string.Empty, lang["ButtonDelete"].ToString(), "javascript:System.Article.Delete(System.Get.CheckBoxValue('sysArticleItemCheckBox'));") + Elements.Button(string.Empty, string.Empty, lang["ButtonVerify"].ToString(), "javascript:System.Article.Verify(System.Get.CheckBoxValue('sysArticleItemCheckBox'));") + Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));

            #region 输出表单
            string formCode = Elements.Caption(lang["ControlArticle"].ToString());
            formCode += Elements.Body(string.Empty, string.Empty, string.Empty, "post", formTitle, formContent, lang["ErrorArray"].ToString());

            #region 输出翻页列表
            // The pager total uses the same WHERE as the listing; {P} stands for the page number,
            // and the key is JavaScript-encoded, has "%" escaped as "%25", and is HTML-encoded for
            // the attribute.
            formCode += Function.GetPages(Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Article + "]" + sqlWhere)), pageRealPage, articleList, "javascript:System.Article.SelectPage(" + cateID.ToString() + ", '" + Function.HTMLEncode(HttpUtility.JavaScriptStringEncode(key).Replace("%", "%25")) + "', '{P}');");
            #endregion
            #endregion

            return formCode;
        }
    }
}
