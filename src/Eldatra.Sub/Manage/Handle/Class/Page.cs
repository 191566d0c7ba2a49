/*
 * Serves the admin screens for site pages, returning one XML body string built by HandleBody.
 * Display reads the Mode query value and sends the request either to Post, which shows an edit
 * form or saves a page, or to List, which deletes checked pages or just shows them. Both save and
 * delete add the statistics SQL to the same batch, then rebuild the list through listCode, which
 * is also the default view. When a Job query value is present, Display removes cache entries whose
 * keys match the page and statistics patterns once the work is done.
 */
using System;
using System.Data;
using System.Collections;
using System.Text.RegularExpressions;

using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Manage.Handle.Class
{
	/// <summary>
	/// 页面类
	/// </summary>
	public static class Page
	{
		/// <summary>
		/// 显示
		/// </summary>
		/// <param name="lang">语言容器</param>
		/// <param name="db">数据库连接</param>
		public static string Display(MyLanguageHashtable lang, MyDatabase db)
		{
			string sBody = string.Empty;

			// 获取模式
			switch (Eldatra.Basic.Function.GET("Mode")) {
				case "Post":
					// Mode=Post covers both adding and editing; Post treats an ID of 0 as a new
					// page and any other value as the row to update.
					sBody = Post(lang, Eldatra.Basic.Function.IntParse(Eldatra.Basic.Function.GET("ID")), db);
					break;
				default:
					// Any other Mode, including none, shows the list at the Page query number;
					// listCode raises values below 1 to 1.
					sBody = List(lang, Eldatra.Basic.Function.IntParse(Eldatra.Basic.Function.GET("Page")), db);
					break;
			}

			if (Eldatra.Basic.Function.GET("Job") != string.Empty) {
				// The removal runs for any non-empty Job, even when the job failed and only an
				// error message was built, because this check does not look at the result.
				Eldatra.Basic.Provider.MyCache.RemoveByPattern("(Append_Pages|This_Page_(.*)|System_Statistics_(.*))");
			}

			return sBody;
		}

		/// <summary>
		/// 页面
		/// </summary>
		/// <param name="lang">语言容器</param>
		/// <param name="pageID">页面识别码</param>
		/// <param name="db">数据库连接</param>
		/// <returns>XHTML页面代码段</returns>
		private static string Post(MyLanguageHashtable lang, int pageID, MyDatabase db)
		{
			// 获取数据
			MyHashtable ht = new MyHashtable();
			// When no row matches, as for a new page, ht stays empty and the form fields below
			// start blank.
			DataSet ds = db.GetDS("SELECT * FROM [" + Eldatra.Basic.Core.T_Page + "] WHERE [pg_ID] = " + pageID, 0, 1, Eldatra.Basic.Core.T_Page);
			foreach (DataRow drTemp in ds.Tables[Eldatra.Basic.Core.T_Page].Rows) {
				for (int j = 0; j < ds.Tables[Eldatra.Basic.Core.T_Page].Columns.Count; j++) {
					string columnName = ds.Tables[Eldatra.Basic.Core.T_Page].Columns[j].ColumnName;
					// Values are HTML-encoded as they are stored, so the form inputs built below
					// receive the encoded text.
					ht.Add(columnName, drTemp[columnName].ToString().HTMLEncode());
				}
			}

			string sBody = string.Empty;
			// Job=Post saves the submitted fields; any other Job value, or none, shows the form.
			if (Eldatra.Basic.Function.GET("Job") == "Post") {
				try {
					// 页面操作
					string message = string.Empty;

					// 获取数据
					string title = Eldatra.Basic.Function.POST("sysPageTitle");
					string label = Eldatra.Basic.Function.POST("sysPageLabel");
					string content = Eldatra.Basic.Function.POST("sysPageContent");
					int sorting = Eldatra.Basic.Function.IntParse(Eldatra.Basic.Function.POST("sysPageSorting"));
					int isNav = Eldatra.Basic.Function.IntParse(Eldatra.Basic.Function.POST("sysPageIsNav"));
					int verify = Eldatra.Basic.Function.IntParse(Eldatra.Basic.Function.POST("sysPageVerify"));

					// 验证数据
					if (db.ExecuteScalar("SELECT COUNT(*) FROM [" + Eldatra.Basic.Core.T_Page + "] WHERE" + (pageID != 0 ? " [pg_ID] <> " + pageID + " AND" : string.Empty) + " [pg_Label] = '" + Eldatra.Basic.Function.SQLiteEncode(label) + "'").IntParse() > 0) {
						message = lang["FailurePageLabelRepeat"].ToString();
					}
					if (!Regex.IsMatch(label, Eldatra.Basic.Core.LabelRegular)) {
						message = lang["FailurePageLabel"].ToString();
					}
					// The checks run in order and each failure overwrites message, so only the
					// last failing one is reported: a bad title hides a bad or repeated label.
					if (title.Length < 3 || title.Length > 100) {
						message = lang["FailurePageTitle"].ToString();
					}

					// 操作数据
					if (message != string.Empty) {
						// On any validation failure only the message is returned, with empty
						// content, and nothing is written.
						sBody += Eldatra.Sub.Global.Control.XML.HandleBody(message, string.Empty);
					}
					else {
						string sql = string.Empty;
						if (pageID != 0) {
							// 更新
							sql += "UPDATE [" + Eldatra.Basic.Core.T_Page + "] SET [pg_Title] = '" + Eldatra.Basic.Function.SQLiteEncode(title) + "', [pg_Label] = '" + Eldatra.Basic.Function.SQLiteEncode(label) + "', [pg_Content] = '" + Eldatra.Basic.Function.SQLiteEncode(content) + "', [pg_Sorting] = " + sorting + ", [pg_IsNav] = " + isNav + ", [pg_Verify] = " + verify + " WHERE [pg_ID] = " + pageID + ";";
						}
						else {
							// 添加
							sql += "INSERT INTO [" + Eldatra.Basic.Core.T_Page + "] ([pg_Title], [pg_Label], [pg_Content], [pg_Sorting], [pg_IsNav], [pg_Verify]) VALUES ('" + Eldatra.Basic.Function.SQLiteEncode(title) + "', '" + Eldatra.Basic.Function.SQLiteEncode(label) + "', '" + Eldatra.Basic.Function.SQLiteEncode(content) + "', " + sorting + ", " + isNav + ", " + verify + ");";
						}
						// The statistics SQL is appended to the same command string, so the counts
						// are refreshed in the same ExecuteNonQuery call as the save.
						sql += Eldatra.Basic.Core.GetStatisticsSQL;
						db.ExecuteNonQuery(sql);
						// After a save the list is rebuilt from page 0, which listCode turns into
						// page 1.
						sBody += Eldatra.Sub.Global.Control.XML.HandleBody(lang["SuccessPageSave"].ToString(), listCode(lang, 0, db));
					}
				}
				catch (Exception ex) {
					// Errors raised while checking or saving become the message text, with no
					// content.
					sBody += Eldatra.Sub.Global.Control.XML.HandleBody(ex.Message, string.Empty);
				}
			}
			else {
				// 构建要素集合
				ArrayList listTitle = new ArrayList();
				listTitle.Add(lang["PageTitle"].ToString());
				listTitle.Add(lang["PageLabel"].ToString());
				listTitle.Add(lang["PageContent"].ToString());
				listTitle.Add(lang["PageSorting"].ToString());
				listTitle.Add(lang["PageIsNav"].ToString());
				listTitle.Add(lang["PageVerify"].ToString());
				// This empty title lines up with the button row added last to listContent, keeping
				// the two lists index-aligned.
				listTitle.Add(string.Empty);

				ArrayList listContent = new ArrayList();
				listContent.Add(Eldatra.Sub.Global.Control.Elements.Input("text", "sysPageTitle", Eldatra.Basic.Function.ObjectToString(ht["pg_Title"]), 50, 255, string.Empty) + lang["IntroPageTitle"].ToString());
				listContent.Add(Eldatra.Sub.Global.Control.Elements.Input("text", "sysPageLabel", Eldatra.Basic.Function.ObjectToString(ht["pg_Label"]), 60, 255, string.Empty) + lang["IntroPageLabel"].ToString());
				listContent.Add(Eldatra.Sub.Global.Control.Elements.Editor("sysPageContent", Eldatra.Basic.Function.ObjectToString(ht["pg_Content"]), 0, 500, "Basic"));
				listContent.Add(Eldatra.Sub.Global.Control.Elements.Input("text", "sysPageSorting", Eldatra.Basic.Function.ObjectToString(ht["pg_Sorting"]), 5, 255, string.Empty) + lang["IntroPageSorting"].ToString());
				// A stored value of 0 checks the first radio; any other value checks the second.
				listContent.Add(Eldatra.Sub.Global.Control.Elements.Radio("sysPageIsNav0", "sysPageIsNav", "0", lang["PageIsNavFalse"].ToString(), ht["pg_IsNav"].IntParse() == 0, string.Empty) + "&nbsp;&nbsp;" + Eldatra.Sub.Global.Control.Elements.Radio("sysPageIsNav1", "sysPageIsNav", "1", lang["PageIsNavTrue"].ToString(), ht["pg_IsNav"].IntParse() != 0, string.Empty));
				listContent.Add(Eldatra.Sub.Global.Control.Elements.Radio("sysPageVerify0", "sysPageVerify", "0", lang["PageVerifyFalse"].ToString(), ht["pg_Verify"].IntParse() == 0, string.Empty) + "&nbsp;&nbsp;" + Eldatra.Sub.Global.Control.Elements.Radio("sysPageVerify1", "sysPageVerify", "1", lang["PageVerifyTrue"].ToString(), ht["pg_Verify"].IntParse() != 0, string.Empty));
				// The save button hands pageID and the current field values to the client script,
				// so one form serves both insert (0) and update.
				listContent.Add(Eldatra.Sub.Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:System.Page.Post(" + pageID + ", this.form.sysPageTitle.value, this.form.sysPageLabel.value, System.Get.EditorXHTML('sysPageContent'), this.form.sysPageSorting.value, System.Get.RadioValue('sysPageIsNav'), System.Get.RadioValue('sysPageVerify'));") + Eldatra.Sub.Global.Control.Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));

				// 拼合要素，获取XHTML页面代码段
				string sMain = Eldatra.Sub.Global.Control.Elements.Caption(lang["InsertPage"].ToString());
				sMain += Eldatra.Sub.Global.Control.Elements.Body(string.Empty, string.Empty, string.Empty, "post", listTitle, listContent, lang["ErrorArray"].ToString());
				sBody += Eldatra.Sub.Global.Control.XML.HandleBody(string.Empty, sMain);
			}

			return sBody;
		}

		/// <summary>
		/// 页面列表
		/// </summary>
		/// <param name="lang">语言容器</param>
		/// <param name="page">页码</param>
		/// <param name="db">数据库连接</param>
		/// <returns>XHTML页面代码段</returns>
		private static string List(MyLanguageHashtable lang, int page, MyDatabase db)
		{
			string sBody = string.Empty;

			// Job=Delete removes the checked pages and then shows the list at the same page
			// number; anything else only shows the list.
			switch (Eldatra.Basic.Function.GET("Job")) {
				case "Delete":
					try {
						// 获取数据
						string id = Eldatra.Basic.Function.POST("sysPageItemCheckBox");
						if (id == string.Empty) {
							id = "0";
						}

						// 过滤数据
						ArrayList listID = new ArrayList();
						// Only entries that parse as integers are kept, re-written from the parsed
						// value; for example "3, x,5" becomes "3,5".
						foreach (string sItem in (id ?? string.Empty).Split(',')) {
							int iItem;
							if (int.TryParse(sItem.Trim(), out iItem)) {
								listID.Add(iItem.ToString());
							}
						}
						// If nothing survived the filter, id falls back to "0", giving IN (0).
						id = listID.Count > 0 ? string.Join(",", (string[])listID.ToArray(typeof(string))) : "0";

						// 删除数据
						string sql = string.Empty;
						sql = "DELETE FROM [" + Eldatra.Basic.Core.T_Page + "] WHERE [pg_ID] IN (" + id.HTMLEncode() + ");";
						sql += Eldatra.Basic.Core.GetStatisticsSQL;
						// The count returned by ExecuteNonQuery for the whole batch fills the
						// placeholder in the success message.
						int delete = db.ExecuteNonQuery(sql);
						sBody += Eldatra.Sub.Global.Control.XML.HandleBody(string.Format(lang["SuccessPageDelete"].ToString(), delete), listCode(lang, page, db));
					}
					catch (Exception ex) {
						sBody += Eldatra.Sub.Global.Control.XML.HandleBody(ex.Message, string.Empty);
					}
					break;
				default:
					sBody += Eldatra.Sub.Global.Control.XML.HandleBody(string.Empty, listCode(lang, page, db));
					break;
			}

			return sBody;
		}

		/// <summary>
		/// 列表代码段
		/// </summary>
		/// <param name="lang">语言容器</param>
		/// <param name="page">页码</param>
		/// <param name="db">数据库连接</param>
		/// <returns>XHTML页面代码段</returns>
		private static string listCode(MyLanguageHashtable lang, int page, MyDatabase db)
		{
			int iPage = 0;
			try {
				iPage = page;
			}
			catch {
				iPage = 1;
			}
			if (iPage < 1) {
				iPage = 1;
			}
			int pageSize = 20;
			// The page size is 20, so page 3 starts at row (3 - 1) * 20 = 40.
			int startCount = (iPage - 1) * pageSize;

			ArrayList listTitle = new ArrayList();
			ArrayList listContent = new ArrayList();

			string sWhere = string.Empty;
			if (sWhere != string.Empty) {
				sWhere = " WHERE" + sWhere;
			}
			DataSet ds = db.GetDS("SELECT * FROM [" + Eldatra.Basic.Core.T_Page + "]" + sWhere + " ORDER BY [pg_Sorting] ASC", startCount, pageSize, Eldatra.Basic.Core.T_Page);
			// Each row adds a checkbox to listTitle and a link to listContent at the same index.
			foreach (DataRow drTemp in ds.Tables[Eldatra.Basic.Core.T_Page].Rows) {
				listTitle.Add(Eldatra.Sub.Global.Control.Elements.CheckBox("sysPageItemCheckBox_" + drTemp["pg_ID"].ToString(), "sysPageItemCheckBox", drTemp["pg_ID"].ToString(), string.Empty, false, false, string.Empty));

				string sItemClass = string.Empty;
				if (drTemp["pg_IsNav"].IntParse() != 0) {
					sItemClass += "sysBold";
				}
				if (drTemp["pg_Verify"].IntParse() == 0) {
					// Navigation pages are bold and unverified pages red; a page that is both gets
					// the class "sysBold sysRed".
					sItemClass += sItemClass != string.Empty ? " sysRed" : "sysRed";
				}
				// The link calls the client Edit with the row's ID, and title and label are
				// HTML-encoded before going into the markup.
				listContent.Add(Eldatra.Sub.Global.Control.Elements.Href("javascript:System.Page.Edit(" + drTemp["pg_ID"].ToString() + ");", sItemClass != string.Empty ? "<span class=\"" + sItemClass + "\">" + drTemp["pg_Title"].ToString().HTMLEncode() + "</span>" : drTemp["pg_Title"].ToString().HTMLEncode(), drTemp["pg_Title"].ToString().HTMLEncode(), false) + " (" + drTemp["pg_Label"].ToString().HTMLEncode() + ")");
			}
			// The trailing empty title pairs with the button row below, keeping the lists aligned.
			listTitle.Add(string.Empty);
			listContent.Add(Eldatra.Sub.Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonReverse"].ToString(), "javascript:System.SelectAll(this.form);") + Eldatra.Sub.Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonDelete"].ToString(), "javascript:System.Page.Delete(System.Get.CheckBoxValue('sysPageItemCheckBox'));") + Eldatra.Sub.Global.Control.Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));

			// 拼合要素，获取XHTML页面代码段
			string sMain = Eldatra.Sub.Global.Control.Elements.Caption(lang["ControlPage"].ToString());
			sMain += Eldatra.Sub.Global.Control.Elements.Body(string.Empty, string.Empty, string.Empty, "post", listTitle, listContent, lang["ErrorArray"].ToString());
			// The pager gets the total row count, the clamped page and the same page size, and its
			// link template holds a {P} placeholder for the page value.
			sMain += Eldatra.Basic.Function.GetPages(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Eldatra.Basic.Core.T_Page + "]" + sWhere).IntParse(), iPage, pageSize, "javascript:System.Page.SelectPage('{P}');");

			return sMain;
		}
	}
}
