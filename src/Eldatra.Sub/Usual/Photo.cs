/*
 * Renders the public photo pages: Display reads the Action query value and either lists one
 * album's photos page by page or lists every verified album. Each path builds an XML fragment by
 * string concatenation, wrapping each field in CDATA, then passes it through Global.GetXML and
 * prints it with an XSL template from the current theme's folder. Query rows, photo counts and the
 * album fragment are kept in MyCache, so repeat requests with the same cache keys skip the
 * database.
 */
using System;
using System.Data;
using Eldatra.Basic.Provider;
using Eldatra.Basic;

namespace Eldatra.Sub.Usual
{
    public static class Photo
    {
        public static void Display(MyLanguageHashtable lang, MyDatabase db)
        {
            int ID;
            // Any Action other than "Album", including a missing one, falls through to the album
            // overview.
            string Action = Function.GET("Action");
            switch (Action)
            {
                case "Album":
                    // The album ID and page number both come from the query string through
                    // Function.IntParse.
                    ID = Function.IntParse(Function.GET("ID"));
                    PhotoList(ID, Function.IntParse(Function.GET("Page")), db);
                    break;
                default:
                    AlbumList(lang, db);
                    break;
            }
        }
        private static void PhotoList(int id, int pageNum, MyDatabase db)
        {
            MyHashtable setting = Core.GetSetting(db);
            string appPath = Function.ObjectToString(Core.GetConfig["AppPath"]);
            int page = 0;
            try
            {
                page = pageNum;
            }
            catch
            {
                page = 1;
            }
            // Pages below 1 are raised to 1 so that startIndex is never negative.
            if (page < 1)
            {
                page = 1;
            }
            // The PlusPhotoNum setting gives photos per page, held to at least 1; for example page
            // 3 with a size of 12 gives startIndex 24, so the 25th to 36th photos are requested.
            int pageSize = Function.IntParse(setting["PlusPhotoNum"]);
            if (pageSize < 1)
            {
                pageSize = 1;
            }
            int startIndex = (page - 1) * pageSize;
            string strResult = string.Empty;
            strResult += "<This.Photos>\n";
            string strWhere = string.Empty;
            // Only photos with a nonzero pht_Verify in the requested album are shown; the same
            // filter feeds both the row query and the count, so the page links match the listing.
            strWhere += " WHERE (" + Core.T_Photo + ".pht_Verify <> 0) AND (" + Core.T_Photo + ".pht_AlbumID = " + id + ")";
            string title = string.Empty;
            // The cache key joins album ID and requested page number, so each page of each album
            // is cached on its own.
            DataRowCollection Rows = MyCache.Get("This_Photos_List_" + id + "_" + pageNum) as DataRowCollection;
            if (Rows == null)
            {
                // GetDS is given startIndex and pageSize to return a single page, newest photos
                // first by pht_Publish.
                Rows = db.GetDS("SELECT * FROM [" + Core.T_Photo + "] LEFT JOIN [" + Core.T_Album + "] ON (" + Core.T_Photo + ".pht_AlbumID = " + Core.T_Album + ".abm_ID)" + strWhere + " ORDER BY " + Core.T_Photo + ".pht_Publish DESC", startIndex, pageSize, Core.T_Photo).Tables[Core.T_Photo].Rows;
                MyCache.Insert("This_Photos_List_" + id + "_" + pageNum, Rows);
            }
            foreach (DataRow Row in Rows)
            {
                strResult += "<Item>\n";
                strResult += "<Photo.ID><![CDATA[" + Row["pht_ID"] + "]]></Photo.ID>\n";
                strResult += "<Photo.Name><![CDATA[" + Row["pht_Name"] + "]]></Photo.Name>\n";
                strResult += "<Photo.Path><![CDATA[" + Row["pht_Path"] + "]]></Photo.Path>\n";
                strResult += "<Photo.Intro><![CDATA[" + Row["pht_Intro"] + "]]></Photo.Intro>\n";
                strResult += "<Photo.Publish><![CDATA[" + Row["pht_Publish"] + "]]></Photo.Publish>\n";
                strResult += "<Album.Name><![CDATA[" + Row["abm_Name"] + "]]></Album.Name>\n";
                strResult += "<Album.Cover><![CDATA[" + Row["abm_Cover"] + "]]></Album.Cover>\n";
                strResult += "<Album.Intro><![CDATA[" + Row["abm_Intro"] + "]]></Album.Intro>\n";
                strResult += "<Album.Publish><![CDATA[" + Row["abm_Publish"] + "]]></Album.Publish>\n";
                strResult += "</Item>\n";
                // Every row belongs to the same album, so the title is that album's name, and
                // stays empty when the album has no verified photos.
                title = Row["abm_Name"].ToString();
            }
            strResult += "<Pages>\n";
            object Pages = MyCache.Get("This_Photos_Pages_" + id + "_" + pageNum);
            if (Pages == null)
            {
                // The total of matching photos drives the page links and is cached like the rows.
                Pages = db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Photo + "] LEFT JOIN [" + Core.T_Album + "] ON (" + Core.T_Photo + ".pht_AlbumID = " + Core.T_Album + ".abm_ID)" + strWhere);
                MyCache.Insert("This_Photos_Pages_" + id + "_" + pageNum, Pages);
            }
            // GetPagesToXML receives the total, current page, page size and a link pattern holding
            // a {P} placeholder under the album's Photo path.
            strResult += Function.GetPagesToXML(Function.IntParse(Pages), page, pageSize, appPath + "Photo/" + id + "/{P}.aspx");
            strResult += "</Pages>\n";

            strResult += "</This.Photos>\n";
            // The title element sits after This.Photos, not inside it.
            strResult += "<This.Title><![CDATA[" + title + "]]></This.Title>\n";
            MyCache.Insert("This_Photos_" + id + "_" + pageNum, strResult);
            Template tpl = new Template("Theme/" + Function.ObjectToString(setting["Theme"]) + "/Photo_List.xsl");
            tpl.Print(Global.GetXML(strResult, db), false);
        }
        private static void AlbumList(MyLanguageHashtable lang, MyDatabase db)
        {
            MyHashtable setting = Core.GetSetting(db);
            // The whole album list is cached under one fixed key and rebuilt only when that entry
            // is missing.
            string strAlbums = (String)MyCache.Get("This_Albums");
            if (strAlbums == null)
            {
                strAlbums = string.Empty;
                // The page title comes from the language table's Photo entry and is stored inside
                // the cached fragment.
                strAlbums += "<This.Title><![CDATA[" + lang["Photo"].ToString() + "]]></This.Title>\n";
                strAlbums += "<This.Albums>\n";
                // Verified albums are listed in ascending abm_Sorting order, all at once with no
                // paging.
                string sql = "SELECT * FROM [" + Core.T_Album + "] WHERE [abm_Verify] <> 0 ORDER BY [abm_Sorting] ASC";
                foreach (DataRow dr in db.GetDS(sql, Core.T_Album).Tables[Core.T_Album].Rows)
                {
                    strAlbums += "<Item>\n";
                    strAlbums += "<Album.ID><![CDATA[" + dr["abm_ID"] + "]]></Album.ID>\n";
                    strAlbums += "<Album.Name><![CDATA[" + dr["abm_Name"] + "]]></Album.Name>\n";
                    strAlbums += "<Album.Intro><![CDATA[" + dr["abm_Intro"] + "]]></Album.Intro>\n";
                    strAlbums += "<Album.Cover><![CDATA[" + dr["abm_Cover"] + "]]></Album.Cover>\n";
                    strAlbums += "<Album.Publish><![CDATA[" + dr["abm_Publish"] + "]]></Album.Publish>\n";
                    strAlbums += "</Item>\n";
                }
                strAlbums += "</This.Albums>\n";
                MyCache.Insert("This_Albums", strAlbums);
            }
            Template tpl = new Template("Theme/" + Function.ObjectToString(setting["Theme"]) + "/Photo_Album.xsl");
            tpl.Print(Global.GetXML(strAlbums, db), false);
        }
    }
}
