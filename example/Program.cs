/*
 * Command-line driver that opens a SQLite-backed instance on the file named in args[0] and runs
 * Common.encrypt or Common.decrypt on args[3] with key args[2]. It prints the result, then writes
 * an operation log row on success or an exception log row on failure. Date, time, machine and user
 * are put into the parameter collection before the try, so whichever log is written carries them.
 */
using System;
using System.Collections.Specialized;
using CommonSvr;
using MyDBOper;

namespace example
{
    //用法: example.exe DBFILE encrypt|decrypt KEY TEXT
    class Program
    {
        static void Main(string[] args)
        {
            instance db = new instance("Data Source=" + args[0]);
            DateTime now = DateTime.Now;
            NameValueCollection param = new NameValueCollection();
            param["@data"] = args[3];
            param["@recordDate"] = now.ToString("yyyy-MM-dd");
            param["@recordTime"] = now.ToString("HH:mm:ss");
            param["@computerName"] = Environment.MachineName;
            param["@operName"] = Environment.UserName;

            try
            {
                // Any second argument other than exactly "encrypt" selects decrypt. Both calls get
                // true as the last argument, as the tests do with the short key "secret".
                string result = args[1] == "encrypt" ? Common.encrypt(args[3], args[2], true) : Common.decrypt(args[3], args[2], true);
                Console.WriteLine(result);
                param["@source"] = "example";
                param["@target"] = args[1];
                param["@result"] = "ok";
                param["@message"] = result;
                Common.writeOperationLog(db, param);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Only the fields set before the try, plus these four, reach the exception row;
                // @target and @result are unset when encrypt or decrypt throws.
                param["@source"] = ex.Source;
                param["@targetSite"] = Convert.ToString(ex.TargetSite);
                param["@message"] = ex.Message;
                param["@stackTrace"] = ex.StackTrace;
                Common.writeExceptionLog(db, param);
            }
        }
    }
}
