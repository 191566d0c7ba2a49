/*
 * Wraps a single SQLite connection that opens in the constructor and is reused by every query
 * until Close is called. Callers create one instance per unit of work and pass it to the readers
 * in Core and the pages. The instance never closes the connection by itself, so each one needs an
 * explicit Close.
 */
using System.Data;
using System.Web;
using Mono.Data.Sqlite;

namespace Eldatra.Basic.Provider
{
    /// <summary>
    /// SQLite 数据库操作（文件为 Web.config 的 DBPath）
    /// </summary>
    public class MyDatabase
    {
        private SqliteConnection conn;

        /// <summary>打开 DBPath 指定的数据库</summary>
        public MyDatabase()
        {
            // The DBPath setting is prefixed with "~/" and mapped to a physical file, for example
            // "App_Data/site.db" becomes that file under the site root. This needs a current HTTP
            // request.
            conn = new SqliteConnection("Data Source=" + HttpContext.Current.Server.MapPath("~/" + Function.ObjectToString(Core.GetConfig["DBPath"])) + ";Version=3;");
            conn.Open();
        }

        /// <summary>读取到指定名称的表</summary>
        public DataSet GetDS(string sql, string table)
        {
            return GetDS(sql, 0, 0, table);
        }

        /// <summary>从 start 行起读取 count 行（count 为 0 时读取全部）到指定名称的表</summary>
        public DataSet GetDS(string sql, int start, int count, string table)
        {
            DataSet ds = new DataSet();
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(sql, conn))
            {
                if (count > 0)
                {
                    // Fill skips the first start rows and then keeps up to count rows.
                    adapter.Fill(ds, start, count, table);
                }
                else
                {
                    // When count is zero or negative, all rows are read and start is ignored.
                    adapter.Fill(ds, table);
                }
            }
            return ds;
        }

        /// <summary>执行一条或多条语句，返回影响的行数</summary>
        public int ExecuteNonQuery(string sql)
        {
            // A blank or whitespace-only string returns 0 without creating a command.
            if (sql.Trim() == string.Empty)
            {
                return 0;
            }
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>返回第一行第一列</summary>
        public object ExecuteScalar(string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                // Returns the first column of the first row, or null when there are no rows.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>关闭</summary>
        public void Close()
        {
            conn.Close();
        }
    }
}
