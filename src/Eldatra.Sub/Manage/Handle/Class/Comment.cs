/*
 * Builds the management screens for comments: a paged list with bulk delete, and a reply form for
 * one comment, each wrapped by XML.HandleBody. Display picks Reply or List from the Mode value.
 * Inside each of those, the Job value chooses between drawing a form and acting on posted data.
 * Successful writes redraw the list through listCode. Whenever Job is set, Display then clears
 * cached comment, article and statistics entries so they are rebuilt from the database.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Global.Control;

namespace Eldatra.Sub.Manage.Handle.Class
{
	public static class Comment
	{
		public static string Display(MyLanguageHashtable lang, MyDatabase db)
		{
			string sReturn = string.Empty;

			switch (Function.GET("Mode"))
			{
				case "Reply":
					sReturn = Reply(lang, Function.IntParse(Function.GET("ID")), db);
					break;
				default:
					sReturn = List(lang, Function.IntParse(Function.GET("Page")), db);
					break;
			}

			if (Function.GET("Job") != string.Empty)
			{
				// Runs for every non-empty Job, whether the job succeeded or not.
				MyCache.RemoveByPattern(@"(Append_Comments|Feed_Comments|This_Article_(.*)|This_Comments_(.*)|System_Statistics_(.*))");
			}

			return sReturn;
		}

		/// <summary>
		/// 回复评论
		/// </summary>
		private static string Reply(MyLanguageHashtable lang, int commentID, MyDatabase db)
		{
			MyHashtable ht = new MyHashtable();
			// Joins each comment with its article so the form and the mail can use art_ID,
			// art_Title and art_Label; GetDS is asked for one row from offset 0.
			DataSet ds = db.GetDS("SELECT * FROM [" + Core.T_Comment + "], [" + Core.T_Article + "] WHERE (" + Core.T_Comment + ".cmt_ArticleID = " + Core.T_Article + ".art_ID) AND " + Core.T_Comment + ".cmt_ID = " + commentID.ToString(), 0, 1, Core.T_Comment);
			foreach (DataRow dr in ds.Tables[Core.T_Comment].Rows)
			{
				for (int i = 0; i < ds.Tables[Core.T_Comment].Columns.Count; i++)
				{
					string columnName = ds.Tables[Core.T_Comment].Columns[i].ColumnName;
					// Every value is stored HTML-encoded, so later reads of ht get encoded text,
					// including the address handed to SendMail. If no row matches, ht stays empty.
					ht.Add(columnName, Function.HTMLEncode(dr[columnName].ToString()));
				}
			}

			string sReturn = string.Empty;
			if (Function.GET("Job") == "Post")
			{
				try
				{
					string cmtReply = Function.POST("sysCommentReply");
					int cmtVerify = Function.IntParse(Function.POST("sysCommentVerify"));
					int cmtMail = Function.IntParse(Function.POST("sysCommentToMail"));

					string dbSQL = string.Empty;
					// An ID of 0 reports FailureCommentReply without touching the database.
					if (commentID != 0)
					{
						dbSQL += "UPDATE [" + Core.T_Comment + "] SET [cmt_Reply] = '" + Function.SQLiteEncode(cmtReply) + "', [cmt_Verify] = " + cmtVerify.ToString() + " WHERE [cmt_ID] = " + commentID.ToString() + ";";
						db.ExecuteNonQuery(dbSQL);
						// Mail goes out only after the update, to the commenter's stored address,
						// with MailBody filled by the author, the reply text and the article URL
						// built from art_Label.
						if (cmtMail != 0)
						{
							MyHashtable htSetting = Core.GetSetting(db);
							Function.SendMail(
								Function.ObjectToString(htSetting["MailFrom"]),
								Function.ObjectToString(ht["cmt_Mail"]),
								lang["MailSubject"].ToString(),
								string.Format(lang["MailBody"].ToString(), Function.ObjectToString(ht["cmt_Author"]), cmtReply, Function.ObjectToString(htSetting["URL"]) + "/Article/" + Function.ObjectToString(ht["art_Label"]) + ".aspx"),
								Function.ObjectToString(htSetting["MailHost"]),
								Function.IntParse(htSetting["MailPort"]),
								Function.ObjectToString(htSetting["MailUID"]),
								Function.ObjectToString(htSetting["MailPWD"]));
						}
						// Page 0 is passed to listCode, which raises it to 1, so the first page is
						// shown after replying.
						sReturn += XML.HandleBody(lang["SuccessCommentReply"].ToString(), listCode(lang, 0, db));
					}
					else
					{
						sReturn += XML.HandleBody(lang["FailureCommentReply"].ToString(), string.Empty);
					}
				}
				catch (System.Exception e)
				{
					// Any failure, from the update or from SendMail, returns only its message with
					// an empty body; the update may already be applied when the mail fails.
					sReturn += XML.HandleBody(e.Message, string.Empty);
				}
			}
			else
			{
				// Labels and controls are paired by position, seven each, so adding a row means
				// adding to both lists in the same order.
				ArrayList thLabels = new ArrayList();
				thLabels.Add(lang["CommentArticleTitle"].ToString());
				thLabels.Add(lang["CommentReturnVisit"].ToString());
				thLabels.Add(Function.Pre(ht["cmt_Author"]));
				thLabels.Add(lang["CommentReply"].ToString());
				thLabels.Add(lang["CommentVerify"].ToString());
				thLabels.Add(lang["CommentToMail"].ToString());
				thLabels.Add(string.Empty);

				ArrayList tdControls = new ArrayList();
				tdControls.Add(Elements.Href("javascript:System.Article.Edit(" + Function.ObjectToString(ht["art_ID"]) + ");", Function.ObjectToString(ht["art_Title"]), Function.ObjectToString(ht["art_Title"]), false));
				tdControls.Add(Elements.Href(Function.ObjectToString(ht["cmt_Mail"]) != string.Empty ? "mailto:" + Function.ObjectToString(ht["cmt_Mail"]) : string.Empty, lang["CommentReturnVisitMail"].ToString(), string.Empty, true) +
					", " +
					Elements.Href(Function.ObjectToString(ht["cmt_URL"]) != string.Empty ? linkURL(Function.ObjectToString(ht["cmt_URL"])) : string.Empty, lang["CommentReturnVisitURL"].ToString(), string.Empty, true));
				tdControls.Add(Function.Pre(ht["cmt_Content"]));
				tdControls.Add(Elements.Editor("sysCommentReply", Function.ObjectToString(ht["cmt_Reply"]), 0, 200, "Basic"));
				// The verify radios reflect the stored state, while the mail radios below always
				// start on no.
				tdControls.Add(Elements.Radio("sysCommentVerify0", "sysCommentVerify", "0", lang["CommentVerifyFalse"].ToString(), Function.IntParse(ht["cmt_Verify"]) == 0, string.Empty) +
					"&nbsp;&nbsp;" +
					Elements.Radio("sysCommentVerify1", "sysCommentVerify", "1", lang["CommentVerifyTrue"].ToString(), Function.IntParse(ht["cmt_Verify"]) != 0, string.Empty));
				tdControls.Add(Elements.Radio("sysCommentToMail0", "sysCommentToMail", "0", lang["CommentToMailFalse"].ToString(), true, string.Empty) +
					"&nbsp;&nbsp;" +
					Elements.Radio("sysCommentToMail1", "sysCommentToMail", "1", lang["CommentToMailTrue"].ToString(), false, string.Empty));
				// The script passes the ID, the editor XHTML and both radio values; the Post job
				// reads them back as sysCommentReply, sysCommentVerify and sysCommentToMail.
				tdControls.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonReply"].ToString(), "javascript:System.Comment.ReplyPost(" + commentID.ToString() + ", System.Get.EditorXHTML('sysCommentReply'), System.Get.RadioValue('sysCommentVerify'), System.Get.RadioValue('sysCommentToMail'));") + Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));

				string sCode = Elements.Caption(lang["ReplyComment"].ToString());
				sCode += Elements.Body(string.Empty, string.Empty, string.Empty, "post", thLabels, tdControls, lang["ErrorArray"].ToString());

				sReturn += XML.HandleBody(string.Empty, sCode);
			}

			return sReturn;
		}

		/// <summary>
		/// Keeps a URL with no colon as it is, keeps one that parses as absolute http or https
		/// (returning the untrimmed text), and returns an empty string for any other scheme, such
		/// as mailto: or javascript:.
		/// </summary>
		private static string linkURL(string url)
		{
			if (url.IndexOf(':') < 0) return url;
			Uri uri;
			if (Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)) return url;
			return string.Empty;
		}

		/// <summary>
		/// 评论列表
		/// </summary>
		private static string List(MyLanguageHashtable lang, int page, MyDatabase db)
		{
			string sReturn = string.Empty;

			switch (Function.GET("Job"))
			{
				case "Delete":
					try
					{
						string cmtIDs = Function.POST("sysCommentItemCheckBox");
						if (cmtIDs == string.Empty)
						{
							// With nothing checked, the IN list becomes (0), so the statement
							// still has a value to match.
							cmtIDs = "0";
						}
						string[] idParts = cmtIDs.Split(',');
						for (int i = 0; i < idParts.Length; i++)
						{
							// Each piece is trimmed and run through IntParse, so a post of "12, 7"
							// becomes "12,7" and the list holds only integer text.
							idParts[i] = Function.IntParse(idParts[i].Trim()).ToString();
						}
						cmtIDs = string.Join(",", idParts);
						string dbSQL = string.Empty;
						dbSQL += "DELETE FROM [" + Core.T_Comment + "] WHERE [cmt_ID] IN (" + Function.HTMLEncode(cmtIDs) + ");";
						// The statistics statements run in the same batch, and the count reported
						// below is whatever ExecuteNonQuery returns for the whole batch.
						dbSQL += Core.GetStatisticsSQL;
						int result = db.ExecuteNonQuery(dbSQL);
						sReturn += XML.HandleBody(string.Format(lang["SuccessCommentDelete"].ToString(), result), listCode(lang, page, db));
					}
					catch (System.Exception e)
					{
						sReturn += XML.HandleBody(e.Message, string.Empty);
					}
					break;
				default:
					sReturn += XML.HandleBody(string.Empty, listCode(lang, page, db));
					break;

			}

			return sReturn;
		}

		private static string listCode(MyLanguageHashtable lang, int page, MyDatabase db)
		{
			#region === Parameters ===

			int p = 0;
			try
			{
				p = page;
			}
			catch
			{
				p = 1;
			}
			// Values under 1, including the 0 that Reply passes, are raised to page 1.
			if (p < 1) p = 1;

			int perPageNum = 20;
			// Row offset for GetDS: page 3 gives (3-1)*20 = 40, showing comments 41 to 60, newest
			// first.
			int ibegin = (p - 1) * perPageNum;

			ArrayList tdControls = new ArrayList();
			ArrayList tdAttributes = new ArrayList();

			#endregion

			#region === Search ===

			string sWHERE = string.Empty;

			if (sWHERE != string.Empty)
			{
				sWHERE = " WHERE" + sWHERE;
			}

			#endregion

			DataRowCollection drc = db.GetDS("SELECT * FROM [" + Core.T_Comment + "]" + sWHERE + " ORDER BY [cmt_Publish] DESC", ibegin, perPageNum, Core.T_Comment).Tables[Core.T_Comment].Rows;
			foreach (DataRow dr in drc)
			{
				tdControls.Add(Elements.CheckBox("sysCommentItemCheckBox_" + dr["cmt_ID"].ToString(), "sysCommentItemCheckBox", dr["cmt_ID"].ToString(), string.Empty, false, false, string.Empty));

				string cssClass = string.Empty;
				// Nonzero cmt_IsTB makes the entry bold and cmt_Verify 0 adds red, giving the
				// class "sysBold sysRed" when both apply.
				if (Function.IntParse(dr["cmt_IsTB"]) != 0) cssClass += "sysBold";
				if (Function.IntParse(dr["cmt_Verify"]) == 0)
				{
					cssClass += cssClass != string.Empty ? " sysRed" : "sysRed";
				}

				// The link opens the reply form for this ID. Content, author and date are
				// HTML-encoded, and an empty cmt_Reply appends the CommentNoReply marker.
				tdAttributes.Add(Elements.Href(
					"javascript:System.Comment.Reply(" + dr["cmt_ID"].ToString() + ");",
					cssClass != string.Empty ? @"<span class=""" + cssClass + @""">" + Function.HTMLEncode(dr["cmt_Content"].ToString()) + "</span>" : Function.HTMLEncode(dr["cmt_Content"].ToString()),
					Function.HTMLEncode(dr["cmt_Author"].ToString()) + ", " + Function.HTMLEncode(dr["cmt_Publish"].ToString()), false) + " (" + Function.HTMLEncode(dr["cmt_Author"].ToString()) + ", " + Function.HTMLEncode(dr["cmt_Publish"].ToString()) + ")" + (dr["cmt_Reply"].ToString() == string.Empty ? " <span class=\"sysRed\">" + lang["CommentNoReply"].ToString() + "</span>" : string.Empty));
			}
			tdControls.Add(string.Empty);
			tdAttributes.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonReverse"].ToString(), "javascript:System.SelectAll(this.form);") + Elements.Button(string.Empty, string.Empty, lang["ButtonDelete"].ToString(), "javascript:System.Comment.Delete(System.Get.CheckBoxValue('sysCommentItemCheckBox'));") + Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));

			string sReturn = Elements.Caption(lang["ControlComment"].ToString());
			sReturn += Elements.Body(string.Empty, string.Empty, string.Empty, "post", tdControls, tdAttributes, lang["ErrorArray"].ToString());
			// The count uses the same sWHERE, so the pager total matches the listing; {P} in the
			// link template marks the page number.
			sReturn += Function.GetPages(Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Comment + "]" + sWHERE)), p, perPageNum, "javascript:System.Comment.SelectPage('{P}');");
			return sReturn;
		}
	}
}
