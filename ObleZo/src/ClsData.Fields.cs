/*
 * Holds program-wide state as public static fields of the partial class ClsData, plus three
 * private helpers that each work on one parsed record. Each helper takes the record as a list of
 * column values (sSplitBody) and a Hashtable that maps column names to positions in that list
 * (HashColumnIndex). A name lookup gives an index, and the index gives the text.
 * AssignRecurrenceFrequency picks a SENSITIVITY value from a chain of candidate columns,
 * DecideCalNoEndDate scans date columns for one year value, and
 * GetContactCalendarDataFromAllColumns dumps every non-empty column to a trace file.
 */
namespace ObleZo
{
    using Microsoft.Exchange.WebServices.Data;
    using Microsoft.Isam.Esent.Interop;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using System.Web;
    using System.Windows.Forms;

    public partial class ClsData
    {
        /// <summary>
        /// Every field below is static, so its value lives for the whole process and is shared by
        /// all callers and threads with no locking here. A value set during one operation stays in
        /// place for the next unless some code resets it.
        /// </summary>
        public static bool bManyMoreRecords = false;
        public static int nPstSplitSize = 1;
        public static bool ispub = false;
        public static bool bKeyNotFound = false;
        public static bool CANCEL_OPERATION = false;
        public static bool MAPI_MAXI_MUM_LIMIT = false;
        public static bool DISK_IO_ERROR = false;
        public static bool b100MailsAllowedEDB = false;
        public static bool b100MailsAllowedOST = false;
        public static bool b100MailsAllowedPST = false;
        public static bool bOffice365AllowedFull = false;
        public static bool bLiveExchangeAllowedFull = false;
        public static bool bOSTOffice365AllowedFull = false;
        public static bool bOSTLiveExchangeAllowedFull = false;
        public static bool bPSTOffice365AllowedFull = false;
        public static bool bPSTLiveExchangeAllowedFull = false;
        public static bool bPSTAllowedFull = false;
        public static bool bPSTAllowedFullOST = false;
        public static bool bPSTAllowedFullOutlook = false;
        public static bool bProxyEnabled = false;
        public static bool bPstSplit = true;
        public static int MAX_DEMO_MAIL_CNT = 30;
        public static long nLimitMailCntTrailVersion = 0L;
        public static bool DEMO_APP_EXPORT_STOP = false;
        public static bool bStopMailLoadingClicked = false;
        public static int nExchange20032007 = 2003;
        public static int nexchangeversion = 0;
        public static bool DebugPrint = false;
        public static bool UnlockChilkat = false;
        public static bool B_CO_E_WRONGOSFORAPP = false;
        public static bool NewMailboxExport = false;
        public static bool bAddRootNodeToTreeOnlyOnce = false;
        public static long AUTONO = 0L;
        public static long MAILSAUTONO = 0L;
        public static long MAILSPSTAUTONO = 0L;
        public static int nSaveAsEmlMhtMsgHtmlTxtRtf = 0;
        public static string sEDBPath = "";
        public static string sSTMPath = "";
        public static string sAppData = "";
        public static string ApplicationStartupPath = "";
        public static string MailTrace = "mailtrace.txt";
        public static string sPSTFileName = "";
        public static string Mailboxname = "";
        public static string PrvMailboxname = "";
        public static string OutPSTFileName = "";
        public static string pubcalconttask = "";
        public static string AttachFilelist = "";
        /// <summary>
        /// This is the only private field in the list, but it is still static, so every use of
        /// ClsData inside the class shares the one value.
        /// </summary>
        private static string sFileName = string.Empty;
        public static string CodePageValue = string.Empty;
        public static string CodePageValue2 = string.Empty;
        public static string EMLFILENAME = string.Empty;
        public static string MHTFILENAME = string.Empty;
        public static string SaveAsEmlMhtMsgConCal = string.Empty;
        public static string SaveAsEmlMhtMsgConCalType = string.Empty;
        public static string CalDataSubject = string.Empty;
        public static string sUserName = string.Empty;
        /// <summary>
        /// These fixed message-class texts sit in fields that are public and not readonly, so any
        /// code may overwrite them for the whole process.
        /// </summary>
        public static string ndr = "REPORT.IPM.Note.NDR";
        public static string ruleMessage = "IPM.Rule.Message";
        public static string rules = "IPM.Note.Rules";
        public static string ruleExtd = "IPM.ExtendedRule.Message";
        public static string rpt = "REPORT.REPORT.IPM.NOTE";
        public static string IpmConfig = "IPM.CONFIGURATION";
        public static string IpmSch = "IPM.SchedulePlus.ExpansionData";
        public static string Ipmuser = "IPM.Microsoft.OOF.UserOofSettings";
        public static string Ipmlog = "IPM.Microsoft.OOF.Log";
        /// <summary>
        /// Unlike the entries above, this text ends in a dot, so it has the shape of a prefix for a
        /// family of classes rather than one exact class name.
        /// </summary>
        public static string ImpPartialMicro = "IPM.Microsoft.";
        public static string sEmbeddedAttachments = string.Empty;
        public static int IncludeExclude = 0;
        public static bool IncludeExcludeSelected = false;
        public static bool IncludeExcludeBeforeCheck = false;
        public static bool IncludeExcludeAfterCheck = false;
        public static bool IncludeExcludeSubjCheck = false;
        public static bool IncludeExcludeAttachCheck = false;
        public static string IncludeExcludeSubject = string.Empty;
        public static string IncludeExcludeAttachments = string.Empty;
        public static string IncludeExcludeBody = string.Empty;
        public static int Office365LiveExchange = 0;
        public static bool bTcpConnected = false;
        public static bool bConnectionVerified = false;
        public static string GlobalGuid = string.Empty;
        public static int nTcpRetry = 0;
        public static long TOTAL_MAILS_EXPORTED = 0L;
        public static long TOTAL_MAILS_EXPORTED_FOLDERWISE = 0L;
        public static bool OFFICE365_THREAD = true;
        public static int TCP_MAIL_VERIFY_FRAME = 20;
        public static string TcpServerMsgPST = "";
        public static string TcpServerMsgCnt = "";
        public static string MailFolderPath = string.Empty;
        public static string REDEMPTION_PST_EXE_NAME = string.Empty;
        public static bool TreeItemSelected = false;
        public static bool FormChooseDBClose = false;
        public static bool FileOpenErrorOST = false;
        public static bool DisplayVCPlusRedistMsg = false;
        public static bool RECEIVETHREAD = false;
        public static bool RECEIVETHREADCLOSE = false;
        public static bool REPORT_HEADER = false;
        public static bool ONLY_USER_FOLDER_DISPLAY = true;
        public static bool DEBUG_APPLICATION = false;
        public static string OFFICE365_USER_NAME = string.Empty;
        public static string OFFICE365_DOMAIN_PSD = string.Empty;
        public static string sOffice365ErrorDesc = string.Empty;
        /// <summary>
        /// Built once, when ClsData is first touched. The one ExchangeService object, with whatever
        /// credentials and URL callers set on it, is then reused by every later caller until
        /// another object is assigned to the field.
        /// </summary>
        public static ExchangeService OFFICE365_SERVICE = new ExchangeService();
        public static Mailbox OFFICE365_GPMAILBOX = null;
        public static string OFFICE365_LIVEEXCHANGE = string.Empty;
        public static string OFFICE365_EXCH_VER = string.Empty;
        public static string OFFICE365_EXCH_DOMAIN = string.Empty;
        public static string OFFICE365_LISTING_METHOD = string.Empty;
        public static bool ExtraMessageTest = false;
        /// <summary>
        /// The collections are created eagerly, so they are never null at startup. Entries build up
        /// across operations until some code clears them.
        /// </summary>
        public static List<string> LST_365_EXCH_MAILBOX = new List<string>();
        public static string PSTEXEID = string.Empty;
        public static string SocketNewData = string.Empty;
        public static string sColNameForEndBy = string.Empty;
        public static bool PSTEXE_DEBUG_APPLICATION = false;
        public static string TCP_FILE_NAME_SEQUENCE = string.Empty;
        public static long TCP_FILE_INDX_SEQUENCE = 0L;
        public static string HTMLCharSet = string.Empty;
        public static string sCharSet = string.Empty;
        public static string sCharSet2 = string.Empty;
        public static StringBuilder sMultipleMailboxes = new StringBuilder();
        public static Hashtable MultipleMailboxes365Hash = new Hashtable();
        public static bool TREE_FIRSTLEVEL_FLD_VISIBLE = false;
        /// <summary>
        /// dtEsobleZo and dtEsobleZoPST are separate DataTable objects that carry the same table
        /// name, ESOBLEZO. They hold distinct rows even though their names match.
        /// </summary>
        public static DataTable dtEsedbTree = new DataTable("ESEDBTREE");
        public static DataTable dtEsobleZo = new DataTable("ESOBLEZO");
        public static DataTable dtEsobleZoPST = new DataTable("ESOBLEZO");
        public static DataSet dataSetTree = new DataSet();
        public static List<string> ListofFiles = new List<string>();
        public static List<string> LstOnlyTables = new List<string>();
        public static List<string> LstSpecialCharaters = new List<string>();
        /// <summary>
        /// Dictionary and Hashtable both throw an ArgumentException when Add is given a key that is
        /// already present, while assigning through the indexer overwrites the earlier entry.
        /// </summary>
        public static Dictionary<string, List<string>> tblDictionary = new Dictionary<string, List<string>>();
        public static Dictionary<string, string> dtPSTFolders = new Dictionary<string, string>();
        public static Dictionary<string, Hashtable> TREE_DICTIONARY = new Dictionary<string, Hashtable>();
        public static Hashtable HashListOfTables = new Hashtable();
        public static Hashtable HashWriteDetails = new Hashtable();
        public static string HTMLCODEPAGE = "";
        public static Hashtable REDEMPTION_OBJPARAM = new Hashtable();
        public static Hashtable MailboxNames = new Hashtable();
        public static Hashtable TreeMailboxNames = new Hashtable();
        public static Hashtable HashPSTFolders = new Hashtable();
        public static Hashtable HASH_ONLY_TREE_PARENT = new Hashtable();
        public static Hashtable HASH_FIRSTLEVELFLD = new Hashtable();
        public static Hashtable HASH_EXCLUDEFLD = new Hashtable();
        public static Hashtable HASH_TREE_UNCHECK_SUBFOLDERS_EXCLUDE_LIST = new Hashtable();
        public static string APPLICATION_TYPE = string.Empty;
        /// <summary>
        /// This is a value type: copying it copies every field, so editing a copy leaves the
        /// original unchanged. A default instance has null strings and DateTime.MinValue for TDate.
        /// </summary>
        public struct MAIL_PARAMETERS
        {
            public string To;
            public string subject;
            public string cc;
            public string From;
            public string ReceivedByName;
            public string SenderName;
            public string SentOnBehalfOfName;
            public string MbName;
            public string SenderEmailAddress;
            public DateTime TDate;
        }

        /// <summary>
        /// Every member is a string, the task start and end dates included, so the date format
        /// depends entirely on whoever fills them. A default instance has every field null.
        /// </summary>
        public struct ContactDetails
        {
            public string FirstName;
            public string LastName;
            public string HomePhone;
            public string MobilePhone;
            public string HomeAddress;
            public string EMailAddress;
            public string BusinessPhone;
            public string BusinessFax;
            public string BusinessAddress;
            public string TaskSDate;
            public string TaskEDate;
        }
        /// <summary>
        /// Three fixed lookup arrays of short strings. Because they are public static arrays, any
        /// code can replace an element, and the change affects every user.
        /// </summary>
        public static string[] SpecialCahr2013Subj = new string[] { "EXM-", "EXM", "EXM\x0002", "EXM\x0010", "M\x0010", "M\0", "M\b", "M\n", "M\t", "M\r", "M=", "M.", "M\x001d", "M\x001c", "M\x001f", "M\x0002", "M\a", "M\v", "M\f", "M;", "M:", "M\x0006", "M@", "M*", "M%", "M+", "M'", "M\x0017", "M)", "M(", "M!", "M^", "M&", "M|", "M,", "M<", "M>", "M?", "M/", "M\\", "M\x0006", "M@", "M*", "M%", "M+", "M\x0012", "M\x0004", "MM", "M\x000e", "M\x0018", "M\x0006", "M\x0005", "M\x0003", "M\x000f", "M\x0015", "M\x0015", "M#", "´M", "M$", "M\x001a", "M\x001b", "M\x0019", "M\x0016", "M\x0011", "M\x0014", "M\"", "M\x0013", "M\x0019", "M\x0017", "M\a", "M0", "M\x001e", "HH", "M1", "M2", "M3", "M4", "M5", "M6", "M7", "M8", "M9", "HHM", "¿", "\x0001MN", "\x0001M" };
        public static string[] SpecialCahr2013 = new string[] { "HH", "¿", "M\x0010", "M\0", "M\b", "M\n", "M\t", "M\r", "M=", "M.", "M\x001d", "M\x001c", "M\x001f", "M\x0002", "M\a", "M\v", "M\f", "M;", "M:", "M\x0006", "M@", "M*", "M%", "M+", "M'", "M\x0017", "M)", "M(", "M!", "M^", "M&", "M|", "M,", "M<", "M>", "M?", "M/", "M\\", "M\x0006", "M@", "M*", "M%", "M+", "M\x0012", "M ", "M\x0004", "MM", "M\x000e", "M\x0018", "M\x0006", "M\x0005", "M\x0003", "M\x000f", "M\x0015", "M\x0015", "M#", "´M", "M$", "M\x001a", "M\x001b", "M\x0019", "M\x0016", "M\x0011", "M\x0014", "M\"", "M\x0013", "M\x0019", "M\x0017", "M\a", "M0", "M\x001e", "\x0001M" };
        public static string[] SpecialCahr2013New = new string[] { "M\x0010", "M\0", "M\b", "M\n", "M\t", "M\r", "M=", "M.", "M\x001d", "M\x001c", "M\x001f", "M\x0002", "M\a", "M\v", "M\f", "M;", "M:", "M\x0006", "M@", "M*", "M%", "M+", "M'", "M\x0017", "M)", "M(", "M!", "M^", "M&", "M|", "M,", "M<", "M>", "M?", "M/", "M\\", "M\x0006", "M@", "M*", "M%", "M+", "M\x0012", "M\x0004", "MM", "M\x000e", "M\x0018", "M\x0006", "M\x0005", "M\x0003", "M\x000f", "M\x0015", "M\x0015", "M#", "´M", "M$", "M\x001a", "M\x001b", "M\x0019", "M\x0016", "M\x0011", "M\x0014", "M\"", "M\x0013", "M\x0019", "M\x0017", "M\a", "M0", "M\x001e", "\x0001M" };

        /// <summary>
        /// Fills sSensitivity from the first of six candidate columns that yields an acceptable
        /// value. Each step reads only while sSensitivity is empty. After each read, if
        /// HashConCalTask holds a SENSITIVITY entry whose integer value is 0 or above 6, that entry
        /// is removed and sSensitivity is cleared, so the next column gets its turn. Example: a
        /// first candidate giving 9 is dropped; a second giving 2 is kept, and every later read is
        /// skipped.
        /// </summary>
        private static void AssignRecurrenceFrequency(ref Hashtable HashConCalTask, ref Hashtable HashColumnIndex, ref List<string> sSplitBody, ref string sSensitivity)
        {
            // Any exception, such as an entry that int.Parse cannot read, ends the method
            // silently. Entries already removed stay removed, and sSensitivity keeps its last
            // value.
            try
            {
                if (string.IsNullOrEmpty(sSensitivity))
                {
                    sSensitivity = Util.AssignArrayValue(ref sSplitBody, ref HashColumnIndex, "l8042", ref HashConCalTask, "SENSITIVITY", false, false);
                }
                // The accepted range is 1 through 6: zero and anything above 6 drop the entry. A
                // negative value passes this test and is kept. The check also runs on an entry
                // present before the call.
                if (HashConCalTask.ContainsKey("SENSITIVITY") && ((HashConCalTask.ContainsKey("SENSITIVITY") && (int.Parse(Util.ConvertToType("Int32", HashConCalTask["SENSITIVITY"].ToString())) > 6)) || (int.Parse(Util.ConvertToType("Int32", HashConCalTask["SENSITIVITY"].ToString())) == 0)))
                {
                    HashConCalTask.Remove("SENSITIVITY");
                    sSensitivity = "";
                }
                // Runs only if the previous candidate was absent or rejected, so the first
                // accepted column wins.
                if (string.IsNullOrEmpty(sSensitivity))
                {
                    sSensitivity = Util.AssignArrayValue(ref sSplitBody, ref HashColumnIndex, "l8043", ref HashConCalTask, "SENSITIVITY", false, false);
                }
                if (HashConCalTask.ContainsKey("SENSITIVITY") && ((HashConCalTask.ContainsKey("SENSITIVITY") && (int.Parse(Util.ConvertToType("Int32", HashConCalTask["SENSITIVITY"].ToString())) > 6)) || (int.Parse(Util.ConvertToType("Int32", HashConCalTask["SENSITIVITY"].ToString())) == 0)))
                {
                    HashConCalTask.Remove("SENSITIVITY");
                    sSensitivity = "";
                }
                if (string.IsNullOrEmpty(sSensitivity))
                {
                    sSensitivity = Util.AssignArrayValue(ref sSplitBody, ref HashColumnIndex, "l81c1", ref HashConCalTask, "SENSITIVITY", false, false);
                }
                if (HashConCalTask.ContainsKey("SENSITIVITY") && ((HashConCalTask.ContainsKey("SENSITIVITY") && (int.Parse(Util.ConvertToType("Int32", HashConCalTask["SENSITIVITY"].ToString())) > 6)) || (int.Parse(Util.ConvertToType("Int32", HashConCalTask["SENSITIVITY"].ToString())) == 0)))
                {
                    HashConCalTask.Remove("SENSITIVITY");
                    sSensitivity = "";
                }
                if (string.IsNullOrEmpty(sSensitivity))
                {
                    sSensitivity = Util.AssignArrayValue(ref sSplitBody, ref HashColumnIndex, "l81e8", ref HashConCalTask, "SENSITIVITY", false, false);
                }
                if (HashConCalTask.ContainsKey("SENSITIVITY") && ((HashConCalTask.ContainsKey("SENSITIVITY") && (int.Parse(Util.ConvertToType("Int32", HashConCalTask["SENSITIVITY"].ToString())) > 6)) || (int.Parse(Util.ConvertToType("Int32", HashConCalTask["SENSITIVITY"].ToString())) == 0)))
                {
                    HashConCalTask.Remove("SENSITIVITY");
                    sSensitivity = "";
                }
                if (string.IsNullOrEmpty(sSensitivity))
                {
                    sSensitivity = Util.AssignArrayValue(ref sSplitBody, ref HashColumnIndex, "l81ff", ref HashConCalTask, "SENSITIVITY", false, false);
                }
                if (HashConCalTask.ContainsKey("SENSITIVITY") && ((HashConCalTask.ContainsKey("SENSITIVITY") && (int.Parse(Util.ConvertToType("Int32", HashConCalTask["SENSITIVITY"].ToString())) > 6)) || (int.Parse(Util.ConvertToType("Int32", HashConCalTask["SENSITIVITY"].ToString())) == 0)))
                {
                    HashConCalTask.Remove("SENSITIVITY");
                    sSensitivity = "";
                }
                // This is the last candidate. If it is rejected too, sSensitivity ends empty and
                // HashConCalTask has no SENSITIVITY entry.
                if (string.IsNullOrEmpty(sSensitivity))
                {
                    sSensitivity = Util.AssignArrayValue(ref sSplitBody, ref HashColumnIndex, "l8200", ref HashConCalTask, "SENSITIVITY", false, false);
                }
                if (HashConCalTask.ContainsKey("SENSITIVITY") && ((HashConCalTask.ContainsKey("SENSITIVITY") && (int.Parse(Util.ConvertToType("Int32", HashConCalTask["SENSITIVITY"].ToString())) > 6)) || (int.Parse(Util.ConvertToType("Int32", HashConCalTask["SENSITIVITY"].ToString())) == 0)))
                {
                    HashConCalTask.Remove("SENSITIVITY");
                    sSensitivity = "";
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true as soon as one of the listed date columns holds a number whose converted
        /// year text contains 4500. Returns false if none does, or if any error is thrown.
        /// </summary>
        private static bool DecideCalNoEndDate(Hashtable HashColumnIndex, List<string> sSplitBody)
        {
            string[] dateColumns = new string[] { 
                "t8177", "t8196", "t817a", "t81ba", "t81bb", "t81c9", "t8040", "t8041"
             };
            bool noEndDate = false;
            try
            {
                // After the reversal the scan starts at t8041 and ends at t8177. Because the loop
                // stops at the first match, this order changes only how much work is done, not the
                // result.
                Array.Reverse(dateColumns);
                long dateValue = 0L;
                string yearValue = string.Empty;
                foreach (string columnName in dateColumns)
                {
                    if (HashColumnIndex.ContainsKey(columnName))
                    {
                        string indexText = HashColumnIndex[columnName].ToString();
                        if (!string.IsNullOrEmpty(indexText))
                        {
                            // The stored index may be an int or numeric text, and Convert.ToInt32
                            // accepts either. Text that is not a number throws, the outer catch
                            // absorbs it, and the method returns false.
                            int index = Convert.ToInt32(indexText);
                            // Skips indices past the end of the record, so short rows are passed
                            // over rather than throwing. A negative index would throw and end the
                            // scan with false.
                            if ((sSplitBody.Count > index) && !string.IsNullOrEmpty(sSplitBody[index]))
                            {
                                string s = sSplitBody[index];
                                // Only text that parses as a 64-bit integer reaches the year
                                // conversion. Re-printing dateValue drops leading zeros and a plus
                                // sign, so 007 is passed on as 7.
                                if (long.TryParse(s, out dateValue) && Util.IsDigitsOnly(dateValue.ToString()))
                                {
                                    yearValue = Util.ConvertCalendarDateGetYearValue(dateValue.ToString(), "");
                                    if (yearValue.Contains("4500"))
                                    {
                                        noEndDate = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return noEndDate;
        }

        /// <summary>
        /// Writes a diagnostic dump of one record to data.txt: one line per non-empty column, then
        /// a separator line. Column names are found by reverse lookup, comparing the text of each
        /// HashColumnIndex value with the current position, so a stored int 3 and a stored string 3
        /// both match position 3. A position with no entry gets an empty name. Exceptions outside
        /// the date conversion reach the caller.
        /// </summary>
        private static void GetContactCalendarDataFromAllColumns(Hashtable HashColumnIndex, List<string> sSplitBody)
        {
            int columnIndex = -1;
            foreach (string value in sSplitBody)
            {
                string columnName = "";
                // Incremented before the empty check, so columnIndex equals the element's position
                // even when empty values are skipped.
                columnIndex++;
                if (!string.IsNullOrEmpty(value))
                {
                    // This is a linear scan of the whole table for each non-empty value, so n
                    // columns and m entries cost up to n times m comparisons. If two names map to
                    // the same position, the one the Hashtable enumerates first is used.
                    foreach (DictionaryEntry entry in HashColumnIndex)
                    {
                        if (entry.Value.ToString() == columnIndex.ToString())
                        {
                            columnName = entry.Key.ToString();
                            break;
                        }
                    }
                    string chineseText = "";
                    long dateValue = 0L;
                    string dateText = "";
                    // A name containing a lowercase t anywhere, not only at the start, takes the
                    // date branch. An unnamed column, with an empty name, never does.
                    if (columnName.Contains("t"))
                    {
                        try
                        {
                            // Convert.ToInt64 throws on text that is not numeric or is out of
                            // range. The catch blanks dateText, and nothing is written for that
                            // column.
                            dateValue = Convert.ToInt64(value);
                            if (Util.IsDigitsOnly(dateValue.ToString()))
                            {
                                dateText = Util.ConvertCalendarDate(dateValue.ToString(), "");
                                Util.WriteTraceNoDate(columnName + " - " + value + " - " + dateText, "data.txt", true);
                            }
                        }
                        catch
                        {
                            dateText = "";
                        }
                        // Date columns stop here, so each produces at most the one trace line
                        // above and never the #COL# line below.
                        continue;
                    }
                    // Each value outside the date branch is passed through the Chinese conversion
                    // helper, and the helper's output is logged next to the raw value.
                    Util.MustConvertChinese(value, ref chineseText, true);
                    Util.WriteTraceNoDate(string.Concat(new object[] { "#COL#", columnName, "#VAL#", value, "#CHI#", chineseText, "#DAT", dateText }), "data.txt", true);
                }
            }
            // Written once per call, even when every value was empty, so each record's block in
            // data.txt ends with this line.
            Util.WriteTraceNoDate("****************************************************************************************", "data.txt", true);
        }
    }
}
