/*
 * Manages link records in the Fellow table for an admin page. Display chooses between an edit form
 * and a paged list from the Mode query value, and Post or List carries out any Job (save or
 * delete) before rendering. Every response goes through XML.HandleBody as a message plus body
 * HTML. After a successful save or delete, listCode rebuilds the list so the response shows the
 * updated rows. Writes append Core.GetStatisticsSQL so the statistics are refreshed in the same
 * batch, and any Job also clears the related cache entries once the handler returns.
 */
using System;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Global.Control;
namespace Eldatra.Sub.Manage.Handle.Class
{
    public static class Fellow
    {
        /// <summary>
        /// Dispatches on Mode: "Post" opens record ID, where an ID of 0 is handled by Post as a new
        /// record; any other Mode, including none, shows list page Page.
        /// </summary>
        public static string Display(MyLanguageHashtable lang, MyDatabase db)
        {
            string html = string.Empty;
            switch (Function.GET("Mode"))
            {
                case "Post":
                    html = Post(lang, Function.IntParse(Function.GET("ID")), db);
                    break;
                default:
                    html = List(lang, Function.IntParse(Function.GET("Page")), db);
                    break;
            }
            if (Function.GET("Job") != string.Empty)
            {
                // This runs after the handler and for any non-empty Job, including one that
                // failed, so cached fellow lists and statistics are read again from the database
                // next time.
                MyCache.RemoveByPattern("(Append_Fellows|This_Fellows|System_Statistics_(.*))");
            }
            return html;
        }
        private static string Post(MyLanguageHashtable lang, int linkID, MyDatabase db)
        {
            #region hash
            // Loads at most one row (start 0, count 1) for linkID and stores each column
            // HTML-encoded under its column name, so the values can be placed straight into the
            // form inputs below; when no row matches, hash stays empty.
            MyHashtable hash = new MyHashtable();
            DataSet ds = db.GetDS("SELECT * FROM [" + Core.T_Fellow + "] WHERE [flw_ID] = " + linkID, 0, 1, Core.T_Fellow);
            foreach (DataRow dr in ds.Tables[Core.T_Fellow].Rows)
            {
                for (int i = 0; i < ds.Tables[Core.T_Fellow].Columns.Count; i = i + 1)
                {
                    string column = ds.Tables[Core.T_Fellow].Columns[i].ColumnName;
                    hash[column] = Function.HTMLEncode(dr[column].ToString());
                }
            }
            #endregion
            string html = string.Empty;
            string msg;

            // Job "Post" saves the submitted fields; without it the edit form is rendered.
            if (Function.GET("Job") == "Post")
            {
                try
                {
                    #region POST

                    msg = string.Empty;
                    string name = Function.POST("sysFellowName");
                    string url = Function.POST("sysFellowURL");
                    string explain = Function.POST("sysFellowExplain");
                    string style = Function.POST("sysFellowStyle");
                    int sorting = Function.IntParse(Function.POST("sysFellowSorting"));
                    int isIndex = Function.IntParse(Function.POST("sysFellowIsIndex"));
                    int verify = Function.IntParse(Function.POST("sysFellowVerify"));

                    #endregion
                    #region 验证

                    // The three checks run in order and each overwrites msg, so only the last
                    // failing one is reported: a bad name length outranks a duplicate name, which
                    // outranks an empty URL.
                    if (url.Length < 1)
                        msg = lang["FailureLinkURL"].ToString();
                    // When editing, the record itself is excluded so that keeping its own name is
                    // not a clash: linkID 5 gives "WHERE [flw_ID] <> 5 AND [flw_Name] = '…'",
                    // while linkID 0 gives "WHERE [flw_Name] = '…'".
                    if (Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Fellow + "] WHERE" + (linkID != 0 ? " [flw_ID] <> " + linkID + " AND" : string.Empty) + " [flw_Name] = '" + Function.SQLiteEncode(name) + "'")) > 0)
                        msg = lang["FailureLinkNameRepeat"].ToString();
                    if (name.Length < 1 || name.Length > 30)
                        msg = lang["FailureLinkName"].ToString();

                    #endregion
                    if (msg != string.Empty)
                    {
                        html = html + XML.HandleBody(msg, string.Empty);
                    }
                    else
                    {
                        #region 操作
                        string sql = string.Empty;
                        // A non-zero linkID updates that row; 0 inserts a new row.
                        if (linkID != 0)
                            sql = sql + "UPDATE [" + Core.T_Fellow + "] SET [flw_Name] = '" + Function.SQLiteEncode(name) + "', [flw_URL] = '" + Function.SQLiteEncode(url) + "', [flw_Explain] = '" + Function.SQLiteEncode(explain) + "', [flw_Style] = '" + Function.SQLiteEncode(style) + "', [flw_Sorting] = " + sorting + ", [flw_IsIndex] = " + isIndex + ", [flw_Verify] = " + verify + " WHERE [flw_ID] = " + linkID + ";";
                        else
                            sql = sql + "INSERT INTO [" + Core.T_Fellow + "] ([flw_Name], [flw_URL], [flw_Explain], [flw_Style], [flw_Sorting], [flw_IsIndex], [flw_Verify]) VALUES ('" + Function.SQLiteEncode(name) + "', '" + Function.SQLiteEncode(url) + "', '" + Function.SQLiteEncode(explain) + "', '" + Function.SQLiteEncode(style) + "', " + sorting + ", " + isIndex + ", " + verify + ");";
                        // The statistics SQL is appended so that it runs in the same
                        // ExecuteNonQuery call as the write.
                        sql = sql + Core.GetStatisticsSQL;
                        db.ExecuteNonQuery(sql);
                        // On success the list is shown from page 0, which listCode raises to page
                        // 1.
                        html = html + XML.HandleBody(lang["SuccessLinkSave"].ToString(), listCode(lang, 0, db));
                        #endregion
                    }
                }
                catch (Exception e)
                {
                    // Any exception, from parsing or from the database, is shown as the message
                    // with an empty body.
                    html = html + XML.HandleBody(e.Message, string.Empty);
                }
            }
            else
            {
                // title and control are parallel lists, where entry n of title labels entry n of
                // control; both must keep the same order and count (eight each, with a blank title
                // for the button row).
                ArrayList title = new ArrayList();
                title.Add(lang["LinkName"].ToString());
                title.Add(lang["LinkURL"].ToString());
                title.Add(lang["LinkExplain"].ToString());
                title.Add(lang["LinkStyle"].ToString());
                title.Add(lang["LinkSorting"].ToString());
                title.Add(lang["LinkIsIndex"].ToString());
                title.Add(lang["LinkVerify"].ToString());
                title.Add(string.Empty);

                ArrayList control = new ArrayList();
                control.Add(Elements.Input("text", "sysFellowName", Function.ObjectToString(hash["flw_Name"]), 20, 255, string.Empty) + lang["IntroFellowName"].ToString());
                control.Add(Elements.Input("text", "sysFellowURL", Function.ObjectToString(hash["flw_URL"]), 50, 255, string.Empty) + lang["IntroFellowURL"].ToString());
                control.Add(Elements.Input("text", "sysFellowExplain", Function.ObjectToString(hash["flw_Explain"]), 50, 255, string.Empty) + lang["IntroFellowExplain"].ToString());
                control.Add(Elements.Input("text", "sysFellowStyle", Function.ObjectToString(hash["flw_Style"]), 80, 255, string.Empty) + lang["IntroFellowStyle"].ToString());
                control.Add(Elements.Input("text", "sysFellowSorting", Function.ObjectToString(hash["flw_Sorting"]), 5, 255, string.Empty) + lang["IntroFellowSorting"].ToString());
                // Stored value 0 checks the first radio, and any non-zero value checks the second;
                // the same rule applies to Verify below.
                control.Add(Elements.Radio("sysFellowIsIndex0", "sysFellowIsIndex", "0", lang["LinkIsIndexFalse"].ToString(), Function.IntParse(hash["flw_IsIndex"]) == 0, string.Empty) + "&nbsp;&nbsp;" + Elements.Radio("sysFellowIsIndex1", "sysFellowIsIndex", "1", lang["LinkIsIndexTrue"].ToString(), Function.IntParse(hash["flw_IsIndex"]) != 0, string.Empty));
                control.Add(Elements.Radio("sysFellowVerify0", "sysFellowVerify", "0", lang["LinkVerifyFalse"].ToString(), Function.IntParse(hash["flw_Verify"]) == 0, string.Empty) + "&nbsp;&nbsp;" + Elements.Radio("sysFellowVerify1", "sysFellowVerify", "1", lang["LinkVerifyTrue"].ToString(), Function.IntParse(hash["flw_Verify"]) != 0, string.Empty));
                // The save button does not submit the form. It calls the client script
                // System.Fellow.Post with linkID and the field values, read by the input names
                // above, so renaming an input means changing this call as well.
                control.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:System.Fellow.Post(" + linkID + ", this.form.sysFellowName.value, this.form.sysFellowURL.value, this.form.sysFellowExplain.value, this.form.sysFellowStyle.value, this.form.sysFellowSorting.value, System.Get.RadioValue(\'sysFellowIsIndex\'), System.Get.RadioValue(\'sysFellowVerify\'));") + Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));

                msg = Elements.Caption(lang["InsertLink"].ToString());
                msg = msg + Elements.Body(string.Empty, string.Empty, string.Empty, "post", title, control, lang["ErrorArray"].ToString());
                html = html + XML.HandleBody(string.Empty, msg);
            }
            return html;
        }
        private static string List(MyLanguageHashtable lang, int page, MyDatabase db)
        {
            string html = string.Empty;

            switch (Function.GET("Job"))
            {
                case "Delete":
                    try
                    {
                        // All row checkboxes share one name, so the posted value is a
                        // comma-separated ID list. Each piece passes through IntParse and back to
                        // a string so that only integers reach the IN list: "3,7" gives IN (3,7),
                        // and an empty submission gives IN (0).
                        string id = Function.POST("sysFellowItemCheckBox");
                        if (id == string.Empty) { id = "0"; }
                        List<string> ids = new List<string>();
                        foreach (string item in id.Split(','))
                        {
                            ids.Add(Function.IntParse(item).ToString());
                        }
                        string sql = string.Empty;
                        sql = sql + "DELETE FROM [" + Core.T_Fellow + "] WHERE [flw_ID] IN (" + string.Join(",", ids.ToArray()) + ");";
                        sql = sql + Core.GetStatisticsSQL;
                        int ret = db.ExecuteNonQuery(sql);
                        // The count returned by ExecuteNonQuery is formatted into the success
                        // message, and the current page is re-rendered.
                        html = html + XML.HandleBody(string.Format(lang["SuccessFellowDelete"].ToString(), ret), listCode(lang, page, db));
                    }
                    catch (Exception e)
                    {
                        html = html + XML.HandleBody(e.Message, string.Empty);
                    }
                    break;
                default:
                    html = html + XML.HandleBody(string.Empty, listCode(lang, page, db));
                    break;
            }

            return html;
        }
        private static string listCode(MyLanguageHashtable lang, int page, MyDatabase db)
        {
            #region 分页

            // A page below 1 becomes 1, and startIndex is the row offset: page 3 gives (3 - 1) *
            // 20 = 40, which shows rows 41 to 60.
            int nPage = 0;
            try { nPage = page; }
            catch { nPage = 1; }
            if (nPage < 1) { nPage = 1; }
            int PageSize = 20;
            int startIndex = (nPage - 1) * PageSize;

            #endregion
            ArrayList labelArray = new ArrayList();
            ArrayList inputArray = new ArrayList();
            #region 处理

            string sqlWhere = string.Empty;

            if (sqlWhere != string.Empty)
            {
                sqlWhere = " WHERE" + sqlWhere;
            }

            // Rows come in ascending flw_Sorting order. Each row adds a checkbox to labelArray and
            // a link to inputArray, which keeps the two lists parallel for Elements.Body.
            foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Fellow + "]" + sqlWhere + " ORDER BY [flw_Sorting] ASC", startIndex, PageSize, Core.T_Fellow).Tables[Core.T_Fellow].Rows)
            {
                labelArray.Add(Elements.CheckBox("sysFellowItemCheckBox_" + dr["flw_ID"], "sysFellowItemCheckBox", dr["flw_ID"].ToString(), string.Empty, false, false, string.Empty));
                string style = string.Empty;
                // IsIndex non-zero adds sysBold and Verify 0 adds sysRed, joined by a space: a row
                // with both gets "sysBold sysRed", and a row with neither gets an unwrapped name.
                if (Function.IntParse(dr["flw_IsIndex"]) != 0)
                {
                    style += "sysBold";
                }
                if (Function.IntParse(dr["flw_Verify"]) == 0)
                {
                    style += style != string.Empty ? " sysRed" : "sysRed";
                }
                // The link calls the client Edit with the row ID. The name, the explain text and
                // the URL are each HTML-encoded before they go into markup.
                inputArray.Add(
                    Elements.Href("javascript:System.Fellow.Edit(" + dr["flw_ID"] + ");",
                    style == string.Empty
                    ? Function.HTMLEncode(dr["flw_Name"].ToString())
                    : ("<span class=\"" + style + "\">" + Function.HTMLEncode(dr["flw_Name"].ToString()) + "</span>"),
                    Function.HTMLEncode(dr["flw_Explain"].ToString()), false)
                    + " (" + Function.HTMLEncode(dr["flw_URL"].ToString()) + ")");
            }

            #endregion
            // This blank label pairs with the button row so the parallel lists stay aligned.
            labelArray.Add(string.Empty);
            inputArray.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonReverse"].ToString(), "javascript:System.SelectAll(this.form);") + Elements.Button(string.Empty, string.Empty, lang["ButtonDelete"].ToString(), "javascript:System.Fellow.Delete(System.Get.CheckBoxValue(\'sysFellowItemCheckBox\'));") + Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));

            string html = Elements.Caption(lang["ControlLink"].ToString());
            html = html + Elements.Body(string.Empty, string.Empty, string.Empty, "post", labelArray, inputArray, lang["ErrorArray"].ToString());
            // The total count uses the same table and sqlWhere as the page query, so the pager
            // matches the rows shown.
            html = html + Function.GetPages(Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Fellow + "]" + sqlWhere)), nPage, PageSize, "javascript:System.Fellow.SelectPage(\'{P}');");

            return html;
        }

    }
}
