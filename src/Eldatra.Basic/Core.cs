/*
 * Central constants for table names, validation patterns and the excerpt marker, plus readers for
 * configuration and for two key/value tables. GetConfig and GetConfigToXML read appSettings fresh
 * on every access. GetSetting, GetStatistics and their XML forms go through Load or LoadXML, which
 * query the database only on a cache miss and then keep the result in MyCache. The hashtable and
 * XML forms of one table are cached under separate keys, so both keys must be removed before
 * changed rows are shown. GetStatisticsSQL only builds SQL text and does not run it.
 */
using System;
using System.Data;
using System.Text;
using System.Web.Configuration;
using Eldatra.Basic.Provider;

namespace Eldatra.Basic
{
    /// <summary>
    /// 系统核心：表名、版本、正则与配置
    /// </summary>
    public static class Core
    {
        /// <summary>
        /// Table names used in every query below; changing one renames the table for all SQL built
        /// from these constants.
        /// </summary>
        public const string T_Article = "Raldabex_Article";
        public const string T_Comment = "Raldabex_Comment";
        public const string T_Category = "Raldabex_Category";
        public const string T_Photo = "Raldabex_Photo";
        public const string T_Tag = "Raldabex_Tag";
        public const string T_User = "Raldabex_User";
        public const string T_Album = "Raldabex_Album";
        public const string T_Fellow = "Raldabex_Fellow";
        public const string T_Page = "Raldabex_Page";
        public const string T_Board = "Raldabex_Board";
        public const string T_Setting = "Raldabex_Setting";
        public const string T_Attach = "Raldabex_Attach";
        public const string T_Trackback = "Raldabex_Trackback";
        public const string T_Statistics = "Raldabex_Statistics";

        /// <summary>软件名称</summary>
        public const string Name = "Raldabex";
        /// <summary>软件版本</summary>
        public const string Version = "4.0";
        /// <summary>授权信息（未授权为空）</summary>
        public static readonly string Authorization = string.Empty;

        /// <summary>网址</summary>
        public const string URLRegular = @"^https?://[^\s'""<>]+$";
        /// <summary>电子邮件</summary>
        public const string MailRegular = @"^[\w.+\-]+@[\w\-]+(\.[\w\-]+)+$";
        /// <summary>标签（不能全为数字，以免与编号混淆）</summary>
        public const string LabelRegular = @"^(?!\d+$)[A-Za-z0-9_\-]{1,255}$";
        /// <summary>摘要分隔标记</summary>
        public const string CutRegular = @"(?i)<!--\s*more\s*-->|<div style=""page-break-after: always;?"">.*?</div>";
        /// <summary>摘要分隔符</summary>
        public const string CutString = "<!--more-->";

        /// <summary>Web.config 的 appSettings</summary>
        public static MyHashtable GetConfig
        {
            // Builds a new hashtable on each access with no caching, so every read reflects the
            // current appSettings; MyDatabase reads DBPath through here each time it is
            // constructed.
            get
            {
                MyHashtable config = new MyHashtable();
                foreach (string key in WebConfigurationManager.AppSettings.AllKeys)
                {
                    config[key] = WebConfigurationManager.AppSettings[key];
                }
                return config;
            }
        }

        /// <summary>配置的XML</summary>
        public static string GetConfigToXML
        {
            get
            {
                StringBuilder stb = new StringBuilder();
                foreach (string key in WebConfigurationManager.AppSettings.AllKeys)
                {
                    // Each setting becomes an element named after its key, with the value in
                    // CDATA; for example key DBPath with value data.db gives
                    // <DBPath><![CDATA[data.db]]></DBPath>. The result has no root element of its
                    // own.
                    stb.Append("<" + key + "><![CDATA[" + WebConfigurationManager.AppSettings[key] + "]]></" + key + ">\n");
                }
                return stb.ToString();
            }
        }

        /// <summary>网站设置</summary>
        public static MyHashtable GetSetting(MyDatabase db)
        {
            // Load reads columns by position, so the key must stay the first selected column and
            // the value the second.
            return Load("System_Setting_Hashtable", "SELECT [set_Key], [set_Value] FROM [" + T_Setting + "]", db);
        }

        /// <summary>网站设置的XML</summary>
        public static string GetSettingToXML(MyDatabase db)
        {
            // Uses a different cache key from GetSetting, so the XML copy is cached and expires
            // separately from the hashtable copy.
            return LoadXML("System_Setting_XML", "SELECT [set_Key], [set_Value] FROM [" + T_Setting + "]", db);
        }

        /// <summary>统计信息</summary>
        public static MyHashtable GetStatistics(MyDatabase db)
        {
            // Same key/value layout as the settings table, with its own cache key.
            return Load("System_Statistics_Hashtable", "SELECT [stc_Key], [stc_Value] FROM [" + T_Statistics + "]", db);
        }

        /// <summary>统计信息的XML</summary>
        public static string GetStatisticsToXML(MyDatabase db)
        {
            return LoadXML("System_Statistics_XML", "SELECT [stc_Key], [stc_Value] FROM [" + T_Statistics + "]", db);
        }

        /// <summary>刷新统计数据的SQL语句</summary>
        public static string GetStatisticsSQL
        {
            get
            {
                // Each row pairs a statistics key with the query that counts it; comments and
                // trackbacks share one table and are split on cmt_IsTB being zero or nonzero.
                string[,] counts = {
                    { "CategoryCount", "SELECT COUNT(*) FROM [" + T_Category + "]" },
                    { "ArticleCount", "SELECT COUNT(*) FROM [" + T_Article + "]" },
                    { "CommentCount", "SELECT COUNT(*) FROM [" + T_Comment + "] WHERE [cmt_IsTB] = 0" },
                    { "TrackbackCount", "SELECT COUNT(*) FROM [" + T_Comment + "] WHERE [cmt_IsTB] <> 0" },
                    { "AttachmentCount", "SELECT COUNT(*) FROM [" + T_Attach + "]" },
                    { "FellowCount", "SELECT COUNT(*) FROM [" + T_Fellow + "]" },
                    { "PageCount", "SELECT COUNT(*) FROM [" + T_Page + "]" },
                    { "TagCount", "SELECT COUNT(*) FROM [" + T_Tag + "]" },
                    { "UserCount", "SELECT COUNT(*) FROM [" + T_User + "]" }
                };
                string sql = string.Empty;
                for (int i = 0; i < counts.GetLength(0); i++)
                {
                    // For the first row this appends an UPDATE that sets stc_Value to the category
                    // count where stc_Key is 'CategoryCount'. UPDATE only changes rows that
                    // already exist, so a key missing from the statistics table is never created.
                    sql += "UPDATE [" + T_Statistics + "] SET [stc_Value] = (" + counts[i, 1] + ") WHERE [stc_Key] = '" + counts[i, 0] + "';";
                }
                // The nine statements are joined by semicolons into one string, so the caller must
                // run it through something that accepts several statements.
                return sql;
            }
        }

        /// <summary>读取键值表并缓存</summary>
        private static MyHashtable Load(string cacheKey, string sql, MyDatabase db)
        {
            // The cache is checked first, so the database is queried only when the entry is
            // absent.
            MyHashtable table = MyCache.Get(cacheKey) as MyHashtable;
            if (table == null)
            {
                table = new MyHashtable();
                foreach (DataRow row in db.GetDS(sql, "Items").Tables["Items"].Rows)
                {
                    // If a key appears twice, the later row overwrites the earlier one.
                    table[row[0].ToString()] = row[1].ToString();
                }
                // An empty result is still cached as an empty table, because MyCache.Insert skips
                // only null.
                MyCache.Insert(cacheKey, table);
            }
            return table;
        }

        /// <summary>键值表的XML并缓存，每个键一个元素</summary>
        private static string LoadXML(string cacheKey, string sql, MyDatabase db)
        {
            // Same read-through pattern as Load, but the cached value is a string.
            string xml = MyCache.Get(cacheKey) as string;
            if (xml == null)
            {
                StringBuilder stb = new StringBuilder();
                foreach (DataRow row in db.GetDS(sql, "Items").Tables["Items"].Rows)
                {
                    // The key column becomes the element name and the value goes into CDATA, in
                    // the same layout as GetConfigToXML.
                    stb.Append("<" + row[0] + "><![CDATA[" + row[1] + "]]></" + row[0] + ">\n");
                }
                xml = stb.ToString();
                // An empty table produces an empty string, which is not null, so it is cached as
                // well.
                MyCache.Insert(cacheKey, xml);
            }
            return xml;
        }
    }
}
