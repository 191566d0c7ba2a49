/*
 * Keeps the tag table in step with the comma-separated art_Tags column of articles, building SQL
 * text with each value passed through Function.SQLiteEncode and running it through the given
 * MyDatabase. A tag matches an article by one of four tests: the whole field equals it, the field
 * starts with "tag,", ends with ",tag" or contains ",tag,"; for "a,b,c" the tag "b" matches only
 * the last. Insert creates or recounts tag rows, Delete and Update rewrite the tag lists of
 * matching articles, and the Count overloads recompute tag_ArticleCount in one batch.
 */
using System;
using System.Data;
using Eldatra.Basic.Provider;

namespace Eldatra.Basic
{
    // 对全体文章的标签进行操作。
    public class TagOperate
    {
        /// <summary>
        /// Wraps one name in an array so it follows the same path as the array overload.
        /// </summary>
        public static void Insert(string tagName, MyDatabase db)
        {
            string[] tagNames = new string[] { tagName };
            Insert(tagNames, db);
        }
        
        // 根据记录的最新的文章标签，统一计算出每个标签应该包含的文章数量。
        public static void Insert(string[] tagName, MyDatabase db)
        {
            string sqlExecute = string.Empty, tag = string.Empty, sqlStat = string.Empty;
            foreach (string tg in tagName)
            {
                // Null, empty and whitespace-only names are skipped; other names lose every '#'
                // before lookup, so "#news" and "news" name the same row.
                if (tg != null && tg.Trim() != string.Empty)
                {
                    tag = tg.Replace("#", "");
                    sqlExecute = "SELECT COUNT(*) FROM [" + Core.T_Tag + "] WHERE [tag_Name] = '" + Function.SQLiteEncode(tag) + "'";
                    if (Function.IntParse(db.ExecuteScalar(sqlExecute)) == 0)
                    {
                        sqlStat = string.Empty;
                        // A new row gets its count from a separate COUNT query run now, with the
                        // result embedded as a number; Core.GetStatisticsSQL is then appended so
                        // both statements run in one ExecuteNonQuery call.
                        sqlStat += "INSERT INTO [" + Core.T_Tag + "] ([tag_Name],[tag_ArticleCount]) VALUES ('" + Function.SQLiteEncode(tag) + "'," + Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE [art_Tags] = '" + Function.SQLiteEncode(tag) + "' OR [art_Tags] LIKE '" + Function.SQLiteEncode(tag) + ",%' OR [art_Tags] LIKE '%," + Function.SQLiteEncode(tag) + "' OR [art_Tags] LIKE '%," + Function.SQLiteEncode(tag) + ",%'")) + ");";
                        sqlStat += Core.GetStatisticsSQL;
                        db.ExecuteNonQuery(sqlStat);
                    }
                    else
                    {
                        // An existing row is recounted inside the database by a subquery using the
                        // same four match tests.
                        sqlExecute = "UPDATE [" + Core.T_Tag + "] SET [tag_ArticleCount] = (SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE [art_Tags] = '" + Function.SQLiteEncode(tag) + "' OR [art_Tags] LIKE '" + Function.SQLiteEncode(tag) + ",%' OR [art_Tags] LIKE '%," + Function.SQLiteEncode(tag) + "' OR [art_Tags] LIKE '%," + Function.SQLiteEncode(tag) + ",%') WHERE [tag_Name] = '" + Function.SQLiteEncode(tag) + "'";
                        db.ExecuteNonQuery(sqlExecute);
                    }
                }
            }
        }

        public static void Delete(string[] tagName, MyDatabase db)
        {
            string sqlStat = string.Empty;
            foreach (string tg in tagName)
            {
                sqlStat = string.Empty;
                // Each name gets its own batch: remove the tag row, rewrite every matching
                // article, append Core.GetStatisticsSQL, then execute.
                sqlStat += "DELETE FROM [" + Core.T_Tag + "] WHERE [tag_Name] = '" + Function.SQLiteEncode(tg) + "';";
                DataSet ds = db.GetDS("SELECT * FROM [" + Core.T_Article + "] WHERE [art_Tags] = '" + Function.SQLiteEncode(tg) + "' OR [art_Tags] LIKE '" + Function.SQLiteEncode(tg) + ",%' OR [art_Tags] LIKE '%," + Function.SQLiteEncode(tg) + "' OR [art_Tags] LIKE '%," + Function.SQLiteEncode(tg) + ",%'", Core.T_Article);
                foreach (DataRow ir in ds.Tables[Core.T_Article].Rows)
                {
                    // An article whose only tag is the removed one gets an empty field instead of
                    // a split and join.
                    if (ir["art_Tags"].ToString() == tg)
                    {
                        sqlStat += "UPDATE [" + Core.T_Article + "] SET [art_Tags] = '' WHERE [art_ID] = " + ir["art_ID"].ToString() + ";";
                    }
                    else
                    {
                        // Split, drop every part equal to the name, join back: "a,b,c" without "b"
                        // becomes "a,c".
                        sqlStat += "UPDATE [" + Core.T_Article + "] SET [art_Tags] = '" + Function.SQLiteEncode(string.Join(",", Array.FindAll(ir["art_Tags"].ToString().Split(','), t => t != tg))) + "' WHERE [art_ID] = " + ir["art_ID"].ToString() + ";";
                    }
                }
                ds.Dispose();
                sqlStat += Core.GetStatisticsSQL;
                db.ExecuteNonQuery(sqlStat);
            }
        }

        public static void Update(string[] oldNames, string[] newNames, MyDatabase db)
        {
            // Names are paired by index; arrays of different lengths cause no change at all.
            if (oldNames.Length == newNames.Length)
            {
                for (int i = 0; i < oldNames.Length; i++)
                {
                    string sqlStat = string.Empty;
                    // Both names lose every '#', as in Insert, before they are used in the SQL.
                    string oldName = (oldNames[i] != string.Empty) ? oldNames[i].Replace("#", "") : string.Empty;
                    string newName = (newNames[i] != string.Empty) ? newNames[i].Replace("#", "") : string.Empty;
                    
                    sqlStat = string.Empty;
                    sqlStat += "UPDATE [" + Core.T_Tag + "] SET [tag_Name] = '" + Function.SQLiteEncode(newName) + "' WHERE [tag_Name] = '" + Function.SQLiteEncode(oldName) + "';";
                    DataSet ds = db.GetDS("SELECT * FROM [" + Core.T_Article + "] WHERE [art_Tags] = '" + Function.SQLiteEncode(oldName) + "' OR [art_Tags] LIKE '" + Function.SQLiteEncode(oldName) + ",%' OR [art_Tags] LIKE '%," + Function.SQLiteEncode(oldName) + "' OR [art_Tags] LIKE '%," + Function.SQLiteEncode(oldName) + ",%'", Core.T_Article);
                    foreach (DataRow ir in ds.Tables[Core.T_Article].Rows)
                    {
                        if (ir["art_Tags"].ToString() == oldName)
                        {
                            sqlStat += "UPDATE [" + Core.T_Article + "] SET [art_Tags] = '" + Function.SQLiteEncode(newName) + "' WHERE [art_ID] = " + ir["art_ID"].ToString() + ";";
                        }
                        else
                        {
                            // Each part equal to the old name is replaced in place, keeping order:
                            // "a,old,c" becomes "a,new,c". No statistics SQL is appended in this
                            // method.
                            sqlStat += "UPDATE [" + Core.T_Article + "] SET [art_Tags] = '" + Function.SQLiteEncode(string.Join(",", Array.ConvertAll(ir["art_Tags"].ToString().Split(','), t => t == oldName ? newName : t))) + "' WHERE [art_ID] = " + ir["art_ID"].ToString() + ";";
                        }
                    }
                    ds.Dispose();
                    db.ExecuteNonQuery(sqlStat);
                }
            }
        }

        /// <summary>
        /// Recounts every row of the tag table in one batch of UPDATE statements and returns how
        /// many rows were read.
        /// </summary>
        public static int Count(MyDatabase db)
        {
            int i = 0;
            string sqlstat = string.Empty;
            DataSet ds = db.GetDS("SELECT * FROM [" + Core.T_Tag + "]", 0, 0, Core.T_Tag);
            foreach (DataRow ir in ds.Tables[Core.T_Tag].Rows)
            {
                i++;
                string tag = Function.SQLiteEncode(ir["tag_Name"].ToString());
                sqlstat += "UPDATE [" + Core.T_Tag + "] SET [tag_ArticleCount] = (SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE [art_Tags] = '" + tag + "' OR [art_Tags] LIKE '" + tag + ",%' OR [art_Tags] LIKE '%," + tag + "' OR [art_Tags] LIKE '%," + tag + ",%') WHERE [tag_Name] = '" + tag + "';";
            }
            db.ExecuteNonQuery(sqlstat);
            return i;
        }

        /// <summary>
        /// Recounts only the given names and returns the array length, so a repeated name is
        /// counted each time it appears; a name with no tag row updates nothing.
        /// </summary>
        public static int Count(string[] tagName, MyDatabase db)
        {
            int i = 0;
            string sqlstat = string.Empty;
            foreach (string tag in tagName)
            {
                i++;
                sqlstat += "UPDATE [" + Core.T_Tag + "] SET [tag_ArticleCount] = (SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE [art_Tags] = '" + Function.SQLiteEncode(tag) + "' OR [art_Tags] LIKE '" + Function.SQLiteEncode(tag) + ",%' OR [art_Tags] LIKE '%," + Function.SQLiteEncode(tag) + "' OR [art_Tags] LIKE '%," + Function.SQLiteEncode(tag) + ",%') WHERE [tag_Name] = '" + Function.SQLiteEncode(tag) + "';";
            }
            db.ExecuteNonQuery(sqlstat);
            return i;
        }
    }
}
