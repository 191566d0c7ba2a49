/*
 * Routes a front-end request by its Class value to the Comment, Article, Board or Fellow handler
 * and writes that handler's string to the response.
 */
using System.Web;
using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Usual.Handle.Class;

namespace Eldatra.Sub.Usual.Handle
{
	public static class Main
	{
		public static void Display(MyLanguageHashtable lang, MyDatabase db)
		{
			string sReturn = string.Empty;

			// An unknown or missing Class writes an empty response.
			switch (Function.GET("Class"))
			{
				case "Comment":
					sReturn = Comment.Display(lang, db);
					break;
				case "Article":
					sReturn = Class.Article.Display(lang, db);
					break;
				case "Board":
					sReturn = Class.Board.Display(lang, db);
					break;
				case "Fellow":
					sReturn = Class.Fellow.Display(lang, db);
					break;
			}

			HttpContext.Current.Response.Write(sReturn);
		}
	}
}
