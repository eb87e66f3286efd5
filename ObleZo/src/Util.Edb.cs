using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ObleZo
{
    // EDB helpers: the column lists the ESENT readers ask for, the formatters of their column values, and the
    // date, charset and text conversions of what they read. Linked into both programs, so it uses only the BCL,
    // MimeKit and ClsData members both programs have.
    // The readers take values in the table's column order, which ESENT lists by column name, so each list is
    // written in that order and its comment says which index the callers use for what.
    public static partial class Util
    {
        private static readonly Encoding OneBytePerChar = Encoding.GetEncoding(28591);
        private const long MaxFileTime = 2650467743999999999;

        #region Column lists

        // Mailbox, 2003/2007/2010 (GetMailBoxDetails_General): [0] the mailbox's root folder id (hex; the key
        // AddFoldersToTreeTable looks the name up by), [1] display name.
        public static string[] GetMailboxColumn()
        {
            return new string[] { "Q6748", "S3001" };
        }

        // Mailbox, 2013: [0] display name, [1] MailboxNumber (the key, also the MBNUM of the tree rows).
        public static string[] GetMailboxColumn2013()
        {
            return new string[] { "DisplayName", "MailboxNumber" };
        }

        // Folder table, 2003/2007/2010 (GetFolders_New -> AddFoldersToTreeTable): [0] STATUS (container flags),
        // [1] LEVEL (folder type, 0 for the mailbox root), [2] ID (folder id, hex), [3] REFID (parent id; zeros
        // for the root), [4] PID (message id column), [5] DESCRIPTION (name; empty for the root), [6] TYPE (class).
        public static string[] GetFoldersColumn()
        {
            return new string[] { "L3600", "L3601", "Q6748", "Q6749", "Q674a", "S3001", "S3613" };
        }

        // Folder_<n>, 2013 (GetFolders_New): [0] TYPE (container class), [1] DESCRIPTION (name; empty for the
        // root), [2] ID (FolderId, hex), [3] REFID (ParentFolderId; zeros or empty for the root).
        public static string[] GetFoldersColumn2013()
        {
            return new string[] { "ContainerClass", "DisplayName", "FolderId", "ParentFolderId" };
        }

        // The message list of a folder (GetFoldersViewNoRedemption -> FillDataToEsobleZoTable).
        // 2003/2007 (the folder's own table, 14 values) and 2010 (MsgHeader-, 15 with Q6748, the folder id that
        // ends the seek range) are read by name: Be1b ATTSTAT, L17 PRIORITY, Le07 UNREAD (flags), Le08 size,
        // N67b0 SEEKKEY, S1035 DOMAINMAIL, S1a TYPE, S3d REPLY, S4031 (else Se04) FROM, S42 FROMDISP, Se1d SUBJECT,
        // T39 DTSENT, T6709 DTUNKNOWN, Te06 DTRECVD; in 2010 index 9 (S4031) takes the sender parsed from headers.
        // 2013 (Message_<n>, by position, FromToSubjectFormatting2013): [0] CreationTime DTRECVD, [1] DateReceived
        // DTUNKNOWN, [2] DateSent DTSENT, [3] FolderId, [4] HasAttachments, [5] Importance PRIORITY, [6] IsRead
        // UNREAD, [7] MessageClass TYPE, [8] MessageDocumentId SEEKKEY, [9] OffPagePropertyBlob (header text),
        // [10] PropertyBlob (sender, subject), [11] RecipientList, [12] Size, [13] SubobjectsBlob (attachments).
        public static string[] GetFoldersSummary(string bVersion)
        {
            if (bVersion == "2013")
                return new string[] { "CreationTime", "DateReceived", "DateSent", "FolderId", "HasAttachments", "Importance", "IsRead", "MessageClass", "MessageDocumentId", "OffPagePropertyBlob", "PropertyBlob", "RecipientList", "Size", "SubobjectsBlob" };
            List<string> lstColumns = new List<string> { "Be1b", "L17", "Le07", "Le08", "N67b0", "S1035", "S1a", "S3d", "S4031", "Se04", "S42", "Se1d", "T39", "T6709", "Te06" };
            if (bVersion == "2010")
                lstColumns.Insert(5, "Q6748");
            return lstColumns.ToArray();
        }

        // Item columns read by name (GetBodyContent20032007 from Msg, GetBodyContent2010 from Body-, the same tags):
        // MailBody: F6659 (STM stream), N1009 (compressed RTF), N1013 (HTML), N683c/N81e9/N826f (2010), S1000
        // (text), N67b3 (attachment keys, 2003), L3fde/L3ffd (code page, GetCodePageFromBody). Attachment: 2003
        // F3701 (STM), N3701 (data), S3707 (name); 2010 "attkey" N67b3. Contacts, calendar, tasks: every tag their
        // AssignArrayValue chains, AssignRecurrenceFrequency and DecideCalNoEndDate read.
        public static string[] GetBodyAttachContactCaledarColumns(int nVersion, string sDataType, string sPrefix)
        {
            string sColumns;
            switch (sDataType.ToLower())
            {
                case "mailbody":
                    sColumns = "F6659 L3fde L3ffd N1009 N1013 N67b3 N683c N81e9 N826f S1000";
                    break;
                case "attachment":
                    sColumns = sPrefix == "attkey" ? "N67b3" : "F3701 N3701 S3707";
                    break;
                case "contacts":
                    sColumns = "mn80f4 mn810a mn810b mn811c mn81a9 ms8003 ms8025 ms80e0 n818d s3003 s3a05 s3a06 s3a08 s3a09 s3a0a s3a11 s3a15 s3a16 s3a17 s3a1c s3a21 s3a24 s3a26 s3a27 s3a28 s3a29 s3a2a s3a44 s3a45 s3a59 s3a5a s3a5b s3a5c s3a5d s3a5f s8008 s800a s800b s800d s800f s8010 s8011 s8012 s8013 s8014 s8016 s801f s802c s803b s80ae s80af s8144 s818b s818c s818d s818e s818f s8190 s81ae s81af s81b0 s8237 s8296 t3a41 t3a42";
                    break;
                case "calendar":
                    sColumns = "b8004 b8045 b80fa b8121 b81fe b8223 l8042 l8043 l81c1 l81e8 l81ff l8200 ms80e0 s8004 s8009 s8019 s8042 s8048 s8049 s8051 s810c s812c s81bf s81da s81e1 s81e6 s81fd s81fe s8201 s8208 s8214 s8215 s8223 s89bd t10c3 t10c4 t60 t61 t8005 t800b t8032 t803b t803c t803d t803e t803f t8040 t8041 t808e t808f t8097 t80c5 t80c6 t80ca t80cc t8100 t8102 t8134 t814d t814e t816b t8170 t8173 t8177 t8178 t8179 t817a t818a t818f t8196 t8197 t8198 t8199 t81ab t81ac t81ad t81b2 t81b3 t81b4 t81ba t81bb t81bc t81bd t81be t81c2 t81c3 t81c8 t81c9 t81cb t81ef t820d t820e";
                    break;
                case "tasks":
                    sColumns = "d809a d8121 d8213 l67b1 l8098 l80cb l8120 l8146 le79 ms8003 ms8008 ms80db ms80e0 n67b5 n67b6 s10f3 s70 s8016 s8122 s822b s822e s8296 s82c0 t1091 t8005 t8006 t8032 t8033 t8094 t8095 t8096 t8097 t809b t80e9 t80ea t8110 t8111 t8112 t811e t811f t8144 t8145 t814a t8150 t8151 t8198 t8199 t81b7 t81b8 t81b9 t81bc t81bd t8205 t8206 t8286 t83ca";
                    break;
                default:
                    return new string[0];
            }
            return sColumns.Split(' ');
        }

        // The HashConCalTask keys the EDB readers fill, staged for the backend with each item.
        public static string[] MailContactCalParameters()
        {
            return ("FNAME LNAME NAME MIDNAME TITLE SUFFIX INITIALS FILEAS FILLDATA1 FILLDATA2 FILLDATA3 FILLDATA4 FILLDATA5 COMPANY JOBTITLE " +
                    "EMAIL EMAIL2 EMAILTYPE EMAILMEMBERGRP HOMEPHONE MOBILEPHONE BUSINESSPHONE FAX PAGER ADDRESS ADDRESSH BSTREET BCITY BSTATE " +
                    "BPOSTCODE BCOUNTRY HSTREET HCITY HSTATE HPOSTCODE HCOUNTRY USER1 ANNIVERSARY BIRTHDAY CATEGORIES SENSITIVITY CALLOCATION " +
                    "CALSTDATE CALENDDATE NOENDDATE RECURRENCE RECURRENCEVAL INTERVAL TIMEZONE CATEGORY STARTDATE DUEDATE OWNER STATUS " +
                    "PERCOMPLETE PERVALUE COMPLETEDDATE REMINDER REMINDERDATE").Split(' ');
        }

        // Table-name prefixes: 2010 "Body-"/"MsgHeader-" and 2013 "Message_"/"Attachment_"/"Folder_", each
        // followed by the mailbox's own part of the name.
        public static string GetTableNamePrefix(int nVersion, string sType)
        {
            switch (nVersion + sType.ToLower())
            {
                case "2010body": return "Body-";
                case "2010msgheader": return "MsgHeader-";
                case "2013body": return "Message_";
                case "2013attachment": return "Attachment_";
                case "2013folder": return "Folder_";
            }
            return "";
        }

        // 2003/2007 attachments live in sTable ("1-23"); bFound tells whether the database has it.
        public static string DecideAttachmentTable(string sTable, bool bOnlyExcludingTempTables, ref bool bFound)
        {
            bFound = ClsData.LstOnlyTables.Exists(t => string.Equals(t, sTable, StringComparison.OrdinalIgnoreCase));
            return sTable;
        }

        #endregion

        #region Tree and list

        // A folder whose parent id (hex) is empty or all zeros is a mailbox root. An odd length is a prefixed
        // id (CreateTree also tries it with its 3-character prefix cut off), never a root.
        public static bool DecideRootNode(string sParentId)
        {
            string sId = sParentId.Trim();
            return sId.Length % 2 == 0 && sId.Trim('0') == "";
        }

        // sOutType is ChangeFolderIcon's category; "all" folders (roots, plain folders) always show, so the
        // folders of the chosen kind keep their place in the tree.
        public static bool TreeFolderDisplayChoice(string sDisplayChoice, string sOutType)
        {
            return sDisplayChoice == "all" || sOutType == "all" || sOutType == sDisplayChoice;
        }

        // Index of a column in a joined row, from SetColumnNames' map (lower-case names); -1 when absent.
        public static int GetColumnIndex(string sColumn, ref Hashtable HashColumnIndex)
        {
            object oIndex = HashColumnIndex[sColumn.ToLower()];
            return oIndex == null ? -1 : Convert.ToInt32(oIndex);
        }

        // Report, rule, configuration and other hidden classes are not listed.
        public static bool VerifyForBlockedIPM(string sMessageClass)
        {
            return new string[] { ClsData.ndr, ClsData.ruleMessage, ClsData.rules, ClsData.ruleExtd, ClsData.rpt, ClsData.IpmConfig, ClsData.IpmSch, ClsData.Ipmuser, ClsData.Ipmlog, ClsData.ImpPartialMicro }
                .Any(s => sMessageClass.StartsWith(s, StringComparison.OrdinalIgnoreCase));
        }

        // SubobjectsBlob (hex) holds one 8-byte little-endian AttachmentId per attachment. Gives ATTSTAT:
        // "<count>^split^<id>^split^..." with each id as 16 hex digits (an AttachmentPK key), "false" for none.
        public static string FormatAttachmentSubObjBlob(string sHex)
        {
            List<string> lstIds = new List<string>();
            for (int i = 0; i + 16 <= sHex.Length; i += 16)
                lstIds.Add(sHex.Substring(i, 16));
            return lstIds.Count == 0 ? "false" : lstIds.Count + "^split^" + string.Join("^split^", lstIds);
        }

        #endregion

        #region Column values

        // Binary column formatters (SetColumnNames): one character per byte, so blobs can be searched as text.
        public static string FormatBytes(byte[] bValue)
        {
            return bValue == null ? "" : OneBytePerChar.GetString(bValue);
        }

        // Hex digits; StringToByteArray turns them back.
        public static string FormatBytesHex(byte[] bValue)
        {
            return bValue == null ? "" : BitConverter.ToString(bValue).Replace("-", "");
        }

        // As UTF-16 text: 2003 seek keys, which Encoding.Unicode.GetBytes gives back.
        public static string FormatBytesUnicode(byte[] bValue)
        {
            return bValue == null ? "" : Encoding.Unicode.GetString(bValue);
        }

        // "bytes#<Int64>": 2007 seek keys, which BitConverter.GetBytes gives back.
        public static string FormatBytetoint64(byte[] bValue)
        {
            return bValue == null ? "" : "bytes#" + BitConverter.ToInt64(bValue.Concat(new byte[8]).ToArray(), 0);
        }

        public static byte[] StringToByteArray(string sHex)
        {
            byte[] bValue = new byte[sHex.Length / 2];
            for (int i = 0; i < bValue.Length; i++)
                bValue[i] = Convert.ToByte(sHex.Substring(i * 2, 2), 16);
            return bValue;
        }

        public static bool OnlyHexInString(string sText)
        {
            return !string.IsNullOrEmpty(sText) && sText.All(Uri.IsHexDigit);
        }

        // Copies column sColumn's value (index from SetColumnNames' map into lstValues) to HashConCalTask[sKey]
        // and returns it ("" when absent or empty). The first value found keeps the key; with bAppendSpace (home
        // address parts) or bAppendList (the several e-mail columns) other values are added with " " or ";".
        public static string AssignArrayValue(ref List<string> lstValues, ref Hashtable HashColumnIndex, string sColumn, ref Hashtable HashConCalTask, string sKey, bool bAppendSpace = false, bool bAppendList = false)
        {
            int nIndex = GetColumnIndex(sColumn, ref HashColumnIndex);
            string sValue = nIndex >= 0 && nIndex < lstValues.Count ? lstValues[nIndex].Replace("\0", "").Trim() : "";
            if (sValue == "")
                return "";
            string sOld = Convert.ToString(HashConCalTask[sKey]);
            if (sOld == "")
                HashConCalTask[sKey] = sValue;
            else if ((bAppendSpace || bAppendList) && !sOld.Contains(sValue))
                HashConCalTask[sKey] = sOld + (bAppendList ? ";" : " ") + sValue;
            return sValue;
        }

        // Cleans a value read from a column (see ConvertUnicodeSubject); an absent key stays absent.
        public static void ConvertAndReAssignHashValues(ref Hashtable HashConCalTask, string sKey)
        {
            if (HashConCalTask[sKey] == null)
                return;
            string sOut = "";
            ConvertUnicodeSubject(HashConCalTask[sKey].ToString(), ref sOut, true);
            HashConCalTask[sKey] = sOut.Trim();
        }

        // Phone numbers are plain ASCII, so they are always read back through MustConvertChinese.
        public static void MustConvertAndReAssignHashValues(ref Hashtable HashConCalTask, string sKey)
        {
            if (HashConCalTask[sKey] == null)
                return;
            string sOut = "";
            MustConvertChinese(HashConCalTask[sKey].ToString(), ref sOut, true);
            HashConCalTask[sKey] = sOut.Trim();
        }

        // Text whose characters each hold two 8-bit characters (8-bit or UTF-8 bytes read as UTF-16, which
        // shows as CJK) is read back as UTF-8; other text is kept. bStripNull drops NULs, which UTF-16 text read
        // one byte per character leaves between its letters.
        public static void ConvertUnicodeSubject(string sText, ref string sOut, bool bStripNull)
        {
            sOut = sText ?? "";
            if (sOut.Any(c => c > 0xFF) && sOut.All(c => c <= 0xFF || (IsTextByte(c >> 8) && IsTextByte(c & 0xFF))))
                MustConvertChinese(sOut, ref sOut, bStripNull);
            else if (bStripNull)
                sOut = sOut.Replace("\0", "");
        }

        public static void MustConvertChinese(string sText, ref string sOut, bool bStripNull)
        {
            sOut = Encoding.UTF8.GetString(Encoding.Unicode.GetBytes(sText ?? ""));
            if (bStripNull)
                sOut = sOut.Replace("\0", "");
        }

        private static bool IsTextByte(int nByte)
        {
            return nByte == 0 || nByte == 9 || nByte == 10 || nByte == 13 || (nByte >= 0x20 && nByte < 0x7F);
        }

        #endregion

        #region Dates

        // PT_SYSTIME values as the readers get them: a decimal FILETIME (Currency columns, libpff) or text
        // already a date, or with bHex 8 raw bytes (hex) holding a FILETIME or an OLE date (2013 DateTime
        // columns, blobs). Gives local time in the culture's "G" form (the list sorts by it); "" if unreadable.
        public static string ConvertToTime(string sValue, bool bHex)
        {
            long nYear = 0, nMonth = 0, nDay = 0;
            return ConvertToTime(sValue, bHex, ref nYear, ref nMonth, ref nDay);
        }

        public static string ConvertToTime(string sValue, bool bHex, ref long nYear, ref long nMonth, ref long nDay)
        {
            try
            {
                DateTime dt;
                long nValue;
                sValue = (sValue ?? "").Trim();
                if (bHex && sValue.Length == 16 && OnlyHexInString(sValue))
                {
                    nValue = BitConverter.ToInt64(StringToByteArray(sValue), 0);
                    dt = nValue > 0 && nValue <= MaxFileTime ? DateTime.FromFileTime(nValue) : DateTime.FromOADate(BitConverter.Int64BitsToDouble(nValue));
                }
                else if (long.TryParse(sValue, out nValue) && nValue > 0)
                    dt = DateTime.FromFileTime(nValue);
                else
                    dt = Convert.ToDateTime(sValue);
                nYear = dt.Year;
                nMonth = dt.Month;
                nDay = dt.Day;
                return dt.ToString();
            }
            catch
            {
                return "";
            }
        }

        // A decimal FILETIME (the Currency columns of calendar and task items) as a date.
        public static string ConvertCalendarDate(string sFileTime, string sFormat = "")
        {
            return ConvertToTime(sFileTime, false);
        }

        // Its year (4500 marks a series with no end).
        public static string ConvertCalendarDateGetYearValue(string sFileTime, string sFormat)
        {
            long nYear = 0, nMonth = 0, nDay = 0;
            ConvertToTime(sFileTime, false, ref nYear, ref nMonth, ref nDay);
            return nYear.ToString();
        }

        // A PidLidRecurrencePattern text ("every 2 weeks on Monday effective 1/8/2024 from 9:00 AM to 9:30 AM")
        // gives the Outlook recurrence type (0 daily, 1 weekly, 2 monthly, 3 monthly on the nth day, 5 yearly,
        // 6 yearly on the nth day; callers keep 1 to 6, stored as SENSITIVITY) and the interval.
        public static string GetRecurrencePatternFromRecurrenceData(string sPattern, ref string sInterval)
        {
            string s = Regex.Replace(sPattern.ToLower(), "effective.*", "");
            Match mEvery = Regex.Match(s, @"every (\d+)");
            sInterval = mEvery.Success ? mEvery.Groups[1].Value : "1";
            bool bNth = Regex.IsMatch(s, @"\b(first|second|third|fourth|last)\b");
            if (s.Contains("year") || Regex.IsMatch(s, @"\b(january|february|march|april|may|june|july|august|september|october|november|december)\b"))
                return bNth ? "6" : "5";
            if (s.Contains("month"))
                return bNth ? "3" : "2";
            if (s.Contains("week") || Regex.IsMatch(s, @"(mon|tues|wednes|thurs|fri|satur|sun)day"))
                return "1";
            return s.Contains("day") ? "0" : "";
        }

        // The first occurrence's start (with bStart false, its end): the pattern's "effective" date, else sDate's,
        // at the pattern's first (second) time of day.
        public static DateTime GetTimeFromRecurrenceData(string sPattern, string sDate, bool bStart = true)
        {
            DateTime dt, dtTime;
            Match mEffective = Regex.Match(sPattern, @"effective (\S+)");
            if (!(mEffective.Success && DateTime.TryParse(mEffective.Groups[1].Value, out dt)) && !DateTime.TryParse(sDate, out dt))
                dt = DateTime.Now;
            MatchCollection mTimes = Regex.Matches(sPattern, @"\d{1,2}:\d{2}(:\d{2})?\s*([AaPp][Mm])?");
            int nTime = bStart ? 0 : 1;
            if (mTimes.Count > nTime && DateTime.TryParse(mTimes[nTime].Value, out dtTime))
                dt = dt.Date + dtTime.TimeOfDay;
            return dt;
        }

        #endregion

        #region Bodies, charsets and attachments

        // A code page number or charset name; UTF-8 when unknown.
        public static Encoding GetEncoding(string sCharset)
        {
            try
            {
                int nCodePage;
                return int.TryParse(sCharset, out nCodePage) ? Encoding.GetEncoding(nCodePage) : Encoding.GetEncoding(sCharset.Trim().Trim('"', '\''));
            }
            catch
            {
                return Encoding.UTF8;
            }
        }

        // The charset a Content-Type value or an HTML meta tag declares; bFound tells whether there is one.
        // With nFallback non-zero, text without one gets the item's charset (else utf-8) for its meta tag.
        public static string RetrieveCharsetFromHtml(string sHtml, ref bool bFound, int nFallback = 0)
        {
            Match mCharset = Regex.Match(sHtml ?? "", @"charset\s*=\s*[""']?([\w\-.:]+)", RegexOptions.IgnoreCase);
            bFound = mCharset.Success;
            if (bFound)
                return mCharset.Groups[1].Value;
            return nFallback == 0 ? "" : string.IsNullOrEmpty(ClsData.sCharSet) ? "utf-8" : ClsData.sCharSet;
        }

        // Header text with RFC 2047 encoded words (=?charset?Q|B?...?=) decoded; other text as it is.
        public static string DecodeQuotedPrintables(string sText, string sCharset)
        {
            return sText != null && sText.Contains("=?") ? MimeKit.Utils.Rfc2047.DecodeText(Encoding.UTF8.GetBytes(sText)) : sText;
        }

        // Compressed RTF (PR_RTF_COMPRESSED, "LZFu"/"MELA") as RTF text. Its line breaks are dropped (RTF ignores
        // them; after a control word a space keeps its end), so the readers' newline-to-<br> step leaves it whole.
        public static string GetLzfuData(byte[] bData, string sStartupPath, string sAppData)
        {
            int nIndex, nLength;
            byte[] bRtf = new MimeKit.Tnef.RtfCompressedToRtf().Flush(bData, 0, bData.Length, out nIndex, out nLength);
            string sRtf = OneBytePerChar.GetString(bRtf, nIndex, nLength);
            return Regex.Replace(Regex.Replace(sRtf, @"(\\[a-zA-Z]+-?\d*)\r?\n", "$1 "), "\r|\n", "");
        }

        // 2003 STM streams: bRef holds 16-byte runs (Int64 offset, Int64 length) into the .stm file, whose joined
        // bytes are the content. Internet mail kept there as MIME gives its HTML (else text) body in UTF-8 and
        // stages its attachments, whose names go to sNames.
        public static byte[] ReadEmbeddedDataFromOffset(byte[] bRef, string sStmPath, ref string sNames)
        {
            MemoryStream msData = new MemoryStream();
            using (FileStream fs = File.OpenRead(sStmPath))
            {
                for (int i = 0; i + 16 <= bRef.Length; i += 16)
                {
                    fs.Position = BitConverter.ToInt64(bRef, i);
                    byte[] bRun = new byte[BitConverter.ToInt64(bRef, i + 8)];
                    msData.Write(bRun, 0, fs.Read(bRun, 0, bRun.Length));
                }
            }
            byte[] bData = msData.ToArray();
            string sHead = OneBytePerChar.GetString(bData, 0, Math.Min(bData.Length, 2048));
            if (!Regex.IsMatch(sHead, @"^[\x21-\x39\x3b-\x7e]+:") || sHead.IndexOf("content-type:", StringComparison.OrdinalIgnoreCase) < 0)
                return bData;
            msData.Position = 0;
            MimeKit.MimeMessage message = MimeKit.MimeMessage.Load(msData);
            foreach (MimeKit.MimePart part in message.Attachments.OfType<MimeKit.MimePart>())
            {
                MemoryStream msPart = new MemoryStream();
                part.Content.DecodeTo(msPart);
                SaveTmpAttachment(part.FileName ?? "", msPart.ToArray());
                sNames = string.IsNullOrEmpty(sNames) ? part.FileName : sNames + "," + part.FileName;
            }
            ClsData.CodePageValue = "65001";
            ClsData.sCharSet = "utf-8";
            return Encoding.UTF8.GetBytes(message.HtmlBody ?? message.TextBody ?? "");
        }

        // Stages an attachment as [app data]/<name><item guid> (for a Save As <name>, the name its EML gives it), listed
        // as the OST reader does under "ATTACH" (";"-separated paths, for the backend and Save As) and by name under
        // "ATTACH_INCLUDE" (the filter).
        internal static void SaveTmpAttachment(string sName, byte[] bData)
        {
            sName = sName.Substring(sName.LastIndexOfAny(new char[] { '\\', '/', ':' }) + 1);
            string sFile = Path.Combine(ClsData.sAppData, sName + (ReturnBoolean(ClsData.nSaveAsEmlMhtMsgHtmlTxtRtf) ? "" : ClsData.GlobalGuid));
            File.WriteAllBytes(sFile, bData);
            object oFiles = ClsData.REDEMPTION_OBJPARAM["ATTACH"], oNames = ClsData.REDEMPTION_OBJPARAM["ATTACH_INCLUDE"];
            ClsData.REDEMPTION_OBJPARAM["ATTACH"] = oFiles == null ? sFile : oFiles + ";" + sFile;
            ClsData.REDEMPTION_OBJPARAM["ATTACH_INCLUDE"] = oNames == null ? sName : oNames + "," + sName;
        }

        #endregion
    }
}
