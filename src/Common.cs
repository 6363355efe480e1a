/*
 * Stores exception and operation records as rows in the SysAppException and SysOperLog tables, and
 * encrypts and decrypts strings with Triple DES. Both logging methods follow the same path: copy a
 * fixed set of named parameters, run an insert through the given db object, and on any failure
 * write one error entry to the Windows Application event log instead. Neither logging method lets
 * an exception reach its caller. The encrypt and decrypt methods are inverses when both are given
 * the same key and useHashing flag.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Security.Cryptography;
using MyDBOper;

namespace CommonSvr
{
    public static class Common
    {
        /// <summary>
        /// Only the eleven listed keys are copied into the insert's parameters, so extra entries in
        /// param are ignored and missing ones become null. A null param throws on the first lookup
        /// and is caught like a failed insert.
        /// </summary>
        public static void writeExceptionLog(instance db, NameValueCollection param)
        {
            string strSql = "";
            NameValueCollection paramValue = null;

            try
            {
                //写入异常日志
                paramValue = new NameValueCollection();
                paramValue["@source"] = param["@source"];
                paramValue["@targetSite"] = param["@targetSite"];
                paramValue["@message"] = param["@message"];
                paramValue["@stackTrace"] = param["@stackTrace"];
                paramValue["@recordDate"] = param["@recordDate"];
                paramValue["@recordTime"] = param["@recordTime"];
                paramValue["@ipAddress"] = param["@ipAddress"];
                paramValue["@computerName"] = param["@computerName"];
                paramValue["@operId"] = param["@operId"];
                paramValue["@operName"] = param["@operName"];
                paramValue["@data"] = param["@data"];
                strSql = @"insert into SysAppException(source,targetSite,message,stackTrace,recordDate,recordTime,ipAddress,computerName,operId,operName,data)
                        values(@source,@targetSite,@message,@stackTrace,@recordDate,@recordTime,@ipAddress,@computerName,@operId,@operName,@data)";
                // The parameters are built before this check, so a null db still goes through the
                // event log fallback.
                if (db == null)
                    throw (new Exception("数据连接对象为null"));
                // ExcuteSql reports failure by returning false, and its Errmsg becomes the text of
                // the event log entry.
                if (!db.ExcuteSql(strSql, paramValue))
                {
                    throw (new Exception(db.Errmsg));
                }
            }
            catch (Exception ex)
            {
                //若数据库方式记录日志失败,则本地记录
                try
                {
                    string sSource = ".NET 异常日志组件";
                    // Creating an event source can need administrator rights; if it or the write
                    // fails, the empty catch drops the record silently.
                    if (!System.Diagnostics.EventLog.SourceExists(sSource))
                    {
                        System.Diagnostics.EventLog.CreateEventSource(sSource, "Application");
                    }
                    System.Diagnostics.EventLog.WriteEntry(sSource, "数据库写日志失败," + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same flow as writeExceptionLog, with thirteen keys including department fields and a
        /// separate event source, so the two kinds of fallback entries can be told apart in the
        /// event log.
        /// </summary>
        public static void writeOperationLog(instance db, NameValueCollection param)
        {
            string strSql = "";
            NameValueCollection paramValue = null;

            try
            {
                //写入操作日志
                paramValue = new NameValueCollection();
                paramValue["@source"] = param["@source"];
                paramValue["@target"] = param["@target"];
                paramValue["@data"] = param["@data"];
                paramValue["@result"] = param["@result"];
                paramValue["@message"] = param["@message"];
                paramValue["@recordDate"] = param["@recordDate"];
                paramValue["@recordTime"] = param["@recordTime"];
                paramValue["@ipAddress"] = param["@ipAddress"];
                paramValue["@computerName"] = param["@computerName"];
                paramValue["@operId"] = param["@operId"];
                paramValue["@operName"] = param["@operName"];
                paramValue["@depId"] = param["@depId"];
                paramValue["@depName"] = param["@depName"];
                strSql = @"insert into SysOperLog(source,target,data,result,message,recordDate,recordTime,ipAddress,computerName,operId,operName,depId,depName)
                        values(@source,@target,@data,@result,@message,@recordDate,@recordTime,@ipAddress,@computerName,@operId,@operName,@depId,@depName)";
                if (db == null)
                    throw (new Exception("数据连接对象为null"));
                if (!db.ExcuteSql(strSql, paramValue))
                {
                    throw (new Exception(db.Errmsg));
                }
            }
            catch (Exception ex)
            {
                //若数据库方式记录日志失败,则本地记录
                try
                {
                    string sSource = ".NET 操作日志组件";
                    if (!System.Diagnostics.EventLog.SourceExists(sSource))
                    {
                        System.Diagnostics.EventLog.CreateEventSource(sSource, "Application");
                    }
                    System.Diagnostics.EventLog.WriteEntry(sSource, "数据库写日志失败," + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// With useHashing, the MD5 hash of the UTF-8 key gives 16 bytes, which is a valid Triple
        /// DES key length. Without it, the raw UTF-8 key must be 16 or 24 bytes, or setting
        /// tdes.Key throws; "abc" (3 bytes) would fail.
        /// </summary>
        public static string encrypt(string str, string key, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(str);
            if (useHashing)
            {
                MD5CryptoServiceProvider MDC = new MD5CryptoServiceProvider();
                keyArray = MDC.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                MDC.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            // ECB mode uses no IV, so the output depends only on the key and the input, and equal
            // inputs always encrypt to equal strings.
            tdes.Mode = CipherMode.ECB;
            // PKCS7 pads up to the next 8-byte block and adds a full block when the input is
            // already aligned: 5 bytes become 8 (12 Base64 characters), 8 bytes become 16 (24
            // characters), and an empty string becomes 8.
            tdes.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        public static string decrypt(string str, string key, bool useHashing)
        {
            byte[] keyArray;
            // Input that is not valid Base64 throws FormatException here, before the key is even
            // derived.
            byte[] toDecryptArray = Convert.FromBase64String(str);
            if (useHashing)
            {
                MD5CryptoServiceProvider MDC = new MD5CryptoServiceProvider();
                keyArray = MDC.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                MDC.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = tdes.CreateDecryptor();
            // With the wrong key or flag, the padding check usually fails and throws
            // CryptographicException rather than returning text.
            byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            tdes.Clear();
            return UTF8Encoding.UTF8.GetString(resultArray);
        }
    }
}
