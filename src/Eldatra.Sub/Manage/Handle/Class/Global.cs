/*
 * Serves three admin tools as XML responses: the trackback list with bulk delete, an update check
 * against a remote XML document, and a wizard that builds a script tag pointing at
 * CallWizard.aspx. Display routes on the Mode query value, and every result is wrapped by
 * XML.HandleBody. The trackback list follows the same Job-driven pattern as the guestbook list:
 * Delete removes the checked IDs, then the current page is rendered again. Each form is built from
 * parallel label and input lists kept at the same length.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Xml;

using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Global.Control;

namespace Eldatra.Sub.Manage.Handle.Class
{
    /// <summary>系统设置</summary>
    public static class Global
    {
        /// <summary>显示</summary>
        /// <param name="lang">语言</param>
        /// <param name="db">数据库访问类</param>
        /// <returns>HTML</returns>
        public static string Display(MyLanguageHashtable lang, MyDatabase db)
        {
            string html = string.Empty;
            switch (Function.GET("Mode"))
            {
                case "Mix":
                    html += Mix(lang, db);
                    break;
                case "CheckUpdate":
                    html += CheckUpdate(lang);
                    break;
                default:
                    // Any other Mode, including none, shows the trackback list for the requested
                    // page.
                    html = TrackbackList(lang, Function.IntParse(Function.GET("Page")), db);
                    break;
            }
            return html;
        }

        /// <summary>在线更新</summary>
        /// <param name="lang">语言</param>
        /// <returns>HTML</returns>
        static string CheckUpdate(MyLanguageHashtable lang)
        {
            string html = string.Empty;

            // 远程XML
            string urlPath = Function.ObjectToString(Core.GetConfig["UpdateURL"]);

            ArrayList arrLabel = new ArrayList();
            ArrayList arrInput = new ArrayList();

            // 显示检查更新接口
            arrLabel.Add(lang["ThisSystem"].ToString());
            // cs is the running system written as Name v Version. It is compared as text with each
            // remote entry, which is built the same way.
            string cs = Core.Name + " v" + Core.Version;
            arrInput.Add(cs);

            // 显示检查地址
            XmlDocument xmlDocument = new XmlDocument();
            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            // The remote document is read with DTD processing ignored. Any load or parse error
            // propagates out of this method uncaught.
            xmlSettings.DtdProcessing = DtdProcessing.Ignore;
            using (XmlReader xmlReader = XmlReader.Create(urlPath, xmlSettings)) xmlDocument.Load(xmlReader);
            arrLabel.Add(lang["UpdateSource"].ToString());
            arrInput.Add(urlPath);

            // 显示广告
            arrLabel.Add(string.Empty);
            // The remote XML must contain /response/affiche and, inside each /response/item, the
            // children system, version, filePath and annexCode. A missing node makes the indexed
            // lookup return null, and InnerText then throws.
            arrInput.Add(xmlDocument.SelectNodes("/response/affiche")[0].InnerText);

            // XML节点
            XmlNodeList xmlNodeList = xmlDocument.SelectNodes("/response/item");
            for (int i = 0; i < xmlNodeList.Count; i++)
            {
                // Only the first item carries the NewSystem label. Later items get empty labels so
                // the label and input lists stay aligned.
                if (i == 0) arrLabel.Add(lang["NewSystem"].ToString()); else arrLabel.Add(string.Empty);

                string system = xmlNodeList[i].SelectNodes("system")[0].InnerText;
                string version = xmlNodeList[i].SelectNodes("version")[0].InnerText;
                string filePath = xmlNodeList[i].SelectNodes("filePath")[0].InnerText;
                string annexCode = xmlNodeList[i].SelectNodes("annexCode")[0].InnerText;

                string rs = system + " v" + version;

                // An entry equal to the running system is shown in red with no update button. A
                // different entry gets an update button that loads filePath into the hidden
                // iframe; the button is disabled when filePath is empty. A non-empty annexCode
                // adds a button that shows it in a message box.
                arrInput.Add(
                    (cs == rs ? "<span class=\"sysRed\">" + rs + "</span>" : rs) +
                    (cs != rs ? " " + Elements.Button(string.Empty, (filePath == string.Empty ? "disabled" : string.Empty), lang["ButtonUpdate"].ToString(), filePath != string.Empty ? "javascript:document.getElementById('sysHiddenUpdateSourceDownload').src='" + filePath + "';" : string.Empty) : string.Empty) +
                    (annexCode != string.Empty ? " " + Elements.Button(string.Empty, string.Empty, lang["ButtonAlert"].ToString(), "System.MsgBox.Show('" + annexCode + "');") : string.Empty)
                );
            }

            string htmlCode = Elements.Caption(lang["CheckUpdate"].ToString());
            // This hidden iframe is the sysHiddenUpdateSourceDownload element that the update
            // buttons point at.
            htmlCode += Elements.IFrame("sysHiddenUpdateSourceDownload");
            htmlCode += Elements.Body(string.Empty, string.Empty, string.Empty, "post", arrLabel, arrInput, lang["ErrorArray"].ToString());

            html += XML.HandleBody(string.Empty, htmlCode);

            return html;
        }
        
        /// <summary>反向链接列表</summary>
        /// <param name="lang">语言</param>
        /// <param name="page">页数</param>
        /// <param name="db">数据库访问类</param>
        /// <returns>HTML</returns>
        static string TrackbackList(MyLanguageHashtable lang, int page, MyDatabase db)
        {
            string html = string.Empty;
            switch (Function.GET("Job"))
            {
                case "Delete":
                    // 删除反向链接
                    try
                    {
                        string sysTBItemCheckBox = Function.POST("sysTBItemCheckBox");
                        if (sysTBItemCheckBox == string.Empty) sysTBItemCheckBox = "0";
                        // IDs get the same treatment as in the guestbook delete: each piece is
                        // trimmed and parsed, and an empty post becomes 0, giving IN (0).
                        string[] ids = sysTBItemCheckBox.Split(',');
                        for (int i = 0; i < ids.Length; i++) ids[i] = Function.IntParse(ids[i].Trim()).ToString();
                        sysTBItemCheckBox = string.Join(",", ids);

                        string SQL = string.Empty;
                        SQL += "DELETE FROM [" + Core.T_Trackback + "] WHERE [tb_ID] IN (" + Function.HTMLEncode(sysTBItemCheckBox) + ");";
                        // res, the count of deleted rows, fills {0} of SuccessTrackbackDelete
                        // before the same page is listed again.
                        int res = db.ExecuteNonQuery(SQL);

                        // XML创建内容
                        html += XML.HandleBody(string.Format(lang["SuccessTrackbackDelete"].ToString(), res), listCode(lang, page, db));
                    }
                    catch (Exception ex)
                    {
                        html += XML.HandleBody(ex.Message, string.Empty);
                    }
                    break;
                default:
                    html += XML.HandleBody(string.Empty, listCode(lang, page, db));
                    break;
            }
            return html;
        }
        /// <summary>反向链接列表代码</summary>
        /// <param name="lang">语言</param>
        /// <param name="page">页数</param>
        /// <returns>HTML</returns>
        static string listCode(MyLanguageHashtable lang, int page, MyDatabase db)
        {
            int p = 0;
            try { p = page; }
            catch { p = 1; }
            if (p < 1) p = 1;
            int length = 20;
            // Pages below 1 become 1. With 20 rows per page, m skips the earlier rows (page 2
            // gives m = 20), and the newest trackbacks come first.
            int m = (p - 1) * length;
            ArrayList labelArray = new ArrayList();
            ArrayList inputArray = new ArrayList();

            // 构建查询字符串
            string queryStr = string.Empty;
            if (queryStr != string.Empty) queryStr = " WHERE" + queryStr;

            foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Trackback + "]" + queryStr + " ORDER BY [tb_Publish] DESC", m, length, Core.T_Trackback).Tables[Core.T_Trackback].Rows)
            {
                // Each checkbox holds the trackback ID under the shared name sysTBItemCheckBox,
                // which the delete button collects.
                labelArray.Add(
                    Elements.CheckBox(
                        "sysTBItemCheckBox_" + dr["tb_ID"].ToString(),
                        "sysTBItemCheckBox",
                        dr["tb_ID"].ToString(),
                        string.Empty,
                        false,
                        false,
                        string.Empty
                    )
                );

                // The link points to the encoded tb_URL, with the publish time as title and
                // tb_Message in brackets. Rows whose tb_Error is non-zero are shown in sysRed.
                inputArray.Add(
                    Elements.Href(
                        Function.HTMLEncode(dr["tb_URL"].ToString()),
                        Function.IntParse(dr["tb_Error"]) != 0 ? "<span class=\"sysRed\">" + Function.HTMLEncode(dr["tb_URL"].ToString()) + "</span>" : Function.HTMLEncode(dr["tb_URL"].ToString()),
                        Function.HTMLEncode(dr["tb_Publish"].ToString()),
                        true
                    ) + " (" + Function.HTMLEncode(dr["tb_Message"].ToString()) + ")"
                );
            }
            // The final row under an empty label holds the select-all, delete-checked and reset
            // buttons.
            labelArray.Add(string.Empty);
            inputArray.Add(
                Elements.Button(
                    string.Empty,
                    string.Empty,
                    lang["ButtonReverse"].ToString(),
                    "javascript:System.SelectAll(this.form);"
                ) +
                Elements.Button(
                    string.Empty,
                    string.Empty,
                    lang["ButtonDelete"].ToString(),
                    "javascript:System.Trackback.Delete(System.Get.CheckBoxValue('sysTBItemCheckBox'));"
                ) +
                Elements.Button(
                    string.Empty,
                    "reset",
                    lang["ButtonReset"].ToString(),
                    string.Empty
                )
            );

            string html = Elements.Caption(lang["TrackBack"].ToString());
            html += Elements.Body(string.Empty, string.Empty, string.Empty, "post", labelArray, inputArray, lang["ErrorArray"].ToString());
            // The total is the full table count, and each page link calls Trackback.SelectPage
            // with {P} replaced by the page number.
            html += Function.GetPages(Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Trackback + "]" + queryStr)),
                    p, length, "javascript:System.Trackback.SelectPage('{P}');");

            return html;
        }

        /// <summary>日志调用向导</summary>
        /// <param name="lang">语言</param>
        /// <param name="db">数据库访问类</param>
        /// <returns>HTML</returns>
        static string Mix(MyLanguageHashtable lang, MyDatabase db)
        {
            string html = string.Empty;

            ArrayList labelArray = new ArrayList();

            // These five labels match the five inputs added below: category select, row count,
            // title length, generated code and the button.
            labelArray.Add(lang["CallWizardCategory"].ToString());
            labelArray.Add(lang["CallWizardRows"].ToString());
            labelArray.Add(lang["CallWizardLength"].ToString());
            labelArray.Add(lang["CallWizardCode"].ToString());
            labelArray.Add(string.Empty);

            ArrayList listInput = new ArrayList();

            // 分类
            ArrayList optionValues = new ArrayList();
            ArrayList optionTexts = new ArrayList();
            // Value 0 is the no-category choice, listed before the real categories in cate_Sorting
            // order.
            optionValues.Add("0");
            optionTexts.Add(lang["CallWizardNoCategory"].ToString());
            foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Category + "] ORDER BY [cate_Sorting] ASC", Core.T_Category).Tables[Core.T_Category].Rows)
            {
                optionValues.Add(dr["cate_ID"].ToString());
                optionTexts.Add(Function.HTMLEncode(dr["cate_Name"].ToString()));
            }
            listInput.Add(Elements.Select("sysCategoryID", 0, optionValues, optionTexts, string.Empty, string.Empty));

            // 调用行数
            listInput.Add(Elements.Input("text", "sysRows", "10", 5, 5, string.Empty));

            // 标题限制字数
            listInput.Add(Elements.Input("text", "sysLength", "30", 5, 5, string.Empty));

            // 调用代码
            string callCode = Function.ObjectToString(Basic.Core.GetSetting(db)["URL"]);
            // The textarea starts empty and is filled only by the button below.
            listInput.Add(Elements.Textarea("sysScript", string.Empty, 80, 20, string.Empty));

            // The button writes a script tag into sysScript. Its src is the site URL from settings
            // plus /CallWizard.aspx with the form's current values, so category 2, rows 10 and
            // length 30 give CallWizard.aspx?CategoryID=2&amp;Rows=10&amp;Length=30. Each \\' in
            // this C# literal emits \' so the quotes survive inside the single-quoted JavaScript
            // string.
            listInput.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonSubmit"].ToString(), "javascript:System.Set.Value(document.getElementById('sysScript'), '<script type=\\'text/javascript\\' src=\\'" + callCode + "/CallWizard.aspx?CategoryID='+this.form.sysCategoryID.value+'&amp;Rows='+this.form.sysRows.value+'&amp;Length='+this.form.sysLength.value+'\\'></script>');"));

            string htmlCode = Elements.Caption(lang["CallWizard"].ToString());
            htmlCode += Elements.Body(string.Empty, string.Empty, string.Empty, "post", labelArray, listInput, lang["ErrorArray"].ToString());

            html += XML.HandleBody(string.Empty, htmlCode);

            return html;
        }
    }
}
