/*
 * Serves the admin attachment screen. Display passes the Page query value to List, and List reads
 * the Job query value to either show the list or delete the checked items first. Deleting turns
 * the posted checkbox values into integer IDs and loads those rows. It removes each file from
 * disk, queues a row delete only once the file is gone, and runs the queued deletes with the
 * statistics SQL in one call. Both paths end in listCode, which renders a 20-row page of
 * checkboxes, links, buttons and a pager.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;
using System.Data;

using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Manage.Handle
{
    /// <summary>
    /// 附件管理模块 2009-04-25
    /// </summary>
    public static class Attach
    {
        /// <summary>
        /// 输出
        /// </summary>
        /// <param name="lang">语言包对象</param>
        /// <param name="db">数据库操作对象</param>
        /// <returns>XML</returns>
        public static string Display(MyLanguageHashtable lang, MyDatabase db)
        {

            string resultString = string.Empty;
            // Page is parsed here but not range-checked; listCode raises any value below 1 to page
            // 1.
            resultString += Attach.List(lang, Function.IntParse(Function.GET("Page")), db);
            return resultString;
        }

        /// <summary>
        /// 列表
        /// </summary>
        /// <param name="page">页号</param>
        /// <param name="lang">语言包对象</param>
        /// <param name="db">数据库操作对象</param>
        /// <returns>XML</returns>
        static string List(MyLanguageHashtable lang, int page, MyDatabase db)
        {
            string resultString = string.Empty;
            string job = Function.GET("Job");
            // Only the exact value Delete starts deletion; an empty or any other Job value just
            // renders the list.
            switch (job)
            {
                case "Delete":
                    try
                    {
                        string sysAttachItemCheckBox = Function.POST("sysAttachItemCheckBox");
                        if (sysAttachItemCheckBox == string.Empty)
                        {
                            sysAttachItemCheckBox = "0";
                        }
                        string idList = string.Empty;
                        // Each comma-separated piece is trimmed and kept only if it parses as an
                        // integer, so the list is rebuilt from numbers alone; for example "3, 7,x"
                        // becomes "3,7".
                        foreach (string item in sysAttachItemCheckBox.Split(','))
                        {
                            int id;
                            if (int.TryParse(item.Trim(), out id))
                            {
                                idList += (idList == string.Empty ? string.Empty : ",") + id;
                            }
                        }
                        // When nothing parsed, 0 keeps the IN clause from being empty, which would
                        // be invalid SQL.
                        if (idList == string.Empty)
                        {
                            idList = "0";
                        }
                        string sqlString = string.Empty;
                        foreach (DataRow row in db.GetDS("SELECT * FROM [" + Core.T_Attach + "] WHERE [att_ID] IN (" + idList + ")", Core.T_Attach)
                            .Tables[Core.T_Attach].Rows)
                        {
                            // A failed file delete is swallowed and the second existence check
                            // decides. A row is queued for deletion only when its file is absent
                            // afterwards, which includes files that were already missing.
                            if (File.Exists(HttpContext.Current.Server.MapPath(row["att_Path"].ToString())))
                            {
                                try { File.Delete(HttpContext.Current.Server.MapPath(row["att_Path"].ToString())); } catch { }
                            }
                            if (!File.Exists(HttpContext.Current.Server.MapPath(row["att_Path"].ToString())))
                            {
                                sqlString += "DELETE FROM [" + Core.T_Attach + "] WHERE [att_ID] = " + row["att_ID"] + ";";
                            }
                        }
                        // The statistics SQL is appended even when no delete was queued, so it
                        // runs on every Delete request in the same ExecuteNonQuery call.
                        sqlString += Core.GetStatisticsSQL;
                        db.ExecuteNonQuery(sqlString);
                        // The list is rebuilt after the deletes ran, so the returned body shows
                        // only the remaining attachments.
                        resultString += Global.Control.XML.HandleBody(lang["SuccessFilesDelete"].ToString(), listCode(lang, page, db));
                    }
                    catch (Exception e)
                    {
                        // Any exception, from reading the post through the database call, yields
                        // its message with an empty body instead of the list.
                        resultString += Global.Control.XML.HandleBody(e.Message, string.Empty);
                    }
                    break;
                default:
                    resultString += Global.Control.XML.HandleBody(string.Empty, listCode(lang, page, db));
                    break;
            }
            return resultString;
        }

        /// <summary>
        /// 列表代码块
        /// </summary>
        /// <param name="page">页号</param>
        /// <param name="lang">语言包对象</param>
        /// <param name="db">数据库操作对象</param>
        /// <returns>XML</returns>
        static string listCode(MyLanguageHashtable lang, int page, MyDatabase db)
        {
            int intPage = 0;
            try
            {
                intPage = page;
            }
            catch
            {
                intPage = 1;
            }
            if (intPage < 1)
            {
                intPage = 1;
            }
            int pageSize = 20;
            // Row offset for GetDS: page 3 with 20 rows per page starts at row 40.
            int pageStart = (intPage - 1) * pageSize;
            ArrayList strNameList = new ArrayList();
            ArrayList strValueList = new ArrayList();
            string sqlWhere = string.Empty;
            if (sqlWhere != string.Empty)
            {
                sqlWhere = " WHERE" + sqlWhere;
            }
            // Newest att_Publish first; pageStart and pageSize limit the result to one page.
            foreach (DataRow row in db.GetDS(
                "SELECT * FROM [" + Core.T_Attach + "]" + sqlWhere + " ORDER BY [att_Publish] DESC", pageStart, pageSize, Core.T_Attach)
                .Tables[Core.T_Attach].Rows)
            {
                // Each attachment adds one name/value pair. The name is a checkbox whose value is
                // att_ID, collected by the Delete button. The value is a link to att_Path with the
                // encoded name, plus the AttachState text filled with publish time, type and size.
                strNameList.Add(Global.Control.Elements.CheckBox("sysAttachItemCheckBox_" + row["att_ID"], "sysAttachItemCheckBox", row["att_ID"].ToString(), string.Empty, false, false, string.Empty));
                strValueList.Add(Global.Control.Elements.Href(row["att_Path"].ToString(), Function.HTMLEncode(row["att_Name"].ToString()), Function.HTMLEncode(row["att_Name"].ToString()), true)
                    + " (" + string.Format(lang["AttachState"].ToString(), Function.HTMLEncode(row["att_Publish"].ToString()), Function.HTMLEncode(row["att_Type"].ToString()), row["att_Size"].ToString()) + ")");
            }
            // A last pair with an empty name holds the buttons; the delete button passes the
            // checked checkbox values to the client-side delete call.
            strNameList.Add(string.Empty);
            strValueList.Add(
                Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonReverse"].ToString(), "javascript:System.SelectAll(this.form);")
                + Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonDelete"].ToString(), "javascript:System.Attach.Delete(System.Get.CheckBoxValue('sysAttachItemCheckBox'));")
                + Global.Control.Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
            //返回
            string resultString = string.Empty;
            resultString += Global.Control.Elements.Caption(lang["ControlAttachment"].ToString());
            resultString += Global.Control.Elements.Body(string.Empty, string.Empty, string.Empty, "post", strNameList, strValueList, lang["ErrorArray"].ToString());
            // The total uses the same sqlWhere as the list, so pager and rows agree; {P} in the
            // link pattern is replaced by each target page number.
            resultString += Function.GetPages(Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Attach + "]" + sqlWhere)),
                intPage, pageSize, "javascript:System.Attach.SelectPage('{P}');");
            return resultString;
        }
    }
}
