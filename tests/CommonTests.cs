/*
 * xUnit tests for Common. The log writers are checked by reading rows back from a temporary SQLite
 * database built from src/schema.sql. Encrypt and decrypt are checked against fixed Base64 strings
 * for two key and flag pairs. Log failures are checked by pointing Mono's event log at a temporary
 * folder and reading back the entries it writes.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using CommonSvr;
using Mono.Data.Sqlite;
using MyDBOper;
using Xunit;

namespace CommonSvr.Tests
{
    public class CommonTests
    {
        //新的临时数据库文件,withSchema时由src/schema.sql建表
        private static string newDb(bool withSchema)
        {
            string file = Path.GetTempFileName();
            if (withSchema)
                Assert.True(new instance("Data Source=" + file).ExcuteSql(File.ReadAllText("../../../../src/schema.sql"), new NameValueCollection()));
            return file;
        }

        //每列给一个不同的值,最后一列不给,写日志后读回这一行
        private static void logWritesRow(string table, string columns, Action<instance, NameValueCollection> log)
        {
            string file = newDb(true);
            string[] cols = columns.Split(',');
            NameValueCollection param = new NameValueCollection();
            // Every column except the last gets "<name> 值"; leaving the last one out checks that a
            // missing parameter is stored as NULL, e.g. depName in SysOperLog.
            for (int i = 0; i < cols.Length - 1; i++)
                param["@" + cols[i]] = cols[i] + " 值";
            log(new instance("Data Source=" + file), param);

            using (SqliteConnection conn = new SqliteConnection("Data Source=" + file))
            {
                conn.Open();
                // The select lists the columns in the same order as cols, so reader index i
                // matches cols[i].
                SqliteDataReader reader = new SqliteCommand("select " + columns + " from " + table, conn).ExecuteReader();
                Assert.True(reader.Read());
                for (int i = 0; i < cols.Length - 1; i++)
                    Assert.Equal(cols[i] + " 值", reader.GetString(i));
                Assert.True(reader.IsDBNull(cols.Length - 1));
                // A second Read must fail, so the writer inserted exactly one row.
                Assert.False(reader.Read());
            }
        }

        [Fact]
        public void writeOperationLog_insertsRow()
        {
            logWritesRow("SysOperLog", "source,target,data,result,message,recordDate,recordTime,ipAddress,computerName,operId,operName,depId,depName", Common.writeOperationLog);
        }

        [Fact]
        public void writeExceptionLog_insertsRow()
        {
            logWritesRow("SysAppException", "source,targetSite,message,stackTrace,recordDate,recordTime,ipAddress,computerName,operId,operName,data", Common.writeExceptionLog);
        }

        [Fact]
        public void encrypt_matchesOpenssl()
        {
            Assert.Equal("i6ddguxsNYbZHIsykY99ng==", Common.encrypt("Hello, 世界", "secret", true));
            Assert.Equal("AO4NEEsX6AdNAgNynK4Xwg==", Common.encrypt("Hello, 世界", "0123456789abcdefghijklmn", false));
        }

        [Fact]
        public void decrypt_givesTextBack()
        {
            Assert.Equal("Hello, 世界", Common.decrypt("i6ddguxsNYbZHIsykY99ng==", "secret", true));
            Assert.Equal("Hello, 世界", Common.decrypt("AO4NEEsX6AdNAgNynK4Xwg==", "0123456789abcdefghijklmn", false));
        }

        [Fact]
        public void failedLog_writesEventLog()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // With "local:" plus a folder, Mono stores event log entries as files under that
            // folder, numbered in the order they are written.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            // A null instance takes the null-connection path; the next call uses a database with
            // no tables, so its insert fails.
            Common.writeOperationLog(null, new NameValueCollection());
            Common.writeExceptionLog(new instance("Data Source=" + newDb(false)), new NameValueCollection());

            string op = File.ReadAllText(Path.Combine(folder, "Application/1.log"));
            Assert.Contains("Source: .NET 操作日志组件", op);
            Assert.Contains("数据库写日志失败,数据连接对象为null", op);
            string ex = File.ReadAllText(Path.Combine(folder, "Application/2.log"));
            Assert.Contains("Source: .NET 异常日志组件", ex);
            Assert.Contains("数据库写日志失败,", ex);
            // The SQLite error message follows the fixed Chinese prefix in the entry.
            Assert.Contains("no such table: SysAppException", ex);
        }
    }
}
