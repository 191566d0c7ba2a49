/*
 * Renders either one article or a paged list of articles as XML and prints it through an XSL
 * template chosen by the site's Theme setting. Display reads the request's Action value and hands
 * the parsed request values to DisplayView or DisplayList. Both build their XML by string
 * concatenation, cache the database rows under keys made from their inputs, and pass the XML
 * through Global.GetXML before printing.
 */
using System;
using System.Data;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Usual
{
	public static class Article
	{
		public static void Display( MyDatabase db )
		{
			// Only the exact value "View" selects the single-article page; any other value,
			// including a missing Action, falls through to the list.
			switch ( Function.GET( "Action" ) )
			{
				case "View":
					string viewLabel = Function.GET( "Label" );
					int viewID = Function.IntParse( Function.GET( "ID" ) );
					DisplayView( viewLabel, viewID, db );
					break;
				default:
					string listKey = Function.GET( "Key" );
					string listTag = Function.GET( "Tag" );
					string listLabel = Function.GET( "CategoryLabel" );
					int listID = Function.IntParse( Function.GET( "CategoryID" ) );
					int listPage = Function.IntParse( Function.GET( "Page" ) );
					DisplayList( listLabel, listID, listKey, listTag, listPage, db );
					break;
			}
		}

		/// <summary>
		/// 显示文章
		/// </summary>
		/// <param name="id">文章编号</param>
		/// <param name="db">数据连接参数</param>
		private static void DisplayView( string label, int id, MyDatabase db )
		{
			// The setting table supplies the Theme folder that picks the XSL file at the end.
			MyHashtable setting = Core.GetSetting( db );
			string xml = string.Empty;

			xml += "<This.Article>\n";
			// The reader count is incremented on every call, before the cache check, so views are
			// counted even when the rows come from cache. A row matches by non-empty label or by
			// ID, so a request carrying only a label still updates the right article.
			db.ExecuteNonQuery( "UPDATE [" + Core.T_Article + "] SET [art_Reader] = [art_Reader] + 1 WHERE ([art_Label] <> '' AND [art_Label] = '" + Function.SQLiteEncode( label ) + "') OR [art_ID] = " + id + ";" );
			DataRowCollection rows;
			// The cache key holds both label and id, so the same article requested by label and by
			// ID is cached twice.
			if ( MyCache.Get( "This_Article_" + label + "_" + id ) is DataRowCollection )
			{
				rows = MyCache.Get( "This_Article_" + label + "_" + id ) as DataRowCollection;
			}
			else
			{
				// Unlike the UPDATE above, this query also requires art_Verify to be non-zero. The
				// 0, 1 arguments are in the place where DisplayList passes its start offset and
				// page size.
				rows = db.GetDS( "SELECT * FROM [" + Core.T_Article + "] LEFT JOIN [" + Core.T_Category + "] ON (" + Core.T_Article + ".art_CategoryID = " + Core.T_Category + ".cate_ID) WHERE ((" + Core.T_Article + ".art_Label <> '' AND " + Core.T_Article + ".art_Label = '" + Function.SQLiteEncode( label ) + "') OR " + Core.T_Article + ".art_ID = " + id + ") AND " + Core.T_Article + ".art_Verify <> 0", 0, 1, Core.T_Article ).Tables[Core.T_Article].Rows;
				MyCache.Insert( "This_Article_" + label + "_" + id, rows );
			}
			string articleTitle = string.Empty;
			// Only the first row is used because of the break at the end of the loop. With no
			// rows, This.Article stays empty and the title stays blank.
			foreach ( DataRow dr in rows )
			{
				// When the article was found by label, id is replaced with the row's real ID so
				// the comment lookup below gets a usable key. For example, Label=about with ID
				// absent parses to 0, then becomes the row's art_ID.
				if ( id == 0 )
				{
					id = Function.IntParse( dr["art_ID"] );
				}
				articleTitle = dr["art_Title"].ToString();
				xml += "<Article.ID><![CDATA[" + dr["art_ID"].ToString() + "]]></Article.ID>\n";
				xml += "<Article.Label><![CDATA[" + dr["art_Label"].ToString() + "]]></Article.Label>\n";
				xml += "<Article.Tags><![CDATA[" + dr["art_Tags"].ToString() + "]]></Article.Tags>\n";
				xml += "<Article.Title><![CDATA[" + dr["art_Title"].ToString() + "]]></Article.Title>\n";
				xml += "<Article.Explain><![CDATA[" + dr["art_Explain"].ToString() + "]]></Article.Explain>\n";
				xml += "<Article.Content><![CDATA[" + dr["art_Content"].ToString() + "]]></Article.Content>\n";
				xml += "<Article.Author><![CDATA[" + dr["art_Author"].ToString() + "]]></Article.Author>\n";
				xml += "<Article.Publish><![CDATA[" + dr["art_Publish"].ToString() + "]]></Article.Publish>\n";
				xml += "<Article.Password><![CDATA[" + dr["art_Password"].ToString() + "]]></Article.Password>\n";
				xml += "<Article.Reader><![CDATA[" + dr["art_Reader"].ToString() + "]]></Article.Reader>\n";
				xml += "<Article.Vote><![CDATA[" + dr["art_Vote"].ToString() + "]]></Article.Vote>\n";
				xml += "<Article.Put><![CDATA[" + dr["art_Put"].ToString() + "]]></Article.Put>\n";
				xml += "<Article.CommentCount><![CDATA[" + dr["art_CommentCount"].ToString() + "]]></Article.CommentCount>\n";
				xml += "<Category.ID><![CDATA[" + dr["cate_ID"].ToString() + "]]></Category.ID>\n";
				xml += "<Category.Label><![CDATA[" + dr["cate_Label"].ToString() + "]]></Category.Label>\n";
				xml += "<Category.Name><![CDATA[" + dr["cate_Name"].ToString() + "]]></Category.Name>\n";
				xml += "<Category.ArticleCount><![CDATA[" + dr["cate_ArticleCount"].ToString() + "]]></Category.ArticleCount>\n";
				break;
			}
			xml += "</This.Article>\n";
			// The comment XML is appended after This.Article closes, using the resolved id.
			xml += Global.GetComment( id, 0, setting, db );
			xml += "<This.Title><![CDATA[" + articleTitle + "]]></This.Title>\n";
			Template tpl = new Template( "Theme/" + Function.ObjectToString( setting["Theme"] ) + "/Article_View.xsl" );
			tpl.Print( Global.GetXML( xml, db ), false );
		}

		/// <summary>
		/// 列出文章
		/// </summary>
		/// <param name="db">数据连接参数</param>
		private static void DisplayList( string categoryLabel, int categoryID, string searchKey, string tag, int pageNum, MyDatabase db )
		{
			MyHashtable setting = Core.GetSetting( db );
			string appPath = Function.ObjectToString( Core.GetConfig["AppPath"] );
			// Page and page size are both forced to at least 1 so the offset below is never
			// negative.
			int page = 0;
			try
			{
				page = pageNum;
			} catch
			{
				page = 1;
			}
			if ( page < 1 )
			{
				page = 1;
			}
			int articleNum = Function.IntParse( setting["ArticleNum"] );
			if ( articleNum < 1 )
			{
				articleNum = 1;
			}
			// For example, page 3 with ArticleNum 10 gives start 20, the offset of the first row
			// on that page.
			int start = ( page - 1 ) * articleNum;
			#region 条件限定语
			string condition = string.Empty;
			// Each active filter adds an " AND (...)" clause. Empty strings and a zero ID add
			// nothing, so with no filters only the verify clause remains.
			condition = condition + ( categoryLabel != string.Empty ? " AND (" + Core.T_Category + ".cate_Label = '" + Function.SQLiteEncode( categoryLabel ) + "')" : string.Empty );
			condition = condition + ( categoryID != 0 ? " AND (" + Core.T_Category + ".cate_ID = " + categoryID + ")" : string.Empty );
			condition = condition + ( searchKey != string.Empty ? " AND (" + Core.T_Article + ".art_Title LIKE '%" + Function.SQLiteEncode( searchKey ) + "%' OR " + Core.T_Article + ".art_Content LIKE '%" + Function.SQLiteEncode( searchKey ) + "%')" : string.Empty );
			// Tags are stored as comma-separated text. The four tests match the tag as the whole
			// value, the first item, the last item or a middle item. For example, "news,tech,misc"
			// matches tag "tech" through '%,tech,%', but matches tag "te" through none of them.
			condition = condition + ( tag != string.Empty ? " AND (" + Core.T_Article + ".art_Tags = '" + Function.SQLiteEncode( tag ) + "' OR " + Core.T_Article + ".art_Tags LIKE '" + Function.SQLiteEncode( tag ) + ",%' OR " + Core.T_Article + ".art_Tags LIKE '%," + Function.SQLiteEncode( tag ) + "' OR " + Core.T_Article + ".art_Tags LIKE '%," + Function.SQLiteEncode( tag ) + ",%')" : string.Empty );
			// The verify clause is prepended last so that every filter is joined to it with AND.
			condition = " WHERE (" + Core.T_Article + ".art_Verify <> 0)" + condition;
			#endregion

			string xml = string.Empty;
			DataRowCollection rows;
			// The key joins every filter and the raw pageNum, so each filter combination and page
			// is cached separately.
			if ( MyCache.Get( "This_Articles_List_" + categoryLabel + "_" + categoryID + "_" + searchKey + "_" + tag + "_" + pageNum ) is DataRowCollection )
			{
				rows = MyCache.Get( "This_Articles_List_" + categoryLabel + "_" + categoryID + "_" + searchKey + "_" + tag + "_" + pageNum ) as DataRowCollection;
			}
			else
			{
				// Rows are ordered by art_Put first and then by newest publish value. start and
				// articleNum pick out just this page.
				rows = db.GetDS( "SELECT * FROM [" + Core.T_Article + "] LEFT JOIN [" + Core.T_Category + "] ON (" + Core.T_Article + ".art_CategoryID = " + Core.T_Category + ".cate_ID)" + condition + " ORDER BY " + Core.T_Article + ".art_Put DESC, " + Core.T_Article + ".art_Publish DESC", start, articleNum, Core.T_Article ).Tables[Core.T_Article].Rows;
				MyCache.Insert( "This_Articles_List_" + categoryLabel + "_" + categoryID + "_" + searchKey + "_" + tag + "_" + pageNum, rows );
			}
			xml += "<This.Title><![CDATA[]]></This.Title>\n";
			xml += "<This.Articles>\n";
			foreach ( DataRow dr in rows )
			{
				xml += "<Item>\n";
				xml += "<Article.ID><![CDATA[" + dr["art_ID"].ToString() + "]]></Article.ID>\n";
				xml += "<Article.Label><![CDATA[" + dr["art_Label"].ToString() + "]]></Article.Label>\n";
				xml += "<Article.Tags><![CDATA[" + dr["art_Tags"].ToString() + "]]></Article.Tags>\n";
				xml += "<Article.Title><![CDATA[" + dr["art_Title"].ToString() + "]]></Article.Title>\n";
				xml += "<Article.Explain><![CDATA[" + dr["art_Explain"].ToString() + "]]></Article.Explain>\n";
				xml += "<Article.Content><![CDATA[" + dr["art_Content"].ToString() + "]]></Article.Content>\n";
				xml += "<Article.Author><![CDATA[" + dr["art_Author"].ToString() + "]]></Article.Author>\n";
				xml += "<Article.Publish><![CDATA[" + dr["art_Publish"].ToString() + "]]></Article.Publish>\n";
				xml += "<Article.Password><![CDATA[" + dr["art_Password"].ToString() + "]]></Article.Password>\n";
				xml += "<Article.Reader><![CDATA[" + dr["art_Reader"].ToString() + "]]></Article.Reader>\n";
				xml += "<Article.Vote><![CDATA[" + dr["art_Vote"].ToString() + "]]></Article.Vote>\n";
				xml += "<Article.Put><![CDATA[" + dr["art_Put"].ToString() + "]]></Article.Put>\n";
				xml += "<Article.CommentCount><![CDATA[" + dr["art_CommentCount"].ToString() + "]]></Article.CommentCount>\n";
				xml += "<Category.ID><![CDATA[" + dr["cate_ID"].ToString() + "]]></Category.ID>\n";
				xml += "<Category.Label><![CDATA[" + dr["cate_Label"].ToString() + "]]></Category.Label>\n";
				xml += "<Category.Name><![CDATA[" + dr["cate_Name"].ToString() + "]]></Category.Name>\n";
				xml += "<Category.ArticleCount><![CDATA[" + dr["cate_ArticleCount"].ToString() + "]]></Category.ArticleCount>\n";
				xml += "</Item>\n";
			}

			// The Pages element is written inside This.Articles, not beside it.
			xml += "<Pages>\n";
			string url = string.Empty;
			// Each later check overrides the one before it, so the pager link base is the tag when
			// present, then the search key, then the category, and falls back to Category/0. The
			// category label wins over the ID when both are given.
			if ( categoryID != 0 || categoryLabel != string.Empty )
			{
				url = appPath + "Category/" + ( categoryLabel != string.Empty ? Function.URLEncode( categoryLabel ) : categoryID.ToString() ) + "/{P}.aspx";
			}

			if ( searchKey != string.Empty )
			{
				// Spaces that URLEncode turned into "+" become "%20" inside the search path.
				url = appPath + "Search/" + Function.URLEncode( searchKey ).Replace( "+", "%20" ) + "/{P}.aspx";
			}

			if ( tag != string.Empty )
			{
				url = appPath + "Tag/" + Function.URLEncode( tag ) + "/{P}.aspx";
			}

			if ( url == string.Empty )
			{
				url = appPath + "Category/0/{P}.aspx";
			}
			object count;
			// The "is object" test passes for any non-null cached value, so a cached count of 0 is
			// still reused.
			if ( MyCache.Get( "This_Articles_Pages_" + categoryLabel + "_" + categoryID + "_" + searchKey + "_" + tag + "_" + pageNum ) is object )
			{
				count = MyCache.Get( "This_Articles_Pages_" + categoryLabel + "_" + categoryID + "_" + searchKey + "_" + tag + "_" + pageNum );
			}
			else
			{
				// The count uses the same join and condition as the row query but has no paging,
				// so it gives the total number of matching articles for the pager.
				count = db.ExecuteScalar( "SELECT COUNT(*) FROM [" + Core.T_Article + "] LEFT JOIN [" + Core.T_Category + "] ON (" + Core.T_Article + ".art_CategoryID = " + Core.T_Category + ".cate_ID)" + condition );
				MyCache.Insert( "This_Articles_Pages_" + categoryLabel + "_" + categoryID + "_" + searchKey + "_" + tag + "_" + pageNum, count );
			}
			// The total, the current page, the page size and the url with its {P} token are all
			// passed to GetPagesToXML.
			xml += Function.GetPagesToXML( Function.IntParse( count ), page, articleNum, url );
			xml += "</Pages>\n";

			xml += "</This.Articles>\n";
			Template tpl = new Template( "Theme/" + Function.ObjectToString( setting["Theme"] ) + "/Article_List.xsl" );
			tpl.Print( Global.GetXML( xml, db ), false );
		}
	}
}
