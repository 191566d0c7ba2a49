/*
 * Writes an XML feed straight to the HTTP response. By default it holds the twenty newest verified
 * articles; with Action=Comment it holds the twenty newest verified comments, optionally limited
 * to one article by label or ID. Each path loads rows from the cache, or on a miss from the
 * database, and then stores them. It turns every row into parallel lists of title, link, author,
 * date and text, which XML.FeedBody combines with the site settings.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Web;
using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Global.Control;

namespace Eldatra.Sub.Usual
{
	public static class Feed
	{
		public static void Display(MyDatabase db)
		{
			string sReturn = string.Empty;

			switch (Function.GET("Action"))
			{
				case "Comment":
					string label = Function.GET("ArticleLabel");
					int id = Function.IntParse(Function.GET("ArticleID"));
					sReturn = GetComment(label, id, db);
					break;
				default:
					sReturn = GetArticle(db);
					break;
			}

			HttpContext.Current.Response.Write(sReturn);
		}

		private static string GetArticle(MyDatabase db)
		{
			string sReturn = string.Empty;

			MyHashtable setting = Core.GetSetting(db);
			ArrayList titleArray = new ArrayList();
			ArrayList URLArray = new ArrayList();
			ArrayList cateArray = new ArrayList();
			ArrayList authorArray = new ArrayList();
			ArrayList pubArray = new ArrayList();
			ArrayList explainArray = new ArrayList();
			ArrayList passwordArray = new ArrayList();

			DataRowCollection drc = MyCache.Get("Feed_Articles") as DataRowCollection;

			if (drc == null)
			{
				// Only articles with nonzero art_Verify are taken. art_Put sorts first, then the
				// publish date, both descending, and the window holds at most 20 rows.
				drc = db.GetDS("SELECT * FROM [" + Core.T_Article + "] LEFT JOIN [" + Core.T_Category + "] ON (" + Core.T_Article + ".art_CategoryID = " + Core.T_Category + ".cate_ID) WHERE " + Core.T_Article + ".art_Verify <> 0 ORDER BY " + Core.T_Article + ".art_Put DESC, " + Core.T_Article + ".art_Publish DESC", 0, 20, Core.T_Article).Tables[Core.T_Article].Rows;
				// Later requests reuse these rows instead of querying while the entry stays
				// cached.
				MyCache.Insert("Feed_Articles", drc);
			}

			foreach (DataRow dr in drc)
			{
				titleArray.Add(dr["art_Title"].ToString());
				// Links use art_Label when present and fall back to art_ID, so an unlabeled
				// article 42 links to URL/Article/42.aspx.
				URLArray.Add(Function.ObjectToString(setting["URL"]) + "/Article/" + (Function.ObjectToString(dr["art_Label"]) != string.Empty ? dr["art_Label"].ToString() : dr["art_ID"].ToString()) + ".aspx");
				cateArray.Add(dr["cate_Name"]);
				authorArray.Add(dr["art_Author"]);
				// Publish dates are reparsed and rewritten in the invariant "u" pattern, so the
				// feed format does not depend on the server culture.
				pubArray.Add(DateTime.Parse(dr["art_Publish"].ToString()).ToString("u", DateTimeFormatInfo.InvariantInfo));
				explainArray.Add(dr["art_Explain"]);
				// The password column rides along with each item; GetComment passes null in this
				// slot.
				passwordArray.Add(dr["art_Password"]);
			}

			sReturn = XML.FeedBody(Function.ObjectToString(setting["Caption"]), Function.ObjectToString(setting["URL"]), Function.ObjectToString(setting["Intro"]), DateTime.Now.ToString("u", DateTimeFormatInfo.InvariantInfo), titleArray, URLArray, cateArray, authorArray, pubArray, explainArray, passwordArray);

			return sReturn;
		}

		private static string GetComment(string label, int id, MyDatabase db)
		{
			string sReturn = string.Empty;

			MyHashtable setting = Core.GetSetting(db);
			ArrayList titleArray = new ArrayList();
			ArrayList URLArray = new ArrayList();
			ArrayList ATitleArray = new ArrayList();
			ArrayList authorArray = new ArrayList();
			ArrayList pubArray = new ArrayList();
			ArrayList explainArray = new ArrayList();

			string sWHERE = string.Empty;

			// Label and ID filters combine with AND when both are given; with neither, the feed
			// covers every verified comment.
			if (label != string.Empty)
			{
				sWHERE += " AND " + Core.T_Article + ".art_Label = '" + Function.SQLiteEncode(label) + "'";
			}
			if (id != 0)
			{
				sWHERE += " AND " + Core.T_Comment + ".cmt_ArticleID = " + id.ToString();
			}

			// The key includes both filters, so an empty label and ID 7 give Feed_Comments__7 and
			// each combination is cached separately.
			DataRowCollection drc = MyCache.Get("Feed_Comments_" + label + "_" + id) as DataRowCollection;

			if (drc == null)
			{
				drc = db.GetDS("SELECT * FROM [" + Core.T_Comment + "] LEFT JOIN [" + Core.T_Article + "] ON (" + Core.T_Comment + ".cmt_ArticleID = " + Core.T_Article + ".art_ID) WHERE (" + Core.T_Comment + ".cmt_Verify <> 0)" + sWHERE + " ORDER BY " + Core.T_Comment + ".cmt_Publish DESC", 0, 20, Core.T_Comment).Tables[Core.T_Comment].Rows;
				MyCache.Insert("Feed_Comments_" + label + "_" + id, drc);
			}

			foreach (DataRow dr in drc)
			{
				// A comment without its own title takes the article's title.
				titleArray.Add(dr["cmt_Title"].ToString() != string.Empty ? dr["cmt_Title"].ToString() : dr["art_Title"].ToString());
				URLArray.Add(Function.ObjectToString(setting["URL"]) + "/Article/" + (Function.ObjectToString(dr["art_Label"]) != string.Empty ? dr["art_Label"].ToString() : dr["art_ID"].ToString()) + ".aspx");
				ATitleArray.Add(dr["art_Title"]);
				authorArray.Add(dr["cmt_Author"]);
				pubArray.Add(DateTime.Parse(dr["cmt_Publish"].ToString()).ToString("u",DateTimeFormatInfo.InvariantInfo));
				explainArray.Add(dr["cmt_Content"]);
			}

			// The article title fills the list slot that GetArticle uses for category names, and
			// no password list is passed.
			sReturn = XML.FeedBody(Function.ObjectToString(setting["Caption"]), Function.ObjectToString(setting["URL"]), Function.ObjectToString(setting["Intro"]), DateTime.Now.ToString("u", DateTimeFormatInfo.InvariantInfo), titleArray, URLArray, ATitleArray, authorArray, pubArray, explainArray, null);

			return sReturn;
		}
	}
}
