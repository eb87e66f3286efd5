using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Isam.Esent.Interop;

namespace ObleZo
{
    public partial class ClsData
    {
        /// <summary>
        /// 2013 item by MessageDocumentId. "MailBody": CodePage and NativeBody of Message_n, the body decoded as
        /// the 2010 reader does. Other types: "MessageClass^split^PropertyBlob" (one character per byte), which
        /// SplitContactData parses.
        /// </summary>
        public static string GetDynamicBodyContent2013(ref ClsDatabase objClsdb, string sTableName, string sSeekID, string sType)
        {
            bool bMailBody = sType.ToLower() == "mailbody";
            List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters = new List<Func<JET_SESID, JET_TABLEID, string>>();
            object objColumn = null;
            Hashtable hashColumns = new Hashtable();
            SetColumnNames(objClsdb.dbSessid, objClsdb.dbDbid, sTableName, bMailBody ? new string[] { "CodePage", "NativeBody" } : new string[] { "MessageClass", "PropertyBlob" }, ref columnFormatters, ref objColumn, ref hashColumns, false);
            if (columnFormatters.Count == 0)
                return "";
            string sBody = GetDynamicBodyIds2013(objClsdb.dbSessid, objClsdb.dbDbid, sTableName, columnFormatters, Convert.ToInt64(sSeekID), sType);
            if (!bMailBody || !Util.OnlyHexInString(sBody))
                return sBody;
            // GetDynamicBodyIds2013 has set CodePageValue and sCharSet from the CodePage column.
            byte[] bBody = Util.StringToByteArray(sBody);
            sBody = Util.GetEncoding(string.IsNullOrEmpty(CodePageValue) ? "utf-8" : CodePageValue).GetString(bBody);
            bool bFound = true;
            HTMLCharSet = Util.RetrieveCharsetFromHtml(sBody, ref bFound, 3);
            if (!string.IsNullOrEmpty(HTMLCharSet) && HTMLCharSet.ToLower() != "unicode")
                sBody = Util.GetEncoding(HTMLCharSet).GetString(bBody);
            sBody = sBody.Replace("\0", "");
            if (sBody.Substring(0, Math.Min(10, sBody.Length)).ToLower().Contains("lzfu"))
                sBody = Util.GetLzfuData(bBody, ApplicationStartupPath, sAppData).Replace("\0", "");
            return Util.ReplaceNewlines(sBody, "<br>");
        }

        /// <summary>
        /// PropertyBlob of a 2013 calendar item: one character per byte for the location search, or with
        /// bEndTimes in hex, which CalendarData2013 reads 8 bytes at a time as dates.
        /// </summary>
        public static string Get_Calendercontent_2013(ref ClsDatabase objClsdb, string sTableName, string sSeekKey, bool bEndTimes, string sSentTime, string sReceiveTime)
        {
            try
            {
                List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters = new List<Func<JET_SESID, JET_TABLEID, string>>();
                object objColumn = null;
                Hashtable hashColumns = new Hashtable();
                SetColumnNames(objClsdb.dbSessid, objClsdb.dbDbid, sTableName, new string[] { "PropertyBlob" }, ref columnFormatters, ref objColumn, ref hashColumns, bEndTimes);
                return columnFormatters.Count == 0 ? "" : GetDynamicBodyIds2013(objClsdb.dbSessid, objClsdb.dbDbid, sTableName, columnFormatters, Convert.ToInt64(sSeekKey), "Calendar");
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in Get_Calendercontent_2013 :: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// One attachment of a 2013 item, by its AttachmentPK key (16 hex digits). With bNameOnly its Name goes to
        /// sData; otherwise its Content is staged under the name sData already holds.
        /// </summary>
        public static void GetAttachmentDetails2013(ref ClsDatabase objClsdb, string sAttachmentTable, string sSeekKey, bool bNameOnly, ref string sData)
        {
            try
            {
                List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters = new List<Func<JET_SESID, JET_TABLEID, string>>();
                object objColumn = null;
                Hashtable hashColumns = new Hashtable();
                SetColumnNames(objClsdb.dbSessid, objClsdb.dbDbid, sAttachmentTable, new string[] { bNameOnly ? "Name" : "Content" }, ref columnFormatters, ref objColumn, ref hashColumns, false);
                if (objColumn == null)
                    return;
                string sNames = "";
                byte[] bData = Lzfutext(objClsdb.dbSessid, objClsdb.dbDbid, sAttachmentTable, sSeekKey, bNameOnly, ref sNames, columnFormatters, ref objColumn);
                if (bNameOnly)
                    sData = Encoding.Unicode.GetString(bData).TrimEnd('\0');
                else if (!string.IsNullOrEmpty(sData))
                    Util.SaveTmpAttachment(sData, bData);
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in GetAttachmentDetails2013 :: " + ex.Message);
            }
        }

        /// <summary>
        /// 2010 export of one item: its body, with its attachments staged unless bOnlyNames.
        /// </summary>
        public static string GetBodyAndAttachmentData2010(string vNo, ref ClsDatabase objClsdb, string sBodyTableName, string sSeekKey, bool bOnlyNames, ref Hashtable HashConCalTask, string sSentTime, string sReceiveTime)
        {
            string sBody = GetBodyContent2010(ref objClsdb, sBodyTableName, sSeekKey, vNo, "body", "MailBody", ref HashConCalTask, sSentTime, sReceiveTime, "");
            string sAttKeys = GetBodyContent2010(ref objClsdb, sBodyTableName, sSeekKey, vNo, "attkey", "Attachment", ref HashConCalTask, sSentTime, sReceiveTime, "");
            WriteAttachmentDataInTmpLocFor2010(ref objClsdb, sAttKeys, sBodyTableName, bOnlyNames);
            return sBody;
        }

        /// <summary>
        /// 2003/2007: the attachments whose keys (8 bytes each, in hex) the Msg row holds in N67b3, read from the
        /// attachment table. Returns their names joined by ","; unless bCompressed their data is staged.
        /// </summary>
        public static string WriteAttachmentDataInTmpLocFor20032007(ref ClsDatabase objClsdb, string sAttKeys, string sAttachmentTable, bool bCompressed)
        {
            StringBuilder sbNames = new StringBuilder();
            for (int i = 0; i + 16 <= sAttKeys.Length; i += 16)
            {
                string sName = "";
                byte[] bData = GetDynamicAttachmnetContent20032007(ref objClsdb, sAttachmentTable, sAttKeys.Substring(i, 16), ref sName);
                if (bData == null && sName == "")
                    continue;
                sbNames.Append(sName).Append(",");
                if (!bCompressed && bData != null)
                    Util.SaveTmpAttachment(sName, bData);
            }
            return sbNames.ToString().TrimEnd(',');
        }

        /// <summary>
        /// 2010: the attachments whose keys (8 bytes each, in hex) the Body- row holds in N67b3; they are rows of
        /// the same Body- table (N3701 data, S3001 name). Returns their names joined by ","; unless bCompressed
        /// their data is staged.
        /// </summary>
        public static string WriteAttachmentDataInTmpLocFor2010(ref ClsDatabase objClsdb, string sAttKeys, string sBodyTableName, bool bCompressed)
        {
            StringBuilder sbNames = new StringBuilder();
            for (int i = 0; Util.OnlyHexInString(sAttKeys) && i + 16 <= sAttKeys.Length; i += 16)
            {
                List<string> lstValues = Util.LowMemSplit(GetDynamicAttachmnetContent(ref objClsdb, sBodyTableName, sAttKeys.Substring(i, 16)), "^STRSEP^", false);
                if (lstValues.Count < 2)
                    continue;
                sbNames.Append(lstValues[1]).Append(",");
                if (!bCompressed && Util.OnlyHexInString(lstValues[0]))
                    Util.SaveTmpAttachment(lstValues[1], Util.StringToByteArray(lstValues[0]));
            }
            return sbNames.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Sets CodePageValue (and sCharSet) from the row's internet code page (L3fde), else its message code
        /// page (L3ffd).
        /// </summary>
        public static void GetCodePageFromBody(Hashtable hashColAndName, List<string> lstValues)
        {
            foreach (string sColumn in new string[] { "L3fde", "L3ffd" })
            {
                int nIndex = Util.GetColumnIndex(sColumn, ref hashColAndName);
                if (nIndex < 0 || nIndex >= lstValues.Count || !Util.IsDigitsOnly(lstValues[nIndex]) || lstValues[nIndex] == "0")
                    continue;
                CodePageValue = lstValues[nIndex];
                sCharSet = Util.GetEncoding(CodePageValue).HeaderName;
                return;
            }
        }

        // SplitContactData_OLD's helpers: the first e-mail address of a segment; phone numbers
        // (GetContactPhone2013), the first as mobile and the next as business; address pieces once the e-mail
        // address is known.
        public static void GetContactEmail2013(string sSegment, ref string sEmail)
        {
            Match mAddress = Regex.Match(sSegment, @"[\w.+\-]+@[\w\-]+(\.[\w\-]+)+");
            if (mAddress.Success && string.IsNullOrEmpty(sEmail))
                sEmail = mAddress.Value;
        }

        public static void GetContactMBPhone2013(string sSegment, ref string sMobilePhone, ref string sBusinessPhone)
        {
            string sPhone = "";
            GetContactPhone2013(sSegment, ref sPhone);
            if (string.IsNullOrEmpty(sPhone))
                return;
            if (string.IsNullOrEmpty(sMobilePhone))
                sMobilePhone = sPhone;
            else if (string.IsNullOrEmpty(sBusinessPhone) && sPhone != sMobilePhone)
                sBusinessPhone = sPhone;
        }

        public static void GetContactAddress2013(string sPiece, ref string sAddress, string sEmail)
        {
            if (!string.IsNullOrEmpty(sEmail) && !string.IsNullOrEmpty(sPiece) && !sAddress.Contains(sPiece))
                sAddress = sAddress + sPiece;
        }
    }
}
