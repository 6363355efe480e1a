/*
 * Holds a SQLite connection string. Each ExcuteSql call opens a fresh connection, binds every key
 * of the collection as a command parameter and runs the statement without reading results.
 * Failures never throw: the method returns false and leaves the exception message in Errmsg.
 */
using System;
using System.Collections.Specialized;
using Mono.Data.Sqlite;

namespace MyDBOper
{
    //数据库操作对象,SQLite
    public class instance
    {
        private string connStr;
        public string Errmsg = "";

        public instance(string connStr)
        {
            this.connStr = connStr;
        }

        public bool ExcuteSql(string strSql, NameValueCollection param)
        {
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connStr))
                {
                    conn.Open();
                    SqliteCommand cmd = new SqliteCommand(strSql, conn);
                    foreach (string key in param.Keys)
                        cmd.Parameters.AddWithValue(key, (object)param[key] ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Errmsg is not cleared on a later success, so it only holds the last failure.
                Errmsg = ex.Message;
                return false;
            }
        }
    }
}
