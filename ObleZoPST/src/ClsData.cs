using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Exchange.WebServices.Data;
using System.Collections.Concurrent;


namespace ObleZo
{
    /// <summary>
    /// Nearly all state lives in public static fields, so every method here and every caller share
    /// one set of export state. The instance constructor does nothing, and IsOperCancel only reads
    /// the static CANCEL_OPERATION flag. The methods hand COM folder references to one another by
    /// ref and through these fields, so whichever method last assigned objFolderPST or objInFolders
    /// owns them until a Util release call nulls them.
    /// </summary>
    public class ClsData
    {
        #region Variables Declaration

        #region Private variables References

        /// <summary>
        /// Lock object for the shared queue.
        /// </summary>
        private static readonly object QueueLock = new object();

        // attachment is added by value
        private const int ATTACH_BY_VALUE = 1;

        // msg file created from a template
        private const int MSG_FILE_FORMAT_TEMPLATE = 2;

        // unicode pst store
        private const int PST_FORMAT_UNICODE = 2;

        // open folder with the best access
        private const int MAPI_BEST_ACCESS = 16;

        /// <summary>
        /// A plain field bag for a contact's names, phone numbers, addresses and two task dates.
        /// Every member is a public string, and no member validates or parses its text.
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
            /// <summary>
            /// The task start and end dates are kept as text, not as DateTime, so any parsing is
            /// left to the code that reads them.
            /// </summary>
            public string TaskSDate;
            public string TaskEDate;

        }

        /// <summary>
        /// A field bag for the header values of one mail: recipients, subject, sender names,
        /// mailbox name and a date. TDate is the only member that is not a string.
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
            /// <summary>
            /// The only DateTime member. Until it is assigned, it holds DateTime.MinValue, the
            /// default for a struct field.
            /// </summary>
            public DateTime TDate;
        }

        #endregion

        #region Public Variables

        // flag to notify wether to skip reading more record
        // because 0 has been put in MAX_RECORD_DISPAY
        public static bool bManyMoreRecords = false;

        // softwares running in pub
        public static bool ispub = false;

        // key not found error from dll
        public static bool bKeyNotFound = false;

        #endregion

        #region Public Static variables

        /// <summary>
        /// Set by a cancel.opr marker, by the END message, by GetFoldersView when it sees a cancel,
        /// and by the wrong-OS check in the MSG and PST creation methods. It is cleared by
        /// start.opr and by a NEW message. While it is true, EnumerateAndWriteToPST does not start
        /// writing, and GetFoldersView stops its record loop.
        /// </summary>
        public static bool CANCEL_OPERATION = false;

        // Chilkat errored out
        public static bool CHILKAT_NET_ERROR = false;

        // Item size exceeds the allocated limit of 53 megabytes.
        public static bool MAPI_MAXI_MUM_LIMIT = false;

        // Error Writing in Disk
        public static bool DISK_IO_ERROR = false;

        // bool to trucate the number of output to 50
        public static bool b100MailsAllowed = false;

        // For demo application Export stop alone
        // If mails count is 50 for every .pst file
        public static bool DEMO_APP_EXPORT_STOP = false;

        // Flag to splitting of .pst files
        public static bool bPstSplit = true;

        // Flag to port patch
        public static bool DebugPrint = false;
        /// <summary>
        /// This is set after the first successful mht.UnlockComponent, so later
        /// ChilkatOutlookEmbeddedData calls skip the unlock. Nothing in this class sets it back to
        /// false, so it stays true for the rest of the process.
        /// </summary>
        public static bool UnlockChilkat = false;

        // Office version mismatch error flags
        public static bool B_CO_E_WRONGOSFORAPP = false;

        // Flag to signal new mailbox in queue
        public static bool NewMailboxExport = false;

        // Flag to Evaluate the Mailboxnames / Root node of Tree vew MailNodes Check
        public static bool bAddRootNodeToTreeOnlyOnce = false;


        public static bool IncludeExcludeSelected = false;
        public static bool IncludeExcludeBeforeCheck = false;
        public static bool IncludeExcludeAfterCheck = false;
        public static bool IncludeExcludeSubjCheck = false;


        // Thread to delete Old records from PST File and Write the New Records to PST File
        // TO avoid memory Lead in TCP
        public static bool Thread_EnumerateAndWriteToPST = false;


        // Flag for Printf messages
        public static bool DEBUG_APPLICATION = false;

        // Max ESEDB Table record display limit for Hashtable
        public static int MAX_RECORD_DISPAY = 100000;

        // For Splitting the PST files
        // if the PST files exceeds certain GB
        // Limit is variable and decided by user
        public static int nPstSplitSize = 1;

        // Maximum limit Demo .pst file export
        public static int MAX_DEMO_MAIL_CNT = 30;

		public static int nExchange20032007 = 2003;
		public static int nexchangeversion = 0;
        public static long AUTONO = 0;
		public static long MAILSAUTONO = 0;
		public static long MAILSPSTAUTONO = 0;

        // count of the records written since the last pst size check
        public static long RecordCountVal;
		#endregion

		#region Integer based random variables

		/// <summary>
		/// Util.ReturnBoolean reads this value in ChilkatOutlookEmbeddedData to decide whether the
		/// staged attachment files are written into the rebuilt eml.
		/// </summary>
		public static int nSaveAsEmlMhtMsgHtmlTxtRtf = 0;

		// For inclusion / exclusion of folders
		public static int IncludeExclude = 0;
        public static int Office365LiveExchange = 0;

		// count for TCP message retry 
		// when a socket is stuck in message send and receive between
		// C# Application and .net oblezo.exe
		public static int nTcpRetry = 0;

		#endregion


		#region String Based Data holders and Folder paths

		public static string sEDBPath = "";
		public static string sSTMPath = "";

        /// <summary>
        /// EnumerateAndWriteToPST sets this on every call from Util.GetAppDataPath. The DAT and
        /// INFO folders are derived from it, and WriteMailDataToPST builds its temporary html, eml,
        /// mht and rtf file names inside it.
        /// </summary>
        public static string sAppData = "";


        // Temp File Name special for TCP Socket Server and client
        public static string TCP_FILE_NAME_SEQUENCE = "";

        /// <summary>
        /// This is refreshed at the start of each EnumerateAndWriteToPST call. CreatePSTStore and
        /// VerifyOutlookRedemptionVersion fall back to it when a PST location is only a drive, and
        /// WriteMailDataToPST looks for edbconv.exe in it.
        /// </summary>
        public static string ApplicationStartupPath = "";

        // Trace file name
        public static string MailTrace = "mailtrace.txt";

        public static string sPSTFileName = "";
        /// <summary>
        /// This is the last mailbox that AssignAndCreatePSTfile accepted. When GetFoldersView
        /// splits a PST, it passes this name to CreatePSTStore and CreatePSTFolderHierarchy, so the
        /// new store and its folders are built for the same mailbox.
        /// </summary>
        public static string Mailboxname = "";
        /// <summary>
        /// This is the mailbox that the open store or server connection belongs to. Comparing it
        /// with the incoming name decides whether a new PST is created or a new mailbox is
        /// connected. NEW, END and cancel empty it, so the next item always counts as a change of
        /// mailbox.
        /// </summary>
        public static string PrvMailboxname = "";
        /// <summary>
        /// This is the folder path whose PST folder is now held in objFolderPST.
        /// ReadAndSetFolderDetails compares it when a record carries NEWFOLDER. Clearing it means
        /// the next NEWFOLDER record for any path drops the held folder and rebuilds the hierarchy.
        /// </summary>
        public static string PrvMailboxFolderPath = "";

        /// <summary>
        /// This is the full path of the PST now being written. AssignAndCreatePSTfile sets it when
        /// a store is opened, and GetFoldersView sets it when a split moves to a new file.
        /// </summary>
        public static string OutPSTFileName = "";
        /// <summary>
        /// This is the last PST name sent to the client in a PSTNAME message. When OutPSTFileName
        /// differs from it, or it is empty, EnumerateAndWriteToPST sends the new name and copies it
        /// here.
        /// </summary>
        public static string OutPSTPrvFileName = "";

        // path of the pst file in use
        public static string PstFilepath;

        public static string sListOfTables;

        public static string pubcalconttask = "";

        public static DateTime IncludeExcludeBeforeDate;
        public static DateTime IncludeExcludeAfterDate;

        public static string ndr = "REPORT.IPM.Note.NDR";
        public static string ruleMessage = "IPM.Rule.Message";
        public static string rules = "IPM.Note.Rules";
        public static string ruleExtd = "IPM.ExtendedRule.Message";
        public static string rpt = "REPORT.REPORT.IPM.NOTE";

        public static string IpmConfig = "IPM.CONFIGURATION";
        public static string IpmSch = "IPM.SchedulePlus.ExpansionData";
        public static string Ipmuser = "IPM.Microsoft.OOF.UserOofSettings";
        public static string Ipmlog = "IPM.Microsoft.OOF.Log";
        public static string ImpPartialMicro = "IPM.Microsoft.";

        public static string sUserName = string.Empty;
        public static string sEmbeddedAttachments = string.Empty;
        /// <summary>
        /// This holds the charset from the current record's CHARSET1 key. GetFoldersView clears it
        /// once per folder run, and ReassignCharsetForChilkat compares it with the charset Chilkat
        /// parsed to decide whether to rebuild the email.
        /// </summary>
        public static string sCharSet = string.Empty;
        public static string sCharSet2 = string.Empty;
        /// <summary>
        /// WriteMailDataToPST sets this to the record's GUID. The temporary body file in sAppData
        /// and its .html, .eml, .mht and .rtf companions are all named after it.
        /// </summary>
        private static string sFileName = string.Empty;
        /// <summary>
        /// This holds the code page from the record's CODEPAGE1 key. GetFoldersView clears it at
        /// the start of each folder run, together with sCharSet.
        /// </summary>
        public static string CodePageValue = string.Empty;
        public static string CodePageValue2 = string.Empty;
        /// <summary>
        /// This is the charset that ChilkatOutlookEmbeddedData gives to the rebuilt Chilkat email
        /// and uses to encode MIME text into bytes. It comes from the record's HTMLCHARSET, or, for
        /// RTF bodies, from the HTML that edbconv.exe produced.
        /// </summary>
        public static string HtmlCharset = string.Empty;
        /// <summary>
        /// These hold the paths of the last eml and mht written by ChilkatOutlookEmbeddedData. The
        /// mht path is the eml path with ".eml" replaced by ".mht".
        /// </summary>
        public static string EMLFILENAME = string.Empty;
        public static string MHTFILENAME = string.Empty;

        public static string SaveAsEmlMhtMsgConCal = string.Empty;
        public static string SaveAsEmlMhtMsgConCalType = string.Empty;
        public static string CalDataSubject = string.Empty;

        public static string IncludeExcludeSubject = string.Empty;

        //holds guid for http sock write with query & msg
        public static string GlobalGuid = string.Empty;

        /// <summary>
        /// This is the DAT staging folder, where the client drops one record file per item.
        /// GetFoldersView reads each record and deletes it once handled, and EnumerateAndWriteToPST
        /// creates the folder when it does not exist.
        /// </summary>
        public static string MailFolderPath = string.Empty;
        /// <summary>
        /// This is the INFO folder with the control markers: cancel.opr, start.opr, closefile.txt,
        /// and the .client and .server pairs named after the close-file name.
        /// </summary>
        public static string MailFolderInfoPath = string.Empty;

        /// <summary>
        /// ExchangeConnect copies the saved login values into these fields before it starts its
        /// worker thread, and ConnectOffice365 reads them on that thread.
        /// </summary>
        public static string OFFICE365_USER_NAME = string.Empty;
        public static string OFFICE365_USER_PSD = string.Empty;
        public static string OFFICE365_EXCH_VER = string.Empty;
        /// <summary>
        /// This holds the domain after Util.VerifyDomainName. ConnectOffice365 passes it to the
        /// connect call and to ListMailboxesNew.
        /// </summary>
        public static string OFFICE365_EXCH_DOMAIN = string.Empty;
        /// <summary>
        /// This holds the error text of the last connect, listing or mailbox call; empty means
        /// success. EnumerateAndWriteToPST reads it to choose the target and to decide whether to
        /// export at all.
        /// </summary>
        public static string sOffice365ErrorDesc = string.Empty;
        /// <summary>
        /// This holds the target tag: 365FROMCLIENT, LIVEFROMCLIENT or PSTFROMCLIENT.
        /// ConnectOffice365 tests it to choose the bool passed to ListMailboxesNew.
        /// </summary>
        public static string OFFICE365_LIVEEXCHANGE = string.Empty;
		/// <summary>
		/// This is the handshake flag between ExchangeConnect and its worker thread. It is false
		/// while the connect runs and true once ConnectOffice365 has finished, whether the connect
		/// succeeded or not.
		/// </summary>
		public static bool OFFICE365_THREAD = true;
        /// <summary>
        /// This is read from ListMethod.dat on each connect. The value "2" selects
        /// Office365.ListMailboxes; any other value, including an empty one, selects
        /// ListMailboxesNew.
        /// </summary>
        public static string OFFICE365_LISTING_METHOD = string.Empty;
        #endregion

        #region General Variables
        /// <summary>
        /// It is cleared at each connect and at each change of server mailbox, so it never keeps
        /// entries from a previous mailbox.
        /// </summary>
        public static Hashtable OFFICE365_FolderHash = new Hashtable();
        #endregion
        #region Exchange Service object
        /// <summary>
        /// This is the EWS service shared by all uploads. Every server EmailMessage, Contact,
        /// ContactGroup, Appointment and Task in GetFoldersView is built against it.
        /// ConnectOffice365 sets it to null before connecting and gets the new one back by ref.
        /// </summary>
        public static ExchangeService OFFICE365_SERVICE = new ExchangeService();
        /// <summary>
        /// This is the mailbox chosen by Office365.ConnectMailbox. It is reset to null before each
        /// connect to the server.
        /// </summary>
        public static Mailbox OFFICE365_GPMAILBOX = null;
        /// <summary>
        /// This is the mailbox list from the last successful connect. ExchangeConnect clears it
        /// first, and ConnectOffice365 replaces it with the result of the chosen listing call.
        /// </summary>
        public static List<string> LST_365_EXCH_MAILBOX = new List<string>();
        #endregion

        #region Variables for Sending Query / Response / Messages
        public static StringBuilder sMultipleMailboxes = new StringBuilder();
		#endregion

		#region DataTables

		public static DataTable dtEsedbTree = new DataTable("ESEDBTREE");

        /// <summary>
        /// dtEsobleZo and dtEsobleZoPST carry the same table name, ESOBLEZO, but they are separate
        /// DataTable objects.
        /// </summary>
        public static DataTable dtEsobleZo = new DataTable("ESOBLEZO");

        public static DataTable dtEsobleZoPST = new DataTable("ESOBLEZO");

        public static System.Data.DataSet dataSetTree = new System.Data.DataSet();

        #endregion

        #region List of input file format supporting
        public static List<string> ListofFiles = new List<string>();
        public static List<string> LstOnlyTables = new List<string>();
        /// <summary>
        /// AssignMailContactCalProperties passes this list to Util.ReplaceString to strip entries
        /// from the subject and from the sender and recipient addresses of server mail.
        /// </summary>
        public static List<string> LstSpecialCharaters = new List<string>();
        public static Dictionary<string, List<string>> tblDictionary
            = new Dictionary<string, List<string>>();
        public static Dictionary<string, string> dtPSTFolders = new Dictionary<string, string>();
        public static Dictionary<string, Hashtable> TREE_DICTIONARY
            = new Dictionary<string, Hashtable>();
        #endregion

        #region HashTables
        public static Hashtable HashListOfTables = new Hashtable();

        // For writing Data in PST Files
        public static Hashtable HashWriteDetails = new Hashtable();
        /// <summary>
        /// This is the key-value record of the item being processed, loaded from one DAT file by
        /// Util.ReadHashtableFromFile. Keys read here include REDEMPFILE, REDEMPGUID, DATERECEIVED,
        /// DATESENT, TYPE, FOLDPATH, COMPLETEPATH, FOLDTYPE, SUBJECT, SPLITSIZE, REDMOBJTYPE,
        /// ATTACH and DOMAINMAIL. GetFoldersView clears it before each record, and
        /// WriteMailDataToPST clears it again through its HashConCalTask parameter.
        /// </summary>
        public static Hashtable REDEMPTION_OBJPARAM = new Hashtable();

        // For holding Mailbox root entries of __nsi_mailbox_root
        public static Hashtable MailboxNames = new Hashtable();

        // For holding Mailbox root entries of __nsi_multi_mailbox_root
        public static Hashtable TreeMailboxNames = new Hashtable();

        // For Holding PST Folders in Hashtable
        public static Hashtable HashPSTFolders = new Hashtable();
        #endregion

        #region Redemption Param
        public static Hashtable HASH_ONLY_TREE_PARENT = new Hashtable();
        public static Hashtable HASH_FIRSTLEVELFLD = new Hashtable();
        public static Hashtable HASH_EXCLUDEFLD = new Hashtable();
        /// <summary>
        /// This is the set of "\\a\b" folder paths already created in the current store. NEW, END
        /// and a PST split clear it, because the paths belong to one store only.
        /// </summary>
        public static Hashtable PSTFLDLIST_HASH = new Hashtable();
        #endregion

        #region PST Writing
        /// <summary>
        /// This is the Redemption session of the open PST. CreatePSTStore creates it, and
        /// DisposeRedemptionobject releases it. AssignAndCreatePSTfile treats a null session as a
        /// reason to open a new store.
        /// </summary>
        public static Redemption.RDOSession objRDOSession = null;
        /// <summary>
        /// This store handle lives only inside CreatePSTStore and VerifyOutlookRedemptionVersion.
        /// It is released as soon as the root folder has been fetched, or when the logon fails.
        /// </summary>
        public static Redemption.RDOPstStore objPst = null;
        /// <summary>
        /// This is the IPM root folder of the open store. CreatePSTFolderHierarchy searches and
        /// adds folders below it, and AssignAndCreatePSTfile opens a new store when it is null.
        /// </summary>
        public static Redemption.RDOFolder objCDoPstRoot = null;
        #endregion

        #region Queue

        // Struct object in Queue
        // TCP socket will store all the msg in this queue
        // ESEDBEXPORT will read this queue for msgs
        // and performs the action
        // TCP socket will read data from the memory.
        // TCP socket will accept only one connection at a time.

        public static Queue TCPQUEUE = new Queue();

        #endregion


        #endregion

        #region Send Message to mailboxname
        /// <summary>
        /// start.opr sets this and END clears it. While it is false, EnumerateAndWriteToPST ignores
        /// the message and only answers a pending .client marker.
        /// </summary>
        public static bool bThreadPSTWriteStart = false;
        /// <summary>
        /// This holds the outgoing text for ClsTcpServer.SendMsgToClient. It is set right before
        /// each send, in the form "::KEY::value".
        /// </summary>
        public static string TcpServerMsg = string.Empty;
        /// <summary>
        /// This is the last non-empty request from the client. It is kept between calls so that an
        /// empty call repeats it, and END clears it.
        /// </summary>
        public static string sMsgFromClient = string.Empty;
        /// <summary>
        /// This counts the items written in the current export. NEW and END reset it, and
        /// GetFoldersView raises it once for each record that gets through the whole write step
        /// without an exception.
        /// </summary>
        public static long TOTAL_MAILS_EXPORTED = 0;
        // to notify datagridview to display count
        public static int TCP_MAIL_VERIFY_FRAME = 2;
        #endregion
        #region Global Variables assignment

        #region Redemption Objects
        // Global objects Declaration
        public static Redemption.RDOFolder objFolderPST = null;
        /// <summary>
        /// This is the folders collection of the parent in which the last folder was created. Every
        /// release of objFolderPST releases it as well.
        /// </summary>
        public static Redemption.RDOFolders objInFolders = null;

        #endregion
        #region Export to PST varibales

        /// <summary>
        /// This is the current target as an enumLiveOffice365 value. SERVERLESS means writing to a
        /// PST; the other values mean uploading through EWS.
        /// </summary>
        public static int nLiveOffice365 = 0;
        public static string sMailboxLiveOffice365 = string.Empty;
        public static bool bEnterToNew = false;
        /// <summary>
        /// This is the base name of the handshake markers. The client writes name.client when it
        /// has staged everything for a file, and this code answers with name.server.
        /// </summary>
        public static string sCloseClientFile = "";
        public static string sMailboxName = string.Empty;
        public static string sMailboxFolderPath = string.Empty;
        public static string sPSTLocation = string.Empty;
        public static string sType = string.Empty;
        /// <summary>
        /// This decides whether the current EnumerateAndWriteToPST call writes anything. A folder
        /// record sets it, and so does a short message while staged files are waiting.
        /// </summary>
        public static bool bExportToPst = false;
        /// <summary>
        /// This is the result of the last AssignAndCreatePSTfile call. When it is false,
        /// EnumerateAndWriteToPST skips the export and answers with the .server marker at once.
        /// Only the PST path sets it.
        /// </summary>
        public static bool bAssignPst = true;
        #endregion
        #endregion
        #region Class Member
        /// <summary>
        /// The constructor is empty, because all state is static.
        /// </summary>
        public ClsData()
        {
        }



        #endregion

        #region GUI Access Methods

        /// <summary>
        /// This is an instance view of the static cancel flag, so every instance reports the same
        /// value.
        /// </summary>
        public bool IsOperCancel
        {
            get
            {
                return CANCEL_OPERATION;
            }
        }

        /// <summary>
        /// Recurses through all subfolders; any access error ends that branch silently.
        /// </summary>
        public static void DirSearch(string dir)
        {
            try
            {
                foreach (string f in Directory.GetFiles(dir))
                {

                }
                // The walk is depth first: each subfolder is walked completely before the next
                // sibling is listed. The catch stops one branch without affecting its siblings
                // further up.
                foreach (string d in Directory.GetDirectories(dir))
                {
                    DirSearch(d);
                }
            }
            catch { }
        }
        #endregion

        #region Exchange Connect
        /// <summary>
        /// This runs on a worker thread. It fills the mailbox list only when the connect succeeded,
        /// and it always sets OFFICE365_THREAD at the end, after an error too, so the waiting caller
        /// can go on.
        /// </summary>
        private static void ConnectOffice365()
		{
			try
			{
                // Both outputs are cleared before the call, so a failed connect cannot leave the
                // previous service or mailbox in place.
                OFFICE365_SERVICE = null;
                OFFICE365_GPMAILBOX = null;
                // ConnectExchangeServer fills the service, the mailbox and the error text by ref.
                // The user name is passed in two argument positions.
                Office365.ConnectExchangeServer(OFFICE365_USER_NAME, OFFICE365_USER_PSD,
                    OFFICE365_USER_NAME, ref OFFICE365_SERVICE, ref OFFICE365_GPMAILBOX, ref sOffice365ErrorDesc, OFFICE365_EXCH_DOMAIN);

                // The mailbox list is fetched only when the connect left no error text. Otherwise
                // LST_365_EXCH_MAILBOX stays as ExchangeConnect left it, which is empty.
                if (string.IsNullOrEmpty(sOffice365ErrorDesc))
                {
                    Util.WriteTrace("Listing method to be used in backend : " + OFFICE365_LISTING_METHOD);

                    if (OFFICE365_LIVEEXCHANGE == "365FROMCLIENT")
                    {
                        // Listing method "2" enumerates mailboxes through the connected service.
                        // Any other value uses ListMailboxesNew, and the bool marks the Office 365
                        // target.
                        if (OFFICE365_LISTING_METHOD == "2")
                        {
                            LST_365_EXCH_MAILBOX =
                                Office365.ListMailboxes(ref OFFICE365_SERVICE);
                        }
                        else
                        {
                            // ListMailboxesNew gets the error text by ref, so a listing failure is
                            // reported like a connect failure. ListMailboxes has no error
                            // argument.
                            LST_365_EXCH_MAILBOX =
                                Office365.ListMailboxesNew(ref sOffice365ErrorDesc, true, OFFICE365_EXCH_DOMAIN);
                        }
                    }
                    else
                    {
                        if (OFFICE365_LISTING_METHOD == "2")
                        {
                            LST_365_EXCH_MAILBOX =
                                Office365.ListMailboxes(ref OFFICE365_SERVICE);
                        }
                        else
                        {
                            LST_365_EXCH_MAILBOX =
                                Office365.ListMailboxesNew(ref sOffice365ErrorDesc, false, OFFICE365_EXCH_DOMAIN);
                        }
                    }
                }

                OFFICE365_THREAD = true;
			}
			catch (Exception ex)
			{
				// The full exception text becomes the error description, so the waiting code
				// treats the attempt as failed.
				sOffice365ErrorDesc = ex.ToString();
				OFFICE365_THREAD = true;
			}
		}
		/// <summary>
		/// The callback is set through ServicePointManager, so it is process-wide. It applies to
		/// every later HTTPS connection in the process, not only to the EWS connect.
		/// </summary>
		private static void Security()
		{
			// Server certificates are accepted only when SSL validation reported no policy errors.
			System.Net.ServicePointManager.ServerCertificateValidationCallback =
				(sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
		}
        /// <summary>
        /// This reads the saved login for the chosen target and connects on a worker thread. The
        /// caller is blocked until ConnectOffice365 sets OFFICE365_THREAD; the UI stays responsive
        /// through DoEvents. Errors end up in sOffice365ErrorDesc.
        /// </summary>
        public static void ExchangeConnect(string sFilePath, string sOffExch)
        {
            try
            {

                // Both collections are emptied first, so a failed connect leaves them empty and
                // not filled with the previous target's data.
                if (OFFICE365_FolderHash != null)
                {
                    OFFICE365_FolderHash.Clear();
                }

                if (LST_365_EXCH_MAILBOX != null)
                {
                    LST_365_EXCH_MAILBOX.Clear();
                }

                // The certificate callback is installed before any connect attempt.
                Security();

                string sPassword = string.Empty;
                string sProfileName = string.Empty;
                string sVersion = string.Empty;
                string DomainName = string.Empty;

                string[] ArrProfileParts;

                // The target tag chooses which saved login file is read. For any other tag nothing
                // is read, and user, password, version and domain all stay empty.
                if (sOffExch.Contains("365FROMCLIENT"))
                {
                    // For Office 365 the stored profile is used whole. Only the live-Exchange
                    // profile is split into name, version and domain below.
                    Util.ReadLoginData(sFilePath, @"Office365.dat", ref sPassword, ref sProfileName);
                }
                else if (sOffExch.Contains("LIVEFROMCLIENT"))
                {
                    Util.ReadLoginData(sFilePath, @"LiveExch.dat", ref sPassword, ref sProfileName);

                    if (!string.IsNullOrEmpty(sProfileName)
                        && !string.IsNullOrEmpty(sProfileName)
                        )
                    {
                        // The profile field may hold "name##@@##version##@@##domain". Missing
                        // parts become empty strings. For example, "a##@@##2010" gives name "a",
                        // version "2010" and domain "".
                        ArrProfileParts = sProfileName.Split(new string[] { "##@@##" }, StringSplitOptions.RemoveEmptyEntries);

                        if (ArrProfileParts.Length >= 2)
                        {
                            sProfileName = ArrProfileParts[0];
                            sVersion = ArrProfileParts[1];
                            if (ArrProfileParts.Length >= 3)
                            {
                                DomainName = ArrProfileParts[2];
                            }
                            else
                            {
                                DomainName = "";
                            }
                        }
                        else if (ArrProfileParts.Length == 1)
                        {
                            sProfileName = ArrProfileParts[0];
                            sVersion = "";
                            DomainName = "";
                        }
					}
                }

                // ConnectOffice365 reads these fields on the worker thread, so they must be set
                // before the thread starts.
                OFFICE365_USER_NAME = sProfileName;
                OFFICE365_USER_PSD = sPassword;
                OFFICE365_EXCH_VER = sVersion;

                Util.WriteTrace("OFFICE365_EXCH_DOMAIN from Backend: " + DomainName);
                OFFICE365_EXCH_DOMAIN = Util.VerifyDomainName(DomainName);
                Util.WriteTrace("OFFICE365_EXCH_DOMAIN from Backend after parse: " + OFFICE365_EXCH_DOMAIN);
                // The flag is set to false before the thread starts. The wait loop below ends only
                // when ConnectOffice365 sets it back to true.
                OFFICE365_THREAD = false;
                // The error text is cleared, so only the outcome of this attempt is reported.
                sOffice365ErrorDesc = "";
                // ListMethod.dat sits in the same folder as the login file and chooses the listing
                // call that ConnectOffice365 uses.
                OFFICE365_LISTING_METHOD = Util.ReadTxtFile(Util.FormatFolderPath(sFilePath) + @"ListMethod.dat");

                // ConnectOffice365 runs on a new plain Thread. Such a thread is a foreground
                // thread by default, so it keeps the process alive until the connect returns.
                Thread t = new Thread(ConnectOffice365);
                t.Start();

                // The loop polls every 100 ms. It has no timeout, so it waits as long as the
                // connect call runs.
                while (!OFFICE365_THREAD)
                {
                    // DoEvents pumps the UI message queue during the wait. Window messages and
                    // other UI handlers can therefore run while the connect is in progress.
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Enumerate Mail Details and Redemption library method calling
        /// <summary>
        /// This is one pass of the server loop. It reads the cancel and start markers and
        /// interprets the client message in sData. It then resets state on NEW or END, takes in
        /// folder details, or writes all staged records through ExportMailsToPST. At the end it
        /// answers the client's .client marker with .server once the staging folder is empty.
        /// Thread_EnumerateAndWriteToPST is cleared on every way out.
        /// </summary>
        public static void EnumerateAndWriteToPST(string sData)
        {
            try
            {
                string sAppDataVar = "";
                ApplicationStartupPath = Application.StartupPath;

                try
                {
                    // The app-data folder is worked out again from the startup path on every call.
                    sAppData = Util.GetAppDataPath(Application.StartupPath);

                    sAppDataVar = sAppData;
                    // The fixed folder name is stripped from the app-data path so that the DAT and
                    // INFO folders sit one level up, where the client writes them.
                    sAppDataVar = sAppDataVar.Replace(Path.DirectorySeparatorChar + "2defbd4a818b221", "");

                    // MailFolderPath and MailFolderInfoPath are plain concatenations, and later
                    // code appends marker names directly to them.
                    MailFolderPath = Util.FormatFolderPath(sAppDataVar)
                        + Util.FormatFolderPath(@"DAT");

                    MailFolderInfoPath = Util.FormatFolderPath(sAppDataVar)
                        + Util.FormatFolderPath(@"INFO");

                    // if DAT folder donot exists create the Folders
                    if (!Directory.Exists(MailFolderPath))
                    {
                        Directory.CreateDirectory(MailFolderPath);
                    }
                    // get the Query from TCP Socket Server
                    Thread.Sleep(1);

                    // Check whether the File has received a cancel command for current operation
                    if (File.Exists(MailFolderInfoPath + @"cancel.opr"))
                    {
                        // A cancel marker is used up, so one file cancels once. start.opr is
                        // checked afterwards, so when both files are present the start wins and
                        // CANCEL_OPERATION ends false.
                        CANCEL_OPERATION = true;
                        Util.DeleteFile(MailFolderInfoPath + @"cancel.opr");
                    }

                    // Check whether the File has received a Starting command for current operation
                    if (File.Exists(MailFolderInfoPath + @"start.opr"))
                    {
                        CANCEL_OPERATION = false;
                        // Writing mode is turned on only by start.opr. A message alone cannot
                        // start it.
                        bThreadPSTWriteStart = true;
                        NewMailboxExport = true;
                        bEnterToNew = false;
                        Util.DeleteFile(MailFolderInfoPath + @"start.opr");

                        // NEW MAILBOX EXPORT
                        nLiveOffice365 = (int)enumLiveOffice365.SERVERLESS;
                    }

                    // Outside writing mode sData is not read at all; only the close handshake in
                    // the else branch is handled.
                    if (bThreadPSTWriteStart)
                    {
                        Thread.Sleep(1);
                        string readMsg = sData;

                        if (!string.IsNullOrEmpty(readMsg))
                        {
                            // An empty message keeps the last one, so a call without data replays
                            // the previous request.
                            sMsgFromClient = readMsg;
                        }
                        // The message is split on "::" with empty entries removed. For example,
                        // "PST_MB_FOLDER_TYPE::loc::box::path::..." gives
                        // ["PST_MB_FOLDER_TYPE","loc","box","path",...].
                        string[] MsgParts = sMsgFromClient.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);

                        // dirs stays null when the DAT folder is missing, and that null is checked
                        // before dirs is used below.
                        FileData[] dirs = null;
                        if (!string.IsNullOrEmpty(MailFolderPath) && Directory.Exists(MailFolderPath))
                        {
                            dirs = FastDirectoryEnumerator.GetFiles(MailFolderPath, "*", SearchOption.TopDirectoryOnly);
                        }

                        // Control messages have the form "DATPATH::...::NEW" or
                        // "DATPATH::...::END" and need at least three parts. The second-to-last
                        // part names the target (365FROMCLIENT, LIVEFROMCLIENT or another).
                        if (MsgParts.Length >= 3 && MsgParts[0].Contains("DATPATH") && (MsgParts[MsgParts.Length - 1].Contains("NEW") || MsgParts[MsgParts.Length - 1].Contains("END")))
                        {
                            #region Delete & Start New Export
                            // bEnterToNew makes a repeated NEW message reset state only once per
                            // mailbox. It is cleared again by END or by start.opr.
                            if (MsgParts[MsgParts.Length - 1] == "NEW" && !bEnterToNew)
                            {
                                #region New MailBox chosen to export mails
                                // It indicates that a new Mailbox is chosen
                                // So Stop current operation and export the new mailbox
                                // and close the existing .pst file

                                NewMailboxExport = true;

                                // The open PST session and folders are released before the state
                                // is reset, so the next folder record opens a fresh store.
                                DisposeRedemptionobject();
                                CANCEL_OPERATION = false;
                                // Both PST names are cleared, so the next store's name is always
                                // sent to the client as PSTNAME.
                                OutPSTFileName = string.Empty;

                                OutPSTPrvFileName = string.Empty;
                                TOTAL_MAILS_EXPORTED = 0;

                                bEnterToNew = true;

                                // The target falls back to SERVERLESS and stays there unless the
                                // connect below succeeds.
                                nLiveOffice365 = (int)enumLiveOffice365.SERVERLESS;
                                sMailboxLiveOffice365 = "";
                                PrvMailboxFolderPath = "";
                                PrvMailboxname = "";
                                sCloseClientFile = "";
                                sOffice365ErrorDesc = "";
                                sMailboxName = string.Empty;
                                sMailboxFolderPath = string.Empty;
                                sPSTLocation = string.Empty;
                                sType = string.Empty;
                                bExportToPst = false;
                                // bAssignPst is set back to true, so a store that failed for the
                                // previous mailbox does not block the new one.
                                bAssignPst = true;

                                #region Clear Hash
                                // Folder paths belong to the store just closed, so the record of
                                // created paths is emptied.
                                if (PSTFLDLIST_HASH != null) PSTFLDLIST_HASH.Clear();


                                #endregion

                                // OFFICE365 or LIVEXCHANGE
                                if (MsgParts[MsgParts.Length - 2].Contains("365FROMCLIENT")
                                    || MsgParts[MsgParts.Length - 2].Contains("LIVEFROMCLIENT")
                                    )
                                {
                                    sOffice365ErrorDesc = "";
                                    // The tag from the message is stored before connecting,
                                    // because ConnectOffice365 reads it to choose the listing
                                    // call.
                                    OFFICE365_LIVEEXCHANGE = MsgParts[MsgParts.Length - 2];

                                    if (DEBUG_APPLICATION)
                                    {
                                        Util.WriteTrace("Executing ExchangeConnect: " +
                                            OFFICE365_LIVEEXCHANGE + " : " + sAppDataVar);
                                    }


                                    //Connect Server
                                    Util.DeleteFile(Util.FormatFolderPath(sAppDataVar) + @"success");
                                    // The "success" file is deleted before connecting and written
                                    // afterwards. The client takes its presence to mean that the
                                    // connect attempt has finished, whether it failed or not.
                                    ExchangeConnect(Util.FormatFolderPath(sAppDataVar), OFFICE365_LIVEEXCHANGE);
                                    Util.WriteTxtFile(Util.FormatFolderPath(sAppDataVar) + @"success",
                                        "");

                                    // A connect error drops back to SERVERLESS, so the later write
                                    // step does not try to upload.
                                    if (!string.IsNullOrEmpty(sOffice365ErrorDesc))
                                    {
                                        Util.WriteTrace("Error while connecting Mailbox :" + sMailboxLiveOffice365 + ". Description: " + sOffice365ErrorDesc);
                                        nLiveOffice365 = (int)enumLiveOffice365.SERVERLESS;
                                    }
                                    else if (MsgParts[MsgParts.Length - 2].Contains("365FROMCLIENT"))
                                    {
                                        nLiveOffice365 = (int)enumLiveOffice365.OFFICE365;
                                    }
                                    else if (MsgParts[MsgParts.Length - 2].Contains("LIVEFROMCLIENT"))
                                    {
                                        nLiveOffice365 = (int)enumLiveOffice365.LIVEEXCHANGE;
                                    }
                                }
                                #endregion
                            }
                            else if (MsgParts[MsgParts.Length - 1] == "END")
                            {
                                #region Close All files and delete .PST file
                                NewMailboxExport = false;

                                //Create CDOPST Store
                                Util.ReleaseRedmRDOFolder(ref objFolderPST);
                                Util.ReleaseRedmRDOFolders(ref objInFolders);

                                //Release the Redemption Objects
                                DisposeRedemptionobject();

                                // Writing mode ends here. Until start.opr arrives again, later
                                // calls only answer the close handshake.
                                bThreadPSTWriteStart = false;
                                // The cancel flag stays set after END; only start.opr or a NEW
                                // message clears it.
                                CANCEL_OPERATION = true;

                                OutPSTFileName = string.Empty;
                                OutPSTPrvFileName = string.Empty;
                                PrvMailboxname = "";
                                PrvMailboxFolderPath = "";
                                TOTAL_MAILS_EXPORTED = 0;
                                bEnterToNew = false;

                                nLiveOffice365 = (int)enumLiveOffice365.SERVERLESS;
                                sMailboxLiveOffice365 = "";
                                sCloseClientFile = "";

                                // Clearing the stored message stops an empty call from repeating
                                // the last request after END.
                                sMsgFromClient = "";

                                bAssignPst = true;

                                #region Clear Hash
                                if (PSTFLDLIST_HASH != null) PSTFLDLIST_HASH.Clear();
                                #endregion
                                #endregion
                            }
                            #endregion
                        }
                        else
                        {
                            #region Set string variables from records
                            // A folder record needs at least two parts and a known DAT folder.
                            // ReadAndSetFolderDetails then fills the current mailbox, folder, PST
                            // location and target, and sets bExportToPst.
                            if (MsgParts.Length >= 2 && MsgParts[0].Contains("PST_MB_FOLDER_TYPE") && !string.IsNullOrEmpty(MailFolderPath))
                            {
                                ReadAndSetFolderDetails(ref sMailboxName, ref sMailboxFolderPath, ref sPSTLocation, ref sType, ref bExportToPst,
                                        ref sMailboxLiveOffice365, ref nLiveOffice365, ref sCloseClientFile,
                                        MsgParts);
                            }
                            else if (dirs != null && MsgParts.Length <= 2 && dirs.Length > 0
                                && !string.IsNullOrEmpty(MailFolderPath))
                            {
                                // A short message of two parts or fewer, with files waiting in
                                // DAT, keeps exporting with the folder details from earlier
                                // records.
                                bExportToPst = true;
                            }
                            else
                            {
                                // Any other message turns writing off for this call. The stored
                                // folder details are kept.
                                bExportToPst = false;
                            }
                            #endregion
                        }

                        #region Start Writing Records
                        // An empty message replays the last folder; once that folder is answered (.server) the
                        // replay must not take the items the client already stages for its next folder.
                        if (bExportToPst && !CANCEL_OPERATION && !File.Exists(MailFolderInfoPath + sCloseClientFile + ".server"))
                        {
                            // start of the loop to enumerate the sub folders

                            // dispose only when a new mailbox is chosen
                            if (NewMailboxExport)
                            {
                                //Release the Redemption Objects
                                DisposeRedemptionobject();
                            }

                            // Do not search for assign pst when its in Office365
                            if (nLiveOffice365 == (int)enumLiveOffice365.SERVERLESS)
                            {
                                // Only a PST target needs a store. A false result stops the export
                                // for this call and is answered below.
                                bAssignPst = AssignAndCreatePSTfile(ref sMailboxName, ref sPSTLocation, false);
                            }
                            else if (PrvMailboxname != sMailboxLiveOffice365 || NewMailboxExport)
                            {
                                // This branch runs for a server target when the mailbox differs
                                // from PrvMailboxname or a new export began. The error text is
                                // cleared, so only this connect's result counts.
                                sOffice365ErrorDesc = "";

                                if (OFFICE365_FolderHash != null)
                                {
                                    OFFICE365_FolderHash.Clear();
                                }

                                //recheck condition
                                if (string.IsNullOrEmpty(PrvMailboxname))
                                {
                                    // PrvMailboxname is filled only when it is empty, so the first
                                    // mailbox of a run becomes the name that later records are
                                    // compared with.
                                    PrvMailboxname = sMailboxLiveOffice365;
                                }

                                if (DEBUG_APPLICATION)
                                {
                                    Util.WriteTrace("Executing ConnectMailbox: " + sMailboxName +
                                        " : " + sMailboxFolderPath + " : " + sMailboxLiveOffice365 + " : " + nLiveOffice365 + " : ");
                                }

                                // ConnectMailbox uses the service opened by ExchangeConnect and
                                // reports failure only through the error text.
                                Office365.ConnectMailbox(ref OFFICE365_SERVICE, sMailboxLiveOffice365, ref OFFICE365_GPMAILBOX, ref sOffice365ErrorDesc);

                                // The held folder path is cleared, so the next NEWFOLDER record
                                // counts as a new folder.
                                PrvMailboxFolderPath = "";

                                if (!string.IsNullOrEmpty(sOffice365ErrorDesc))
                                {
                                    Util.WriteTrace("Error while connecting Mailbox :" + sMailboxLiveOffice365 + ". Description: " + sOffice365ErrorDesc);
                                }
                            }

                            // client file name is required to send
                            // the corresponding file count
                            if (string.IsNullOrEmpty(OutPSTPrvFileName) || OutPSTPrvFileName != OutPSTFileName)
                            {
                                // The message is "::PSTNAME::" followed by the full path. It goes
                                // out once per new name, because OutPSTPrvFileName is updated
                                // right after the send.
                                TcpServerMsg = "::" + "PSTNAME" + "::" + OutPSTFileName;
                                ClsTcpServer.SendMsgToClient();
                                OutPSTPrvFileName = OutPSTFileName;
                            }

                            // The export needs empty error text and bAssignPst set to true.
                            // bAssignPst is set only on the PST path, so a server target uses
                            // whatever value it last had.
                            if (string.IsNullOrEmpty(sOffice365ErrorDesc) && bAssignPst)
                            {
                                if (DEBUG_APPLICATION)
                                {
                                    Util.WriteTrace("Executing ExportMailsToPST: " +
                                        sMailboxName + " : " +
                                        sMailboxFolderPath + " : " +
                                        sMailboxLiveOffice365 + " : " + nLiveOffice365 + " : ");
                                }

                                // The close-file name is read from closefile.txt only if the
                                // folder record did not supply one.
                                if (string.IsNullOrEmpty(sCloseClientFile) &&
                                    File.Exists(Util.FormatFolderPath(MailFolderInfoPath) + "closefile.txt"))
                                {
                                    // The file is read as UTF-8 text, and its content becomes the
                                    // base name of the handshake markers.
                                    sCloseClientFile = Util.binary_reader_encode(Util.FormatFolderPath(MailFolderInfoPath)
                                        + "closefile.txt", System.Text.Encoding.UTF8);
                                }

                                //Import Data
                                ExportMailsToPST(sPSTLocation, sMailboxName,
                                        sPSTLocation, sMailboxFolderPath, sType,
                                        MailFolderPath, OutPSTFileName, sMailboxLiveOffice365, nLiveOffice365, MailFolderInfoPath,
                                        ref objFolderPST, ref objInFolders, sCloseClientFile);
                            }

                            // If the PST could not be created, the ".server" marker is written at
                            // once. This way the client does not wait on a file that will never be
                            // filled.
                            if (!bAssignPst)
                            {
                                //Create CDOPST Store
                                Util.ReleaseRedmRDOFolder(ref objFolderPST);
                                Util.ReleaseRedmRDOFolders(ref objInFolders);

                                Util.WriteTxtFile(MailFolderInfoPath + sCloseClientFile + ".server", string.Empty);
                                PrvMailboxFolderPath = "";
                            }
                        }

                        // The ".server" marker answers the client's ".client" marker once every
                        // staged file has been used.
                        if (File.Exists(MailFolderInfoPath + sCloseClientFile + ".client") &&
                            !string.IsNullOrEmpty(MailFolderPath) && Directory.Exists(MailFolderPath))
                        {
                            // The folder is listed again, because the export above may have
                            // emptied it.
                            dirs = FastDirectoryEnumerator.GetFiles(MailFolderPath, "*", SearchOption.TopDirectoryOnly);
                            // With no staged files left, the held folders are released and the
                            // client's marker is answered.
                            if (dirs.Length <= 0)
                            {
                                //Create CDOPST Store
                                Util.ReleaseRedmRDOFolder(ref objFolderPST);
                                Util.ReleaseRedmRDOFolders(ref objInFolders);

                                Util.WriteTxtFile(MailFolderInfoPath + sCloseClientFile + ".server", string.Empty);
                                PrvMailboxFolderPath = "";
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // Outside writing mode the same check answers a .client marker once its
                        // staging folder has been emptied.
                        if (File.Exists(MailFolderInfoPath + sCloseClientFile + ".client") &&
                            !string.IsNullOrEmpty(MailFolderPath) && Directory.Exists(MailFolderPath))
                        {
                            // Here Directory.GetFiles is used instead of the fast enumerator. Both
                            // list the top level only.
                            string[] dirsArr = Directory.GetFiles(MailFolderPath, "*", SearchOption.TopDirectoryOnly);
                            if (dirsArr.Length <= 0)
                            {
                                //Create CDOPST Store
                                Util.ReleaseRedmRDOFolder(ref objFolderPST);
                                Util.ReleaseRedmRDOFolders(ref objInFolders);

                                Util.WriteTxtFile(MailFolderInfoPath + sCloseClientFile + ".server", string.Empty);
                                PrvMailboxFolderPath = "";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only traced. The handshake check after this catch still runs.
                    Util.WriteTrace("EnumerateAndWriteToPST : " + ex.ToString());
                }

                #region Remove .MessageMails Fld and Data Entries
                // This is checked again after the try block, so the answer marker is written even
                // when an exception cut the main path short.
                if (File.Exists(MailFolderInfoPath + sCloseClientFile + ".client") &&
                    !string.IsNullOrEmpty(MailFolderPath) && Directory.Exists(MailFolderPath))
                {
                    string[] dirsArr = Directory.GetFiles(MailFolderPath, "*", SearchOption.TopDirectoryOnly);
                    if (dirsArr.Length <= 0)
                    {
                        //Create CDOPST Store
                        Util.ReleaseRedmRDOFolder(ref objFolderPST);
                        Util.ReleaseRedmRDOFolders(ref objInFolders);

                        Util.WriteTxtFile(MailFolderInfoPath + sCloseClientFile + ".server", string.Empty);
                        PrvMailboxFolderPath = "";
                    }
                }
                #endregion

                // The flag is cleared on every exit, including errors, so the caller can start the
                // next run.
                Thread_EnumerateAndWriteToPST = false;
            }
            catch
            {
                Thread_EnumerateAndWriteToPST = false;
            }
        }

        /// <summary>
        /// This copies the positional fields of a PST_MB_FOLDER_TYPE record into the ref variables.
        /// Those are static fields of EnumerateAndWriteToPST, so the values last from one call to
        /// the next. Field [0] is the record tag and is not read. bExportToPst is set to true at
        /// the end, unless an exception occurs first; the empty catch then leaves it as it was.
        /// </summary>
        private static void ReadAndSetFolderDetails(ref string sMailboxName, ref string sMailboxFolderPath, ref string sPSTLocation,
            ref string sType, ref bool bExportToPst,
            ref string sMailboxLiveOffice365, ref int nLiveOffice365, ref string sCloseClientFile,
            string[] FolderDetailsArray)
        {
            try
            {
                // Fields are positional: [1] PST location, [2] mailbox, [3] folder path, [4]
                // target plus mailbox address, [5] item type, [6] close-file name, [7] NEWFOLDER
                // marker. Any missing trailing field keeps its previous value.
                if (FolderDetailsArray.Length > 1)
                {
                    sPSTLocation = FolderDetailsArray[1];
                }

                if (FolderDetailsArray.Length > 2)
                {
                    sMailboxName = FolderDetailsArray[2];
                }

                if (FolderDetailsArray.Length > 3)
                {
                    sMailboxFolderPath = FolderDetailsArray[3];
                }

                if (FolderDetailsArray.Length > 4)
                {
                    // The tag tests use substrings. "365FROMCLIENT" is checked first, so a field
                    // that holds both tags counts as Office 365.
                    if (FolderDetailsArray[4].Contains("LIVEFROMCLIENT")
                        || FolderDetailsArray[4].Contains("365FROMCLIENT"))
                    {
                        if (FolderDetailsArray[4].Contains("365FROMCLIENT"))
                        {
                            OFFICE365_LIVEEXCHANGE = "365FROMCLIENT";
                            nLiveOffice365 = (int)enumLiveOffice365.OFFICE365;

                        }
                        else if (FolderDetailsArray[4].Contains("LIVEFROMCLIENT"))
                        {
                            OFFICE365_LIVEEXCHANGE = "LIVEFROMCLIENT";
                            nLiveOffice365 = (int)enumLiveOffice365.LIVEEXCHANGE;
                        }

                        // The target tag and any "::" are removed, leaving only the mailbox
                        // address. For example, "365FROMCLIENTuser@x" becomes "user@x".
                        sMailboxLiveOffice365 = FolderDetailsArray[4];
                        sMailboxLiveOffice365 = sMailboxLiveOffice365.Replace("365FROMCLIENT", "");
                        sMailboxLiveOffice365 = sMailboxLiveOffice365.Replace("LIVEFROMCLIENT", "");

                        sMailboxLiveOffice365 = sMailboxLiveOffice365.Replace("::", "");
                    }
                    else
                    {
                        // Any other value in field [4] switches to PST output and clears the
                        // server mailbox address.
                        sMailboxLiveOffice365 = "";
                        nLiveOffice365 = (int)enumLiveOffice365.SERVERLESS;
                        OFFICE365_LIVEEXCHANGE = "PSTFROMCLIENT";
                    }
                }

                if (FolderDetailsArray.Length > 5)
                {
                    // This is the item type string. Util.GetPSTMailType later turns it into a
                    // message class or a folder class.
                    sType = FolderDetailsArray[5];
                }

                if (FolderDetailsArray.Length > 6)
                {
                    sCloseClientFile = FolderDetailsArray[6];
                }

                if (FolderDetailsArray.Length > 7)
                {
                    // Folder references are dropped when the client moves to a new folder or when
                    // none is held. This makes ExportMailsToPST build the folder hierarchy again.
                    if ((FolderDetailsArray[7] == "NEWFOLDER" && PrvMailboxFolderPath != sMailboxFolderPath) || objFolderPST == null)
                    {
                        // The new path is stored before the folders are released, so repeated
                        // NEWFOLDER records for the same path keep the held folder.
                        PrvMailboxFolderPath = sMailboxFolderPath;
                        //Get the Redemption Objects
                        Util.ReleaseRedmRDOFolder(ref objFolderPST);
                        Util.ReleaseRedmRDOFolders(ref objInFolders);
                    }
                }

                // The flag is set even when fewer than eight fields were given; the missing fields
                // keep their old values.
                bExportToPst = true;
            }
            catch
            { }
        }
        /// <summary>
        /// This prepares the target folder and hands the record loop to GetFoldersView. That call
        /// returns only when the client has finished the file, a cancel is seen, or an error ends
        /// it. After a cancel, the whole session is released and the mailbox is forgotten, so the
        /// next export starts from a fresh store.
        /// </summary>
        public static void ExportMailsToPST(string sPSTFileName, string sMailboxName, string sPSTLocation,
            string sFolderPath, string sType, string sEnumerateFolderPath,
            string sOutPSTfileName, string sMailboxLiveOffice365, int nLiveOffice365, string sInfoPath,
            ref Redemption.RDOFolder objFldPST,
            ref Redemption.RDOFolders objInFld, string sCloseClientFile)
        {
            try
            {
                // The demo-stop flag starts false for each folder run.
                DEMO_APP_EXPORT_STOP = false;

                //convert IPM_SUBTREE to IPM_SUBTREE_ITEM
                if (sFolderPath.Contains("IPM_SUBTREE"))
                {
                    // The path root is renamed so it matches the folder name used inside the PST.
                    sFolderPath = sFolderPath.Replace("IPM_SUBTREE", "IPM_SUBTREE_ITEM");
                }

                // The folder hierarchy is built only for PST output, and only when no target
                // folder is held yet.
                if (objFldPST == null && nLiveOffice365 == (int)enumLiveOffice365.SERVERLESS)
                {
                    if (DEBUG_APPLICATION)
                    {
                        Util.WriteTrace("Executing CreatePSTFolderHierarchy: " + sMailboxName +
                            " : " + sFolderPath + " : " + sType + " : ");
                    }

                    // The hierarchy is built under the current store's root, and the leaf that is
                    // found or created comes back in objFldPST. For server targets no PST folder
                    // is built, and GetFoldersView uses each record's own folder path.
                    CreatePSTFolderHierarchy(sType, sMailboxName, sFolderPath, ref objFldPST, ref objInFld);
                }


                //get the contents of the folder for display
                GetFoldersView(ref sOutPSTfileName, sFolderPath,
                    sEnumerateFolderPath,
                    sMailboxLiveOffice365, nLiveOffice365, sMailboxName, sInfoPath,
                    ref objFldPST,
                    ref objInFld, sCloseClientFile);

                if (CANCEL_OPERATION)
                {
                    // A cancel releases session, store and root, so the next export must open a
                    // new store.
                    DisposeRedemptionobject();

                    // The size flag is cleared, so the next run does not start with a forced
                    // split.
                    MAPI_MAXI_MUM_LIMIT = false;

                    PrvMailboxFolderPath = "";
                    PrvMailboxname = "";

                }

                if (DEMO_APP_EXPORT_STOP)
                {
                    MAPI_MAXI_MUM_LIMIT = false;
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("ExportMailsToPST : " + ex.ToString());
            }
        }

        #region Create & Assign PST FileName
        /// <summary>
        /// This returns false only when an exception escapes. The caller treats false as "no store"
        /// and answers the client at once. A new store is opened on a change of mailbox, on a new
        /// export, or when the session or root is missing; otherwise the open store is reused.
        /// </summary>
        private static bool AssignAndCreatePSTfile(ref string sMailboxName, ref string sPSTLocation, bool bCallDefault)
        {
            try
            {
                string sOutFile = string.Empty; //output the file name

                // Embedded NUL characters are removed, so the name can be compared and used in a
                // file name.
                sMailboxName = sMailboxName.Replace("\0", "");

                //recheck condition
                if (string.IsNullOrEmpty(PrvMailboxname))
                {
                    // On the first call the current name becomes the reference. The name test
                    // below is then false, and only the other conditions can open a store.
                    PrvMailboxname = sMailboxName;
                }

                // A new store is created when the mailbox changes, a new export starts, or no
                // session or root is open.
                if (PrvMailboxname != sMailboxName || NewMailboxExport
                    || objCDoPstRoot == null || objRDOSession == null)
                {
                    //PSTStore new file name with the current date
                    CreatePSTStore(sPSTLocation, sMailboxName, false, ref sOutFile,
                                    ref objRDOSession, ref objCDoPstRoot, false);

                    // The new path goes into OutPSTFileName, which EnumerateAndWriteToPST then
                    // reports as PSTNAME.
                    PrvMailboxname = sMailboxName;
                    OutPSTFileName = sOutFile;
                    // The folder path is cleared, because the folders of the old store no longer
                    // apply.
                    PrvMailboxFolderPath = "";
                }
                // to avoid PST size inference.
                // we have to reinstantiate the memory again
                else if (bCallDefault)
                {
                    Util.WriteTrace("CreatePSTStore called bCallDefault == true");
                    // With bRetainPSTFileName set to true, CreatePSTStore reopens OutPSTFileName
                    // itself instead of choosing a fresh name.
                    CreatePSTStore(sPSTLocation, sMailboxName, false, ref OutPSTFileName,
                           ref objRDOSession, ref objCDoPstRoot, true);
                }

                // The new-mailbox flag is consumed here, so the next folder of the same mailbox
                // reuses the store.
                NewMailboxExport = false;

                // A later split names the new store after Mailboxname.
                Mailboxname = sMailboxName;

                return true;
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in AssignAndCreatePSTFile " + ex.ToString());
                return false;
            }
        }
        #endregion

        #endregion

        #region Get the Folders Tree & message details
        /// <summary>
        /// This is the record loop for one folder. Each pass lists the DAT folder and turns each
        /// record file into a new item in the PST folder or on the server; the item is filled and
        /// saved, and its files are deleted. Polling goes on until the .client marker appears with
        /// an empty folder, or a cancel is seen. Every 1000 records, or after a size error, the PST
        /// is split. sPstFileName is updated when a split opens a new file.
        /// </summary>
        public static void GetFoldersView(ref string sPstFileName, string sFolderPath,
            string sEnumerateFolderPath,
            string sMailboxLiveOffice365, int nLiveOffice365, string sMailboxName, string sInfoFolderPath,
            ref Redemption.RDOFolder objFldPST,
            ref Redemption.RDOFolders objInFld, string sCloseClientFile)
        {
            try
            {
                //we dont need this en masse.
                sCharSet = "";
                CodePageValue = "";

                // This polls the staging folder until the client's ".client" marker appears and
                // the folder is empty, or until a cancel. The 1 ms sleep keeps the loop from
                // spinning at full CPU.
                do
                {
                    try
                    {
                        Thread.Sleep(1);
                        #region ASSIGN ClOSEFILE.TXT

                        bool bStartServerCloseOperation = false;

                        // With no ".client" marker and an empty staging folder, the close-file
                        // name is read again, because the client may have started a new file.
                        if (!File.Exists(Util.FormatFolderPath(sInfoFolderPath) + sCloseClientFile + ".client") &&
                            Directory.Exists(Util.FormatFolderPath(sEnumerateFolderPath)))
                        {
                            string[] dirsArr = Directory.GetFiles(sEnumerateFolderPath);
                            if (dirsArr.Length <= 0)
                            {
                                bStartServerCloseOperation = true;
                            }
                        }

                        // Retry to fetch the closefile.txt
                        if (string.IsNullOrEmpty(sCloseClientFile) || bStartServerCloseOperation)
                        {
                            // File .pst field name to identify from client
                            if (File.Exists(Util.FormatFolderPath(sInfoFolderPath) + "closefile.txt"))
                            {
                                // The close-file name is refreshed from closefile.txt.
                                // sCloseClientFile is a by-value parameter, so the caller keeps
                                // its own copy.
                                sCloseClientFile = Util.binary_reader_encode(Util.FormatFolderPath(sInfoFolderPath)
                                    + "closefile.txt", System.Text.Encoding.UTF8);
                            }
                        }
                        #endregion

                        //Dispose all COM objects Redemption on clientfile .client file
                        if (File.Exists(sInfoFolderPath + @"cancel.opr") || CANCEL_OPERATION)
                        {
                            //Release the Redemption COM Folders
                            Util.ReleaseRedmRDOFolder(ref objFldPST);
                            Util.ReleaseRedmRDOFolders(ref objInFld);

                            // Forgetting mailbox and path makes the next export reopen the store
                            // and folders from scratch.
                            PrvMailboxFolderPath = "";
                            PrvMailboxname = "";

                            // Setting the flag here also covers the case where only the cancel.opr
                            // file caused the exit.
                            CANCEL_OPERATION = true;
                            Util.DeleteFile(sInfoFolderPath + @"cancel.opr");
                            return;
                        }

                        #region Pick Files in MessageRecords folder

                        // Every file present when the folder is listed is handled in this pass.
                        // Files that arrive later wait for the next pass.
                        if (Directory.Exists(sEnumerateFolderPath))
                        {
                            foreach (string s in Directory.GetFiles(sEnumerateFolderPath))
                            {
                                if (DEBUG_APPLICATION)
                                {
                                    Util.WriteTrace("Inside GetFoldersView: " + s);
                                }

                                // This counter is shared across calls and only reset by the split
                                // check, so the every-1000 rule counts records across folders.
                                RecordCountVal++;

                                // On cancel, the current record and its content file are deleted
                                // before the loop stops, so they are not picked up on a restart.
                                if (CANCEL_OPERATION)
                                {
                                    Util.DeleteFile(s);
                                    Util.DeleteFile(
                                                Util.AddItemsReadItemsfromHashTable(
                                                            false,
                                                            ref REDEMPTION_OBJPARAM,
                                                            true,
                                                            "REDEMPFILE", ""

                                ));
                                    break;
                                }

                                if (REDEMPTION_OBJPARAM != null)
                                {
                                    // The parameter table is global and refilled for each record.
                                    // Clearing it first stops keys from the previous item leaking
                                    // into this one.
                                    REDEMPTION_OBJPARAM.Clear();
                                }

                                // A file that cannot be read as a table is not deleted. It stays
                                // in the folder and is read again on the next pass.
                                if (Util.ReadHashtableFromFile(s, ref REDEMPTION_OBJPARAM))
                                {
                                    // REDEMPFILE names the staged content file that belongs to
                                    // this record. That file is deleted together with the record
                                    // file.
                                    string sEmlpath_new = Util.AddItemsReadItemsfromHashTable(
                                                            false,
                                                            ref REDEMPTION_OBJPARAM,
                                                            true,
                                                            "REDEMPFILE", ""

                                );

                                    string sDateRecvd = Util.AddItemsReadItemsfromHashTable(
                                                                false,
                                                                ref REDEMPTION_OBJPARAM,
                                                                true,
                                                                "DATERECEIVED", ""

                                                );
                                    string sDateSent = Util.AddItemsReadItemsfromHashTable(
                                                                false,
                                                                ref REDEMPTION_OBJPARAM,
                                                                true,
                                                                "DATESENT", ""

                                    );
                                    // The record's TYPE gives the message class for PST items.
                                    // Server items are checked against FOLDTYPE instead.
                                    string sType = Util.AddItemsReadItemsfromHashTable(
                                                                false,
                                                                ref REDEMPTION_OBJPARAM,
                                                                true,
                                                                "TYPE", ""

                                    );

                                    // folder.Sfolderpath reads the hierarchy from mailroot
                                    // e.g if a folder is in another User root folder name.
                                    // it also includes the user folder name.
                                    // this need to be trucated as we always check
                                    // from the rooth of ESEDB file.

                                    string sFoldPath = Util.AddItemsReadItemsfromHashTable(
                                                                false,
                                                                ref REDEMPTION_OBJPARAM,
                                                                true,
                                                                "FOLDPATH", ""

                                    );

                                    // COMPLETEPATH is the full folder path including the mailbox
                                    // name; it is used only for server targets below.
                                    string sSCheckFldpath = Util.AddItemsReadItemsfromHashTable(
                                                                false,
                                                                ref REDEMPTION_OBJPARAM,
                                                                true,
                                                                "COMPLETEPATH", ""

                                    );

                                    // FOLDTYPE is the class of the target folder. It is used to
                                    // check that a server item fits the folder it is going to.
                                    string sFldType = Util.AddItemsReadItemsfromHashTable(
                                                                false,
                                                                ref REDEMPTION_OBJPARAM,
                                                                true,
                                                                "FOLDTYPE", ""

                                    );

                                    // For server uploads, COMPLETEPATH still starts with the
                                    // mailbox name. The folder path is cut to the part after
                                    // "mailbox\" and trimmed of backslashes. For example,
                                    // "Box\Inbox\Sub" with mailbox "Box" gives "Inbox\Sub".
                                    if (nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS)
                                    {
                                        string sProAli = sMailboxName + "\\";
                                        int stInd = sSCheckFldpath.IndexOf(sProAli);
                                        if (stInd >= 0)
                                        {
                                            stInd += sProAli.Length;
                                            if (sSCheckFldpath.Length > stInd)
                                            {
                                                sProAli = sSCheckFldpath.Substring(stInd);
                                                sProAli = sProAli.Trim(new char[] { '\\' });
                                                sFoldPath = sProAli;
                                            }
                                        }
                                    }

                                    // delete the file when there is no date is retrieved.
                                    if (string.IsNullOrEmpty(sDateRecvd) && string.IsNullOrEmpty(sDateSent))
                                    {
                                        // A record with neither date is dropped: both of its files
                                        // are deleted and the item is not counted.
                                        Util.DeleteFile(s);
                                        Util.DeleteFile(sEmlpath_new);
                                        continue;
                                    }

                                    #region Caliculate PST file size

                                    string sPRC = Util.AddItemsReadItemsfromHashTable(
                                                false,
                                                ref REDEMPTION_OBJPARAM,
                                                true,
                                                "SUBJECT", ""
                                                 );

                                    // Get PST file size 
                                    nPstSplitSize = -1;
                                    // SPLITSIZE is given in gigabytes. A missing value leaves -1,
                                    // which turns the size test off for this record.
                                    string sSPLIT = Util.AddItemsReadItemsfromHashTable(
                                                                false,
                                                                ref REDEMPTION_OBJPARAM,
                                                                true,
                                                                "SPLITSIZE", ""

                                    );

                                    if (!string.IsNullOrEmpty(sSPLIT))
                                    {
                                        // Convert.ToInt32 throws on text that is not a number. The
                                        // outer catch then skips the whole item, and the record
                                        // files are still deleted further on.
                                        nPstSplitSize = Convert.ToInt32(sSPLIT);
                                    }
                                    #endregion

                                    #region Declare Redemption Object objects and Set Params
                                    // At most one of these ten references is set for each record,
                                    // chosen by REDMOBJTYPE and by the target. The rest stay null,
                                    // and every shared helper below skips the null ones.
                                    Redemption.RDOMail objMail = null;
                                    Redemption.RDOContactItem objContact = null;
                                    Redemption.RDODistListItem objContactgrp = null;
                                    Redemption.RDOAppointmentItem objCalendar = null;
                                    Redemption.RDOTaskItem objTasks = null;

                                    EmailMessage obj365Mail = null;
                                    Contact obj365Contact = null;
                                    ContactGroup obj365Contactgrp = null;
                                    Appointment obj365Calendar = null;
                                    Microsoft.Exchange.WebServices.Data.Task obj365Tasks = null;

                                    try
                                    {
                                        // rootfoldername goes to SetMailEditProperty and on to
                                        // WriteMailDataToPST as the folder name. For a PST it is
                                        // the target folder's name; for servers it is the relative
                                        // folder path.
                                        string rootfoldername = string.Empty;
                                        Redemption.RDOItems objFldItems = null;
                                        try
                                        {
                                            if (nLiveOffice365 == (int)enumLiveOffice365.SERVERLESS)
                                            {
                                                rootfoldername = objFldPST.Name;
                                            }
                                            else
                                            {
                                                rootfoldername = sFoldPath;
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        try
                                        {
                                            if (nLiveOffice365 == (int)enumLiveOffice365.SERVERLESS)
                                            {
                                                // This is the items collection of the target folder.
                                                // For server targets it stays null, because no PST
                                                // folder is held, and AssignMailContactCalProperties
                                                // releases it.
                                                objFldItems = objFldPST.Items;
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        // REDMOBJTYPE is tested by substring, in this order:
                                        // contact, distlist, calendar, task, journal. Anything
                                        // else, including an empty value, is treated as mail.
                                        string ogMailType = Util.AddItemsReadItemsfromHashTable(
                                                                false,
                                                                ref REDEMPTION_OBJPARAM,
                                                                true,
                                                                "REDMOBJTYPE", ""

                                        );

                                        try
                                        {
                                            if (ogMailType.ToLower().Contains("contact"))
                                            {
                                                if (nLiveOffice365 == (int)enumLiveOffice365.SERVERLESS)
                                                {
                                                    // The message class from Util.GetPSTMailType goes to
                                                    // Items.Add, and the new item is cast to the contact
                                                    // type. If the class yields another kind of item,
                                                    // the cast throws and the outer catch skips the
                                                    // record.
                                                    objContact = (Redemption.RDOContactItem)objFldItems.Add(Util.GetPSTMailType(sType, "IPM"));

                                                }
                                                else if ((nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS))
                                                {
                                                    // For server uploads, the item kind must match the
                                                    // target folder type. A contact can only go to a
                                                    // contact folder, and so on. A mismatch deletes the
                                                    // staged files and skips the item.
                                                    if (Util.GetPSTMailType(sFldType, "IPM").ToLower().Contains("contact"))
                                                    {
                                                        obj365Contact = new Contact(OFFICE365_SERVICE);
                                                    }
                                                    else
                                                    {
                                                        Util.DeleteFile(s);
                                                        Util.DeleteFile(sEmlpath_new);
                                                        continue;
                                                    }
                                                }
                                            }
                                            else if (ogMailType.ToLower().Contains("distlist"))
                                            {
                                                if (nLiveOffice365 == (int)enumLiveOffice365.SERVERLESS)
                                                {
                                                    objContactgrp = (Redemption.RDODistListItem)objFldItems.Add(Util.GetPSTMailType(sType, "IPM"));

                                                }
                                                else if ((nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS))
                                                {
                                                    if (Util.GetPSTMailType(sFldType, "IPM").ToLower().Contains("distlist"))
                                                    {
                                                        obj365Contactgrp = new ContactGroup(OFFICE365_SERVICE);
                                                    }
                                                    else
                                                    {
                                                        Util.DeleteFile(s);
                                                        Util.DeleteFile(sEmlpath_new);
                                                        continue;
                                                    }
                                                }
                                            }
                                            else if (ogMailType.ToLower().Contains("calendar"))
                                            {
                                                if (nLiveOffice365 == (int)enumLiveOffice365.SERVERLESS)
                                                {
                                                    objCalendar = (Redemption.RDOAppointmentItem)objFldItems.Add(Util.GetPSTMailType(sType, "IPM"));

                                                }
                                                else if ((nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS))
                                                {
                                                    // Calendar items accept a folder class that contains
                                                    // either "calendar" or "appointment".
                                                    if (Util.GetPSTMailType(sFldType, "IPM").ToLower().Contains("calendar")
                                                        || Util.GetPSTMailType(sFldType, "IPM").ToLower().Contains("appointment"))
                                                    {
                                                        obj365Calendar = new Appointment(OFFICE365_SERVICE);
                                                    }
                                                    else
                                                    {
                                                        Util.DeleteFile(s);
                                                        Util.DeleteFile(sEmlpath_new);
                                                        continue;
                                                    }
                                                }
                                            }
                                            else if (ogMailType.ToLower().Contains("task"))
                                            {
                                                if (nLiveOffice365 == (int)enumLiveOffice365.SERVERLESS)
                                                {
                                                    objTasks = (Redemption.RDOTaskItem)objFldItems.Add(Util.GetPSTMailType(sType, "IPM"));

                                                }
                                                else if ((nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS))
                                                {
                                                    if (Util.GetPSTMailType(sFldType, "IPM").ToLower().Contains("task"))
                                                    {
                                                        obj365Tasks = new Microsoft.Exchange.WebServices.Data.Task(OFFICE365_SERVICE);
                                                    }
                                                    else
                                                    {
                                                        Util.DeleteFile(s);
                                                        Util.DeleteFile(sEmlpath_new);
                                                        continue;
                                                    }
                                                }
                                            }
                                            else if (ogMailType.ToLower().Contains("journal"))
                                            {
                                                if (nLiveOffice365 == (int)enumLiveOffice365.SERVERLESS)
                                                {
                                                    Redemption.RDOJournalItem objJournal = (Redemption.RDOJournalItem)objFldItems.Add(Util.GetPSTMailType(sType, "IPM"));
                                                    // The entry is written and saved through the mail object, as
                                                    // the upload below does with an EmailMessage.
                                                    objMail = objJournal;

                                                }
                                                else if ((nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS))
                                                {
                                                    if (Util.GetPSTMailType(sFldType, "IPM").ToLower().Contains("journal"))
                                                    {
                                                        // Journal records are uploaded as plain EmailMessage
                                                        // objects, because the upload path builds no
                                                        // dedicated EWS journal type.
                                                        obj365Mail = new EmailMessage(OFFICE365_SERVICE);
                                                    }
                                                    else
                                                    {
                                                        Util.DeleteFile(s);
                                                        Util.DeleteFile(sEmlpath_new);
                                                        continue;
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                if (nLiveOffice365 == (int)enumLiveOffice365.SERVERLESS)
                                                {
                                                    // Mail is the fallback for any REDMOBJTYPE not
                                                    // matched above.
                                                    objMail = objFldItems.Add(Util.GetPSTMailType(sType, "IPM"));
                                                }

                                                if ((nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS))
                                                {
                                                    // Server mail needs a folder class that contains
                                                    // "note"; mail aimed at any other folder is dropped
                                                    // along with its files.
                                                    if (Util.GetPSTMailType(sFldType, "IPM").ToLower().Contains("note"))
                                                    {
                                                        obj365Mail = new EmailMessage(OFFICE365_SERVICE);
                                                    }
                                                    else
                                                    {
                                                        Util.DeleteFile(s);
                                                        Util.DeleteFile(sEmlpath_new);
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            // An item that cannot be made in its target folder goes to the
                                            // outer catch, which leaves it out of the exported count.
                                            throw;
                                        }

                                        #region Assign Qurey Specific Properties

                                        //check of inbox or sent items
                                        SetMailEditProperty(
                                                ref objMail,
                                                ref objContact,
                                                ref objContactgrp,
                                                ref objCalendar,
                                                ref objTasks,
                                                ref obj365Mail,
                                                ref obj365Contact,
                                                ref obj365Contactgrp,
                                                ref obj365Calendar,
                                                ref obj365Tasks,
                                                rootfoldername,
                                                nLiveOffice365);

                                        string sSubject = string.Empty;
                                        string sAttStat = "";

                                        // Properties are set before GetWriteData, because the
                                        // later write steps read the SUBJECT, FROM, TO and date
                                        // values that this call stores in HashWriteDetails. The
                                        // two date strings are passed by ref, and each may be
                                        // filled from the other.
                                        AssignMailContactCalProperties(
                                                    REDEMPTION_OBJPARAM,
                                                    ref sDateRecvd,
                                                    ref sDateSent,
                                                    ref objMail,
                                                    ref objContact,
                                                    ref objContactgrp,
                                                    ref objCalendar,
                                                    ref objTasks,
                                                    rootfoldername,
                                                    ref objFldItems,
                                                    ref sSubject,
                                                    ref sAttStat,
                                                    ref obj365Mail,
                                                    ref obj365Contact,
                                                    ref obj365Contactgrp,
                                                    ref obj365Calendar,
                                                    ref obj365Tasks,
                                                    sMailboxName,
                                                    nLiveOffice365
                                            );

                                        //write data to the corresponding PST folder
                                        GetWriteData(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks, ref HashWriteDetails, sType, sSubject, sDateSent, sDateRecvd, rootfoldername, sMailboxLiveOffice365, nLiveOffice365,
                                                        sFoldPath, sFldType, sType, ref obj365Mail, ref obj365Contact, ref obj365Contactgrp, ref obj365Calendar, ref obj365Tasks);
                                        #endregion

                                        #region Dispose Redemption Data & Zero Byte Size
                                        // release the msg frm memory to avoid memory hog

                                        //Release the Redemption Objects
                                        Util.ReleaseRedmRDOMail(ref objMail);
                                        Util.ReleaseRedmRDOContact(ref objContact);
                                        Util.ReleaseRedmRDOContactgrp(ref objContactgrp);
                                        Util.ReleaseRedmRDOCalendar(ref objCalendar);
                                        Util.ReleaseRedmRDOTasks(ref objTasks);

                                        //Release 365 Objects
                                        Util.DeleteAttachmentsFromHash(ref HashWriteDetails);
                                        Util.Release365Mail(ref obj365Mail);
                                        Util.Release365Contact(ref obj365Contact);
                                        Util.Release365Contactgrp(ref obj365Contactgrp);
                                        Util.Release365Calendar(ref obj365Calendar);
                                        Util.Release365Tasks(ref obj365Tasks);

                                        if (HashWriteDetails != null)
                                        {
                                            // The write details are emptied after every record, so
                                            // no attachment list or header value carries over to
                                            // the next item.
                                            HashWriteDetails.Clear();
                                        }

                                        // Splitting applies only to PST output; server uploads
                                        // have no local file to measure.
                                        if (nLiveOffice365 == (int)enumLiveOffice365.SERVERLESS)
                                        {
                                            // The PST size is checked only every 1000 records,
                                            // because reading the file size for each item would
                                            // slow the loop. A MAPI size or memory error forces
                                            // the check at once. For example, with RecordCountVal
                                            // at 1000 and the split size set to 1, the store rolls
                                            // over once the file reaches 1073741824 bytes.
                                            if ((RecordCountVal % 1000 == 0 && RecordCountVal != 0
                                                && !MAPI_MAXI_MUM_LIMIT) || MAPI_MAXI_MUM_LIMIT)
                                            {

                                                // The counter restarts here so the next check comes
                                                // 1000 records later, whether or not a split happens
                                                // this time.
                                                RecordCountVal = 0;

                                                // The split threshold is the user's size in
                                                // gigabytes turned into bytes; for example, 2 gives
                                                // 2 * 1024 * 1024 * 1024 = 2147483648. The 1024L
                                                // literal keeps the product in long arithmetic, so
                                                // sizes of 2 GB and above do not overflow int. When
                                                // the size is -1 (no SPLITSIZE in the record), this
                                                // gives -1024^3, but that value is never compared
                                                // because of the != -1 checks.
                                                long nPstSpBytes = (nPstSplitSize * 1024L * 1024 * 1024);
                                                long FileSizebytes = 0;

                                                // With no split size, FileSizebytes stays 0 and the
                                                // size test below is false.
                                                if (nPstSplitSize != -1)
                                                {
                                                    // The \\?\ prefix lets the size call accept paths
                                                    // longer than the classic Windows path limit.
                                                    Util.GetFileSize(@"\\?\" + sPstFileName, out FileSizebytes);
                                                }

                                                // A MAPI size or memory error forces a new store
                                                // even when no split size is set.
                                                if ((FileSizebytes >= nPstSpBytes && nPstSplitSize != -1)
                                                    || MAPI_MAXI_MUM_LIMIT
                                                    )
                                                {
                                                    // The new store is created in the folder of the
                                                    // current PST. The l > 0 guard skips the split when
                                                    // the path has no folder part.
                                                    int l = sPstFileName.LastIndexOf(Path.DirectorySeparatorChar);
                                                    if (l > 0)
                                                    {
                                                        // For example, "D:\out\Box.pst" gives the folder
                                                        // "D:\out", where the new store is created.
                                                        string sSaveFileName = sPstFileName.Substring(0, l);
                                                        // Folder COM references to the old store are
                                                        // released before CreatePSTStore, which also
                                                        // disposes the session and the root. Stale
                                                        // references would otherwise point into the closed
                                                        // store.
                                                        Util.ReleaseRedmRDOFolder(ref objFldPST);
                                                        Util.ReleaseRedmRDOFolders(ref objInFld);

                                                        bool bForceCreate = false;

                                                        if (MAPI_MAXI_MUM_LIMIT)
                                                        {
                                                            // After a MAPI size failure, bForceCreate reuses the
                                                            // current file name (bRetainPSTFileName). This
                                                            // reopens the store instead of searching for a fresh
                                                            // name.
                                                            bForceCreate = true;
                                                        }

                                                        // sPstFileName is passed by ref, so it holds the new
                                                        // store's path for the rest of this loop and for the
                                                        // caller. The new store is named after Mailboxname.
                                                        CreatePSTStore(sSaveFileName, Mailboxname, false,
                                                            ref sPstFileName, ref objRDOSession, ref objCDoPstRoot, bForceCreate);

                                                        OutPSTFileName = sPstFileName;

                                                        // The client is told the new PST name so it can show
                                                        // counts for the file now being written.
                                                        TcpServerMsg = "::" + "PSTNAME" + "::" + OutPSTFileName;
                                                        ClsTcpServer.SendMsgToClient();
                                                        OutPSTPrvFileName = OutPSTFileName;

                                                        // The folder path is rebuilt inside the new store so
                                                        // that later items land in the same folder as before
                                                        // the split; the folders made so far are those of the
                                                        // old store.
                                                        PSTFLDLIST_HASH.Clear();
                                                        // The folder class for the rebuilt path comes from
                                                        // this record's TYPE.
                                                        CreatePSTFolderHierarchy(sType, Mailboxname, sFolderPath, ref objFldPST, ref objInFld);

                                                        // The flag is cleared only after a successful
                                                        // rollover, so a failed split is tried again on the
                                                        // next item.
                                                        MAPI_MAXI_MUM_LIMIT = false;
                                                    }
                                                }
                                            }
                                        }

                                        // Count mails exported
                                        TOTAL_MAILS_EXPORTED++;
                                        // Progress goes to the client every TCP_MAIL_VERIFY_FRAME
                                        // items. For example, with a frame of 2, messages are sent
                                        // at 2, 4, 6 and so on.
                                        if (TOTAL_MAILS_EXPORTED % TCP_MAIL_VERIFY_FRAME == 0)
                                        {
                                            TcpServerMsg = "::" + "TOTAL_MAILS_EXPORTED" + "::" + TOTAL_MAILS_EXPORTED.ToString();
                                            ClsTcpServer.SendMsgToClient();
                                        }

                                        #endregion

                                    }
                                    catch (Exception ex)
                                    {
                                        //Dispose Object
                                        Util.ReleaseRedmRDOMail(ref objMail);
                                        Util.ReleaseRedmRDOContact(ref objContact);
                                        Util.ReleaseRedmRDOContactgrp(ref objContactgrp);
                                        Util.ReleaseRedmRDOCalendar(ref objCalendar);
                                        Util.ReleaseRedmRDOTasks(ref objTasks);

                                        //Release 365 Objects
                                        Util.DeleteAttachmentsFromHash(ref HashWriteDetails);
                                        Util.Release365Mail(ref obj365Mail);
                                        Util.Release365Contact(ref obj365Contact);
                                        Util.Release365Contactgrp(ref obj365Contactgrp);
                                        Util.Release365Calendar(ref obj365Calendar);
                                        Util.Release365Tasks(ref obj365Tasks);

                                        // Only the exception message is traced. The record's files
                                        // are still deleted after this catch, so a failed item is
                                        // not tried again.
                                        Util.WriteTrace("Error in GetFoldersView : " +
                                            ex.Message);
                                    }
                                    #endregion

                                    #region Delete files - Redemption file and Redemption data
                                    if (DEBUG_APPLICATION)
                                    {
                                        Util.WriteTrace("Inside GetFoldersView deleting file: " + s + "::" + sEmlpath_new);
                                    }

                                    //delete the corresponding eml file
                                    Util.DeleteFile(s);

                                    // Deleting after the write lets the folder become empty, which
                                    // is what allows the .client handshake to end the loop.
                                    Util.DeleteFile(sEmlpath_new);
                                    #endregion
                                }

                            }

                        }
                        #endregion

                        #region ASSIGN ClOSEFILE.TXT

                        if (File.Exists(Util.FormatFolderPath(sInfoFolderPath) + sCloseClientFile + ".client") &&
                            Directory.Exists(Util.FormatFolderPath(sEnumerateFolderPath)))
                        {
                            string[] dirsArr = Directory.GetFiles(sEnumerateFolderPath);
                            if (dirsArr.Length <= 0)
                            {
                                Util.ReleaseRedmRDOFolder(ref objFldPST);
                                Util.ReleaseRedmRDOFolders(ref objInFld);
                                PrvMailboxFolderPath = "";
                                // The return leaves the folders released. ExportMailsToPST then
                                // finds no cancel and returns as well.
                                return;
                            }
                        }

                        // if its cancel dispose objects and return
                        if (CANCEL_OPERATION)
                        {
                            //Release the Redemption COM Folders
                            Util.ReleaseRedmRDOFolder(ref objFldPST);
                            Util.ReleaseRedmRDOFolders(ref objInFld);

                            PrvMailboxFolderPath = "";
                            PrvMailboxname = "";

                            return;
                        }
                        #endregion

                    }
                    catch
                    {
                        // A failed pass waits 20 ms and polls again instead of leaving the loop.
                        Thread.Sleep(20);
                    }


                    #region ASSIGN ClOSEFILE.TXT

                    // The ".client" marker together with an empty staging folder means the client
                    // has finished sending this file. The folders are released and the loop ends.
                    if (File.Exists(Util.FormatFolderPath(sInfoFolderPath) + sCloseClientFile + ".client") &&
                        Directory.Exists(Util.FormatFolderPath(sEnumerateFolderPath)))
                    {
                        string[] dirsArr = Directory.GetFiles(sEnumerateFolderPath);
                        if (dirsArr.Length <= 0)
                        {
                            //Release the Redemption COM Folders
                            Util.ReleaseRedmRDOFolder(ref objFldPST);
                            Util.ReleaseRedmRDOFolders(ref objInFld);
                            PrvMailboxFolderPath = "";
                            return;
                        }
                    }
                    #endregion
                } while (!CANCEL_OPERATION);

                //Release the Redemption COM Folders
                Util.ReleaseRedmRDOFolder(ref objFldPST);
                Util.ReleaseRedmRDOFolders(ref objInFld);
                PrvMailboxFolderPath = "";
                // The loop ends this way only through a cancel, so the mailbox is forgotten, as in
                // the other cancel exits.
                PrvMailboxname = "";
            }
            catch (Exception ex)
            {
                Util.WriteTrace("GetFoldersView : " + ex.ToString());
            }
        }

        #endregion Enumerates Messages Records and writes to MailBox PST File

        #region Write Property of Items
        /// <summary>
        /// This reads the staged content file into memory, renames the record's attachments to
        /// their real names, and passes everything to WriteMailDataToPST. Afterwards all item
        /// references are released here, whatever WriteMailDataToPST did with them. On an
        /// exception, a full-store or MAPI memory error sets the size flag for the caller's split
        /// check.
        /// </summary>
        public static void GetWriteData(ref Redemption.RDOMail objMail,
                                        ref Redemption.RDOContactItem objContact,
                                        ref Redemption.RDODistListItem objContactgrp,
                                        ref Redemption.RDOAppointmentItem objCalendar,
                                        ref Redemption.RDOTaskItem objTasks,
                                        ref Hashtable HashWriteDetails,
                                        string sType,
                                        string sSubject,
                                        string sSentTime, string sReceiveTime, string sFldName, string sMailboxLiveOffice365,
                                        int nLiveOffice365,
                                        string sFolderPathPST, string sFolderType, string sMailType,
                                        ref EmailMessage obj365Mail,
                                        ref Contact obj365Contact,
                                        ref ContactGroup obj365Contactgrp,
                                        ref Appointment obj365Calendar,
                                        ref Microsoft.Exchange.WebServices.Data.Task obj365Tasks)
        {
            try
            {
                //contents to be written
                string sMaildata = string.Empty;

                #region Process Filename and folder names
                //Add eml to the emlpath input param
                string sEMLPath = Util.AddItemsReadItemsfromHashTable(
                                                            false,
                                                            ref REDEMPTION_OBJPARAM,
                                                            true,
                                                            "REDEMPFILE", ""
                                        );

                //Last Modified properly to utilize the guid compontent for multiple put
                string GUIDPROP = Util.AddItemsReadItemsfromHashTable(
                                                            false,
                                                            ref REDEMPTION_OBJPARAM,
                                                            true,
                                                            "REDEMPGUID", ""
                                        );

                // get the attachment paths
                string sAttachSeparated = Util.AddItemsReadItemsfromHashTable(
                                                            false,
                                                            ref REDEMPTION_OBJPARAM,
                                                            true,
                                                            "ATTACH", ""
                                        );

                // get the original file before it gets digested into PST.
                string strDomainMail = Util.AddItemsReadItemsfromHashTable(
                                                            false,
                                                            ref REDEMPTION_OBJPARAM,
                                                            true,
                                                            "DOMAINMAIL", ""
                                        );

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                //Attachment Path
                if (!string.IsNullOrEmpty(sAttachSeparated))
                {
                    // Attachment paths are ';'-separated and carry a ".GUID" suffix. Each file is
                    // renamed to drop the suffix, so the attachment keeps its real name. For
                    // example, "a.pdf.G1" becomes "a.pdf". A file that fails to move is left out
                    // of the list.
                    string[] Attachments = System.Text.RegularExpressions.Regex.Split(sAttachSeparated, ";");

                    foreach (string sAttachment in Attachments)
                    {
                        if (!string.IsNullOrEmpty(sAttachment))
                        {
                            // Replace removes every "." + GUID occurrence in the path, not only a
                            // trailing one.
                            string sAttAct = sAttachment.Replace("." + GUIDPROP, "");

                            try
                            {
                                // File.Move throws when the target name already exists, so a
                                // second attachment with the same real name is left out of the
                                // list.
                                File.Move(sAttachment, sAttAct);
                                sb.Append(sAttAct);
                                sb.Append(";");
                            }
                            catch
                            { }
                        }
                    }
                }
                string sfin = sb.ToString();
                //Assigning Attachments to Stream
                if (!string.IsNullOrEmpty(sfin))
                {
                    // If ATTACH is already present, Add throws, and the catch below traces the
                    // error and releases the item.
                    HashWriteDetails.Add("ATTACH", sfin);
                }

                //Read EML file
                sMaildata = Util.binary_reader(sEMLPath);

                if (DEBUG_APPLICATION)
                {
                    Util.WriteTrace("Inside GetWriteData: " + sEMLPath);
                }
                #endregion

                // DOMAINMAIL fills the sMessageID parameter, which becomes the Message-ID header
                // of a rebuilt eml. REDEMPTION_OBJPARAM is passed as HashConCalTask for the
                // contact, calendar and task setters.
                WriteMailDataToPST(sMaildata, GUIDPROP, sSubject, strDomainMail,
                            ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks, ref HashWriteDetails,
                            ref REDEMPTION_OBJPARAM, sFldName, sMailboxLiveOffice365, nLiveOffice365, sFolderPathPST,
                            sFolderType, sMailType,
                            ref obj365Mail,
                            ref obj365Contact,
                            ref obj365Contactgrp,
                            ref obj365Calendar,
                            ref obj365Tasks);

                //Release the Redemption Objects
                Util.ReleaseRedmRDOMail(ref objMail);
                Util.ReleaseRedmRDOContact(ref objContact);
                Util.ReleaseRedmRDOContactgrp(ref objContactgrp);
                Util.ReleaseRedmRDOCalendar(ref objCalendar);
                Util.ReleaseRedmRDOTasks(ref objTasks);

                //Release 365 Objects
                Util.Release365Mail(ref obj365Mail);
                Util.Release365Contact(ref obj365Contact);
                Util.Release365Contactgrp(ref obj365Contactgrp);
                Util.Release365Calendar(ref obj365Calendar);
                Util.Release365Tasks(ref obj365Tasks);


                // reset a couple of params
                Util.DeleteAttachmentsFromHash(ref HashWriteDetails);

                sMaildata = string.Empty;

            }
            catch (Exception ex)
            {
                // A full store or MAPI out-of-memory error is detected by its message text. It
                // sets MAPI_MAXI_MUM_LIMIT, and GetFoldersView then forces a new PST on the next
                // item.
                if (ex.ToString().ToLower().Contains("has reached its maximum size".ToLower())
                                || ex.ToString().ToLower().Contains("MAPI_E_NOT_ENOUGH_MEMORY".ToLower()))
                {
                    MAPI_MAXI_MUM_LIMIT = true;
                }

                Util.WriteTrace("Error in GetWriteData:: " + ex.ToString());

                //Dispose Objects
                Util.ReleaseRedmRDOMail(ref objMail);
                Util.ReleaseRedmRDOContact(ref objContact);
                Util.ReleaseRedmRDOContactgrp(ref objContactgrp);
                Util.ReleaseRedmRDOCalendar(ref objCalendar);
                Util.ReleaseRedmRDOTasks(ref objTasks);

                //Release 365 Objects
                Util.Release365Mail(ref obj365Mail);
                Util.Release365Contact(ref obj365Contact);
                Util.Release365Contactgrp(ref obj365Contactgrp);
                Util.Release365Calendar(ref obj365Calendar);
                Util.Release365Tasks(ref obj365Tasks);

                Util.DeleteAttachmentsFromHash(ref HashWriteDetails);
            }
        }
        #endregion Enumerates Messages Folders and writes to MailBox PST File

        #region CDOPST Write to PST
        /// <summary>
        /// Sets the sent flag of the items depending on the folder
        /// </summary>
        private static void SetMailEditProperty(ref Redemption.RDOMail objMail,
                                            ref Redemption.RDOContactItem objContact,
                                            ref Redemption.RDODistListItem objContactgrp,
                                            ref Redemption.RDOAppointmentItem objAppointment,
                                            ref Redemption.RDOTaskItem objTasks,
                                            ref EmailMessage obj365Mail,
                                            ref Contact obj365Contact,
                                            ref ContactGroup obj365Contactgrp,
                                            ref Appointment obj365Calendar,
                                            ref Microsoft.Exchange.WebServices.Data.Task obj365Tasks,
                                            string sFldName, int nLiveOffice365)
        {
            // For PST items this runs twice: GetFoldersView calls it before the body is filled,
            // and WriteMailDataToPST calls it again just before the save, so the value set here is
            // the one saved. Server items get the flags property only on this first call.
            try
            {
                // for setting read property - drafts
                if (!string.IsNullOrEmpty(sFldName) && sFldName.ToLower() == "drafts")
                {
                    // Only a folder named exactly "drafts", in any case, marks items as unsent.
                    // Every other folder, including an empty name, marks them as sent.
                    if (objMail != null)
                        objMail.Sent = false;

                    if (objContact != null)
                        objContact.Sent = false;

                    if (objAppointment != null)
                    {
                        objAppointment.Sent = false;
                    }

                    if (objTasks != null)
                    {
                        objTasks.Sent = false;
                    }
                }
                // sent items
                else
                {
                    if (objMail != null)
                        objMail.Sent = true;

                    if (objContact != null)
                        objContact.Sent = true;

                    if (objAppointment != null)
                    {
                        objAppointment.Sent = true;
                    }

                    if (objTasks != null)
                    {
                        objTasks.Sent = true;
                    }

                    // for setting sent property - sent items
                    if (nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS)
                    {
                        // Property tag 0x0E07 is the MAPI message flags property. It is set to 1
                        // on uploaded items, except for items in a Drafts folder.
                        ExtendedPropertyDefinition PidTagMessageFlags = new ExtendedPropertyDefinition(0xE07, MapiPropertyType.Integer);
                        if (obj365Mail != null)
                        {
                            obj365Mail.SetExtendedProperty(PidTagMessageFlags, 1);
                        }

                        if (obj365Contact != null)
                        {
                            obj365Contact.SetExtendedProperty(PidTagMessageFlags, 1);
                        }

                        if (obj365Contactgrp != null)
                        {
                            obj365Contactgrp.SetExtendedProperty(PidTagMessageFlags, 1);
                        }

                        if (obj365Calendar != null)
                        {
                            obj365Calendar.SetExtendedProperty(PidTagMessageFlags, 1);
                        }

                        if (obj365Tasks != null)
                        {
                            obj365Tasks.SetExtendedProperty(PidTagMessageFlags, 1);
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This writes one text into whichever item references are set. bHtmlBody chooses Body or
        /// HTMLBody for Redemption items, while server items always get a MessageBody built from
        /// the text.
        /// </summary>
        private static void SetRedemptionObjectBody(ref Redemption.RDOMail objMail,
                                        ref Redemption.RDOContactItem objContact,
                                        ref Redemption.RDODistListItem objContactgrp,
                                        ref Redemption.RDOAppointmentItem objAppointment,
                                        ref Redemption.RDOTaskItem objTasks,
                                        ref EmailMessage obj365Mail,
                                        ref Contact obj365Contact,
                                        ref ContactGroup obj365Contactgrp,
                                        ref Appointment obj365Calendar,
                                        ref Microsoft.Exchange.WebServices.Data.Task obj365Tasks,
                                        ref string sInData, bool bHtmlBody)
        {
            try
            {
                // A failing assignment aborts the rest silently, because the catch below is empty,
                // so the references after it in the list get no body.
                if (!bHtmlBody)
                {
                    if (objMail != null)
                        objMail.Body = sInData;

                    if (objContact != null)
                        objContact.Body = sInData;

                    if (objContactgrp != null)
                        objContactgrp.Body = sInData;

                    if (objAppointment != null)
                        objAppointment.Body = sInData;

                    if (objTasks != null)
                        objTasks.Body = sInData;

                    if (obj365Mail != null)
                    {
                        obj365Mail.Body = new MessageBody(sInData);
                    }

                    if (obj365Contact != null)
                    {
                        obj365Contact.Body = new MessageBody(sInData);
                    }

                    if (obj365Contactgrp != null)
                    {
                        obj365Contactgrp.Body = new MessageBody(sInData);
                    }

                    if (obj365Calendar != null)
                    {
                        obj365Calendar.Body = new MessageBody(sInData);
                    }

                    if (obj365Tasks != null)
                    {
                        obj365Tasks.Body = new MessageBody(sInData);
                    }
                }
                else if (bHtmlBody)
                {
                    if (objMail != null)
                        objMail.HTMLBody = sInData;

                    if (objContact != null)
                        objContact.HTMLBody = sInData;

                    if (objContactgrp != null)
                        objContactgrp.HTMLBody = sInData;

                    if (objAppointment != null)
                        objAppointment.HTMLBody = sInData;

                    if (objTasks != null)
                        objTasks.HTMLBody = sInData;

                    if (obj365Mail != null)
                    {
                        obj365Mail.Body = new MessageBody(sInData);
                    }

                    if (obj365Contact != null)
                    {
                        obj365Contact.Body = new MessageBody(sInData);
                    }

                    if (obj365Contactgrp != null)
                    {
                        obj365Contactgrp.Body = new MessageBody(sInData);
                    }

                    if (obj365Calendar != null)
                    {
                        obj365Calendar.Body = new MessageBody(sInData);
                    }

                    if (obj365Tasks != null)
                    {
                        obj365Tasks.Body = new MessageBody(sInData);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// This loads the item from a file path. Redemption items import it as RFC822 MIME, and
        /// server items are filled by the Office365 helpers. The contact helper takes both contact
        /// and group, and it is called once for each of them that is set.
        /// </summary>
        private static void SetRedemptionObjectImport(ref Redemption.RDOMail objMail,
                                ref Redemption.RDOContactItem objContact,
                                ref Redemption.RDODistListItem objContactgrp,
                                ref Redemption.RDOAppointmentItem objAppointment,
                                ref Redemption.RDOTaskItem objTasks,
                                ref EmailMessage obj365Mail,
                                ref Contact obj365Contact,
                                ref ContactGroup obj365Contactgrp,
                                ref Appointment obj365Calendar,
                                ref Microsoft.Exchange.WebServices.Data.Task obj365Tasks,
                                string sFilepath)
        {
            try
            {
                if (objMail != null)
                    objMail.Import(sFilepath, Redemption.rdoSaveAsType.olRFC822);

                if (objContact != null)
                    objContact.Import(sFilepath, Redemption.rdoSaveAsType.olRFC822);

                if (objContactgrp != null)
                    objContactgrp.Import(sFilepath, Redemption.rdoSaveAsType.olRFC822);

                if (objAppointment != null)
                    objAppointment.Import(sFilepath, Redemption.rdoSaveAsType.olRFC822);

                if (objTasks != null)
                    objTasks.Import(sFilepath, Redemption.rdoSaveAsType.olRFC822);

                if (obj365Mail != null)
                {
                    Office365.Set365MailBodyFromFile(ref obj365Mail, sFilepath);
                }

                if (obj365Contact != null)
                {
                    Office365.Set365ContactBodyFromFile(ref obj365Contact, ref obj365Contactgrp, sFilepath);
                }

                if (obj365Contactgrp != null)
                {
                    Office365.Set365ContactBodyFromFile(ref obj365Contact, ref obj365Contactgrp, sFilepath);
                }

                if (obj365Calendar != null)
                {
                    Office365.Set365CalendarBodyFromFile(ref obj365Calendar, sFilepath);
                }

                if (obj365Tasks != null)
                {
                    Office365.Set365TasksBodyFromFile(ref obj365Tasks, sFilepath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the received time and saves the items
        /// </summary>
        private static void SaveRedemptionObject(ref Redemption.RDOMail objMail,
                                            ref Redemption.RDOContactItem objContact,
                                            ref Redemption.RDODistListItem objContactgrp,
                                            ref Redemption.RDOAppointmentItem objAppointment,
                                            ref Redemption.RDOTaskItem objTasks,
                                            ref EmailMessage obj365Mail,
                                            ref Contact obj365Contact,
                                            ref ContactGroup obj365Contactgrp,
                                            ref Appointment obj365Calendar,
                                            ref Microsoft.Exchange.WebServices.Data.Task obj365Tasks,
                                            DateTime dtRecvd, int nLiveOffice365
                    )
        {
            // A failed save leaves the item unsaved and writes no trace. Only full-store and
            // memory errors leave a mark, through MAPI_MAXI_MUM_LIMIT.
            try
            {
                // Setting ReceivedTime may throw for some item kinds. That is ignored so the save
                // still runs.
                if (objMail != null)
                {
                    try
                    {
                        objMail.ReceivedTime = dtRecvd;
                    }
                    catch
                    {

                    }

                    if (nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS)
                    {
                        obj365Mail.Save();
                    }
                    else
                    {
                        objMail.Save();
                    }
                }

                // Contacts and groups choose the save by target and test for null inside, so only
                // the reference that matches the target is saved.
                if (objContact != null || obj365Contact != null)
                {
                    if (nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS)
                    {
                        if (obj365Contact != null)
                        {
                            obj365Contact.Save();
                        }
                    }
                    else
                    {
                        if (objContact != null)
                        {
                            objContact.Save();
                        }

                    }
                }

                if (objContactgrp != null || obj365Contactgrp != null)
                {
                    if (nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS)
                    {
                        if (obj365Contactgrp != null)
                        {
                            obj365Contactgrp.Save();
                        }
                    }
                    else
                    {
                        if (objContactgrp != null)
                        {
                            objContactgrp.Save();
                        }

                    }
                }

                if (objAppointment != null)
                {
                    if (nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS)
                    {
                        obj365Calendar.Save();
                    }
                    else
                    {
                        objAppointment.Save();
                    }
                }

                if (objTasks != null)
                {
                    if (nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS)
                    {
                        obj365Tasks.Save();
                    }
                    else
                    {
                        objTasks.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                // The same size and memory error check as in GetWriteData; it triggers a new PST.
                if (ex.ToString().ToLower().Contains("has reached its maximum size".ToLower())
                                || ex.ToString().ToLower().Contains("MAPI_E_NOT_ENOUGH_MEMORY".ToLower()))
                {
                    MAPI_MAXI_MUM_LIMIT = true;
                }
            }
        }

        /// <summary>
        /// This copies the record's read state, priority, subject, dates, sender and recipients
        /// into the item references. It also mirrors SUBJECT, DATESENT, DATERECEIVED, FROM and TO
        /// into the static HashWriteDetails for the later eml rebuild. Each group of setters has
        /// its own try, so one failure skips only that group. The record's charset and code page
        /// values are left in static fields.
        /// </summary>
        public static void AssignMailContactCalProperties(Hashtable HASHMAIL,
                                                            ref string sDateRecvd,
                                                            ref string sDateSent,
                                                            ref Redemption.RDOMail objMail,
                                                            ref Redemption.RDOContactItem objContact,
                                                            ref Redemption.RDODistListItem objContactgrp,
                                                            ref Redemption.RDOAppointmentItem objCalendar,
                                                            ref Redemption.RDOTaskItem objTasks,
                                                            string sFldName,
                                                            ref Redemption.RDOItems objFldItems,
                                                            ref string sSubject,
                                                            ref string sAttStat,
                                                            ref EmailMessage obj365Mail,
                                                            ref Contact obj365Contact,
                                                            ref ContactGroup obj365Contactgrp,
                                                            ref Appointment obj365Calendar,
                                                            ref Microsoft.Exchange.WebServices.Data.Task obj365Tasks,
                                                            string sMailboxName, int nLiveOffice365)
        {
            try
            {
                // The folder items collection is released early, so the COM reference is not held
                // through the property work.
                if (objFldItems != null)
                {
                    Marshal.ReleaseComObject(objFldItems);
                    // The caller's variable is set to null, so no later step uses the released
                    // collection.
                    objFldItems = null;
                }
            }
            catch
            {
            }

            try
            {
                // Set the unread property
                string sRdProperty = Util.AddItemsReadItemsfromHashTable(
                            false,
                            ref HASHMAIL,
                            true,
                            "UNREAD", ""

                );
                // UNREAD is "true" or "false" in any case. EWS IsRead is the opposite of
                // Redemption UnRead.
                if (!string.IsNullOrEmpty(sRdProperty) && sRdProperty.ToLower() == "false")
                {
                    try
                    {
                        if (objMail != null)
                            objMail.UnRead = false;

                        if (objContact != null)
                            objContact.UnRead = false;

                        if (objContactgrp != null)
                            objContactgrp.UnRead = false;

                        if (objCalendar != null)
                            objCalendar.UnRead = false;

                        if (objTasks != null)
                            objTasks.UnRead = false;

                        if (obj365Mail != null)
                        {
                            obj365Mail.IsRead = true;
                        }
                    }
                    catch
                    {
                    }
                }
                else if (!string.IsNullOrEmpty(sRdProperty) && sRdProperty.ToLower() == "true")
                {
                    try
                    {
                        if (objMail != null)
                            objMail.UnRead = true;

                        if (objContact != null)
                            objContact.UnRead = true;

                        if (objContactgrp != null)
                            objContactgrp.UnRead = true;

                        if (objCalendar != null)
                            objCalendar.UnRead = true;

                        if (objTasks != null)
                            objTasks.UnRead = true;

                        if (obj365Mail != null)
                        {
                            obj365Mail.IsRead = false;
                        }
                    }
                    catch
                    {
                    }
                }

                // Set the Message Priority
                string sPriority = Util.AddItemsReadItemsfromHashTable(
                                false,
                                ref HASHMAIL,
                                true,
                                "PRIORITY", ""

                );
                if (!string.IsNullOrEmpty(sPriority))
                {
                    try
                    {
                        // For example, "2" is applied as it is to both kinds of item, "12" is
                        // ignored, and "x" throws and is ignored.
                        int nPRIORITY = Convert.ToInt32(sPriority);
                        // Only priority values 0 to 9 are applied. Anything else, or text that is
                        // not a number, keeps the default.
                        if (nPRIORITY >= 0 && nPRIORITY < 10)
                        {
                            if (objMail != null)
                                objMail.Importance = nPRIORITY;

                            if (objContact != null)
                                objContact.Importance = nPRIORITY;

                            if (objContactgrp != null)
                                objContactgrp.Importance = nPRIORITY;

                            if (objCalendar != null)
                                objCalendar.Importance = nPRIORITY;

                            if (objTasks != null)
                                objTasks.Importance = nPRIORITY;

                            if (obj365Mail != null)
                            {
                                // The number is cast straight to the EWS Importance enum, in which
                                // Low, Normal and High are 0, 1 and 2.
                                obj365Mail.Importance = (Importance)nPRIORITY;
                            }

                            if (obj365Contact != null)
                            {
                                obj365Contact.Importance = (Importance)nPRIORITY;
                            }

                            if (obj365Contactgrp != null)
                            {
                                obj365Contactgrp.Importance = (Importance)nPRIORITY;
                            }

                            if (obj365Calendar != null)
                            {
                                obj365Calendar.Importance = (Importance)nPRIORITY;
                            }

                            if (obj365Tasks != null)
                            {
                                obj365Tasks.Importance = (Importance)nPRIORITY;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // subject property
                sSubject = Util.AddItemsReadItemsfromHashTable(
                                false,
                                ref HASHMAIL,
                                true,
                                "SUBJECT", ""

                );

                // Special characters from LstSpecialCharaters are stripped from the subject. The
                // cleaned subject is written back so later steps use the same text.
                Util.ReplaceString(ref sSubject, LstSpecialCharaters, @"", @"@");

                if (HASHMAIL.ContainsKey("SUBJECT"))
                {
                    HASHMAIL["SUBJECT"] = sSubject;
                }

                try
                {
                    if (objMail != null)
                        objMail.Subject = sSubject;

                    if (objContact != null)
                        objContact.Subject = sSubject;

                    if (objContactgrp != null)
                        objContactgrp.Subject = sSubject;

                    if (objCalendar != null)
                        objCalendar.Subject = sSubject;

                    if (objTasks != null)
                        objTasks.Subject = sSubject;

                    if (obj365Mail != null)
                    {
                        obj365Mail.Subject = sSubject;
                    }

                    if (obj365Contact != null)
                    {
                        obj365Contact.Subject = sSubject;
                    }

                    if (obj365Contactgrp != null)
                    {
                        obj365Contactgrp.Subject = sSubject;
                    }

                    if (obj365Calendar != null)
                    {
                        obj365Calendar.Subject = sSubject;
                    }

                    if (obj365Tasks != null)
                    {
                        obj365Tasks.Subject = sSubject;
                    }
                }
                catch
                {
                }

                // HashWriteDetails here is the static field, not a parameter, so this method
                // writes straight into the table used by the later write steps.
                if (HashWriteDetails != null && !HashWriteDetails.ContainsKey("SUBJECT"))
                {
                    HashWriteDetails.Add("SUBJECT", sSubject);
                }
                else if (HashWriteDetails != null && HashWriteDetails.ContainsKey("SUBJECT"))
                {
                    HashWriteDetails["SUBJECT"] = sSubject;
                }


                // ATTSTAT is only handed back through sAttStat.
                sAttStat = Util.AddItemsReadItemsfromHashTable(
                                false,
                                ref HASHMAIL,
                                true,
                                "ATTSTAT", ""

                );

                //assign recepit and sent time
                if (!string.IsNullOrEmpty(sDateRecvd))
                {
                    try
                    {
                        if (objMail != null)
                        {
                            // Convert.ToDateTime parses with the current culture, so the record's
                            // date text must match the machine's format; otherwise the catch
                            // leaves the date unset.
                            objMail.ReceivedTime = Convert.ToDateTime(sDateRecvd);
                        }

                        if (objContact != null)
                        {
                            objContact.ReceivedTime = Convert.ToDateTime(sDateRecvd);
                        }

                        if (objContactgrp != null)
                        {
                            objContactgrp.ReceivedTime = Convert.ToDateTime(sDateRecvd);
                        }

                        if (objCalendar != null)
                        {
                            objCalendar.ReceivedTime = Convert.ToDateTime(sDateRecvd);
                        }

                        if (objTasks != null)
                        {
                            objTasks.ReceivedTime = Convert.ToDateTime(sDateRecvd);
                        }

                        if (nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS)
                        {
                            DateTime dtRecvd = Convert.ToDateTime(sDateRecvd);
                            // The false argument marks a received date for the EWS helper; the
                            // sent-date calls below pass true.
                            Util.AddDateTimeToOffice365(dtRecvd, false,
                                ref obj365Mail,
                                ref obj365Contact,
                                ref obj365Contactgrp,
                                ref obj365Calendar,
                                ref obj365Tasks);
                        }
                    }
                    catch
                    {
                    }
                }
                else if (!string.IsNullOrEmpty(sDateSent))
                {
                    // With no received date, the sent date stands in, so both dates are always set
                    // when either is known.
                    sDateRecvd = sDateSent;
                    try
                    {
                        if (objMail != null)
                        {
                            objMail.ReceivedTime = Convert.ToDateTime(sDateRecvd);
                        }

                        if (objContact != null)
                        {
                            objContact.ReceivedTime = Convert.ToDateTime(sDateRecvd);
                        }

                        if (objContactgrp != null)
                        {
                            objContactgrp.ReceivedTime = Convert.ToDateTime(sDateRecvd);
                        }

                        if (objCalendar != null)
                        {
                            objCalendar.ReceivedTime = Convert.ToDateTime(sDateRecvd);
                        }

                        if (objTasks != null)
                        {
                            objTasks.ReceivedTime = Convert.ToDateTime(sDateRecvd);
                        }

                        if (nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS)
                        {
                            DateTime dtRecvd = Convert.ToDateTime(sDateRecvd);
                            Util.AddDateTimeToOffice365(dtRecvd, false,
                                ref obj365Mail,
                                ref obj365Contact,
                                ref obj365Contactgrp,
                                ref obj365Calendar,
                                ref obj365Tasks);
                        }
                    }
                    catch
                    {
                    }
                }

                // store date in variables for verify.txt purpose
                if (!string.IsNullOrEmpty(sDateSent))
                {
                    try
                    {
                        if (objMail != null)
                        {
                            objMail.SentOn = Convert.ToDateTime(sDateSent);
                        }

                        if (objContact != null)
                        {
                            objContact.SentOn = Convert.ToDateTime(sDateSent);
                        }

                        if (objContactgrp != null)
                        {
                            objContactgrp.SentOn = Convert.ToDateTime(sDateSent);
                        }

                        if (objCalendar != null)
                        {
                            objCalendar.SentOn = Convert.ToDateTime(sDateSent);
                        }

                        if (objTasks != null)
                        {
                            objTasks.SentOn = Convert.ToDateTime(sDateSent);
                        }

                        if (nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS)
                        {
                            DateTime dtSent = Convert.ToDateTime(sDateSent);
                            Util.AddDateTimeToOffice365(dtSent, true,
                                ref obj365Mail,
                                ref obj365Contact,
                                ref obj365Contactgrp,
                                ref obj365Calendar,
                                ref obj365Tasks);
                        }
                    }
                    catch
                    {
                    }
                }
                else if (!string.IsNullOrEmpty(sDateRecvd))
                {
                    // Likewise, the received date stands in for a missing sent date.
                    sDateSent = sDateRecvd;
                    try
                    {
                        if (objMail != null)
                        {
                            objMail.SentOn = Convert.ToDateTime(sDateSent);
                        }

                        if (objContact != null)
                        {
                            objContact.SentOn = Convert.ToDateTime(sDateSent);
                        }

                        if (objContactgrp != null)
                        {
                            objContactgrp.SentOn = Convert.ToDateTime(sDateSent);
                        }

                        if (objCalendar != null)
                        {
                            objCalendar.SentOn = Convert.ToDateTime(sDateSent);
                        }

                        if (objTasks != null)
                        {
                            objTasks.SentOn = Convert.ToDateTime(sDateSent);
                        }

                        if (nLiveOffice365 != (int)enumLiveOffice365.SERVERLESS)
                        {
                            DateTime dtSent = Convert.ToDateTime(sDateSent);
                            Util.AddDateTimeToOffice365(dtSent, true,
                                ref obj365Mail,
                                ref obj365Contact,
                                ref obj365Contactgrp,
                                ref obj365Calendar,
                                ref obj365Tasks);
                        }
                    }
                    catch
                    {
                    }
                }

                try
                {
                    if (HashWriteDetails != null && !HashWriteDetails.ContainsKey("DATESENT"))
                    {
                        // DATESENT and DATERECEIVED must be parseable dates. If not, the catch
                        // leaves the keys unset and later code uses the current time.
                        HashWriteDetails.Add("DATESENT", Convert.ToDateTime(sDateSent));
                    }
                    else if (HashWriteDetails != null && HashWriteDetails.ContainsKey("DATESENT"))
                    {
                        HashWriteDetails["DATESENT"] = Convert.ToDateTime(sDateSent);
                    }

                    if (HashWriteDetails != null && !HashWriteDetails.ContainsKey("DATERECEIVED"))
                    {
                        HashWriteDetails.Add("DATERECEIVED", Convert.ToDateTime(sDateRecvd));
                    }
                    else if (HashWriteDetails != null && HashWriteDetails.ContainsKey("DATERECEIVED"))
                    {
                        HashWriteDetails["DATERECEIVED"] = Convert.ToDateTime(sDateRecvd);
                    }
                }
                catch
                {
                }

                #region Sender Name
                //sender name- email id
                try
                {
                    // FROM supplies SenderName, SentOnBehalfOfName and SenderEmailAddress alike;
                    // the record has no separate field for each.
                    if (objMail != null)
                    {
                        objMail.SenderName = Util.AddItemsReadItemsfromHashTable(
                                            false,
                                            ref HASHMAIL,
                                            true,
                                            "FROM", ""
                            );
                    }

                    if (objContact != null)
                    {
                        objContact.SenderName = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                );
                    }

                    if (objContactgrp != null)
                    {
                        objContactgrp.SenderName = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                );
                    }

                    if (objCalendar != null)
                    {
                        objCalendar.SenderName = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                );
                    }

                    if (objTasks != null)
                    {
                        objTasks.SenderName = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                );
                    }

                    if (obj365Mail != null && !string.IsNullOrEmpty(Util.AddItemsReadItemsfromHashTable(
                                            false,
                                            ref HASHMAIL,
                                            true,
                                            "FROM", ""
                            )))
                    {
                        if (DEBUG_APPLICATION)
                        {
                            Util.WriteTrace("FROM = " + Util.AddItemsReadItemsfromHashTable(
                                                false,
                                                ref HASHMAIL,
                                                true,
                                                "FROM", ""
                                ));
                        }

                        string recList = Util.AddItemsReadItemsfromHashTable(
                                                    false,
                                                    ref HASHMAIL,
                                                    true,
                                                    "FROM", ""
                                                    );

                        // EWS From takes one address, so only the first ';'-separated sender is
                        // used, after cleaning.
                        string[] recCol = recList.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                        // For example, FROM "a@x;b@y" gives only "a@x" after cleaning, and that
                        // value also replaces FROM in the record.
                        if (recCol.Length >= 1)
                        {
                            recList = Util.RemoveUnwantedChars(recCol[0]);
                            Util.ReplaceString(ref recList, LstSpecialCharaters, @"", @"@");
                            obj365Mail.From = new EmailAddress(recList);

                            if (HASHMAIL.ContainsKey("FROM"))
                            {
                                // Writing the value back means later reads of FROM in this method,
                                // including the copy into HashWriteDetails, use the cleaned
                                // address.
                                HASHMAIL["FROM"] = recList;
                            }

                            if (DEBUG_APPLICATION)
                            {
                                Util.WriteTrace("FROM = " + Util.RemoveUnwantedChars(recCol[0]));
                            }
                        }
                    }

                    // Both branches give server contacts and groups the FROM value as their
                    // display name, so an empty FROM gives an empty name.
                    if (!string.IsNullOrEmpty(Util.AddItemsReadItemsfromHashTable(
                                            false,
                                            ref HASHMAIL,
                                            true,
                                            "FROM", ""
                            )))
                    {
                        if (obj365Contact != null)
                        {
                            obj365Contact.DisplayName = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                            );
                        }

                        if (obj365Contactgrp != null)
                        {
                            obj365Contactgrp.DisplayName = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                            );
                        }
                    }
                    else
                    {
                        if (obj365Contact != null)
                        {
                            obj365Contact.DisplayName = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                            );
                        }

                        if (obj365Contactgrp != null)
                        {
                            obj365Contactgrp.DisplayName = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                            );
                        }
                    }
                }
                catch
                {
                }
                #endregion display 

                //other names also to set
                try
                {
                    if (objMail != null)
                    {
                        objMail.SentOnBehalfOfName = Util.AddItemsReadItemsfromHashTable(
                                            false,
                                            ref HASHMAIL,
                                            true,
                                            "FROM", ""
                            );
                    }

                    if (objContact != null)
                    {
                        objContact.SentOnBehalfOfName = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                );
                    }

                    if (objContactgrp != null)
                    {
                        objContactgrp.SentOnBehalfOfName = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                );
                    }

                    if (objCalendar != null)
                    {
                        objCalendar.SentOnBehalfOfName = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                );
                    }

                    if (objTasks != null)
                    {
                        objTasks.SentOnBehalfOfName = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                );
                    }

                }
                catch
                {
                }

                //other names also to set
                try
                {
                    if (objMail != null)
                    {
                        objMail.SenderEmailAddress = Util.AddItemsReadItemsfromHashTable(
                                            false,
                                            ref HASHMAIL,
                                            true,
                                            "FROM", ""
                            );
                    }

                    if (objContact != null)
                    {
                        objContact.SenderEmailAddress = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                );
                    }

                    if (objContactgrp != null)
                    {
                        objContactgrp.SenderEmailAddress = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                );
                    }

                    if (objCalendar != null)
                    {
                        objCalendar.SenderEmailAddress = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                );
                    }
                }
                catch
                {
                }

                try
                {

                    if (HashWriteDetails != null && !HashWriteDetails.ContainsKey("FROM"))
                    {
                        HashWriteDetails.Add("FROM", Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                                ));
                    }
                    else if (HashWriteDetails != null && HashWriteDetails.ContainsKey("FROM"))
                    {
                        HashWriteDetails["FROM"] = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "FROM", ""
                                    );
                    }
                }
                catch
                {
                }
                //to name also to set
                try
                {
                    if (objMail != null)
                    {
                        objMail.To = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "TO", ""
                        );
                    }

                    if (objContact != null)
                    {
                        objContact.To = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "TO", ""
                                    );
                    }

                    if (objContactgrp != null)
                    {
                        objContactgrp.To = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "TO", ""
                                    );
                    }

                    if (objCalendar != null)
                    {
                        objCalendar.To = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "TO", ""
                                    );
                    }

                    if (objTasks != null)
                    {
                        objTasks.To = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "TO", ""
                                    );
                    }

                    if (!string.IsNullOrEmpty(Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "TO", ""
                                    ))
                        && obj365Mail != null)
                    {
                        if (DEBUG_APPLICATION)
                        {
                            Util.WriteTrace("TO = " + Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "TO", ""
                                    ));
                        }

                        string recList = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "TO", ""
                                    );

                        // Recipients are cleaned one by one and joined with ';'. EWS gets each
                        // one as a recipient of its own; the cleaned list replaces TO in the table.
                        string[] recCol = recList.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                        // For example, TO "a@x;;b@y" drops the empty part, cleans the other two
                        // and joins them with ';'.
                        string sCleanTo = string.Empty;
                        foreach (string ss in recCol)
                        {
                            if (!string.IsNullOrEmpty(ss))
                            {
                                recList = Util.RemoveUnwantedChars(ss);
                                Util.ReplaceString(ref recList, LstSpecialCharaters, @"", @"@");
                                sCleanTo = sCleanTo + recList + ";";
                            }
                        }

                        if (!string.IsNullOrEmpty(sCleanTo))
                        {
                            // The trailing ';' added by the loop is cut before the list is split
                            // for EWS.
                            sCleanTo = sCleanTo.TrimEnd(new char[] { ';' });
                            if (obj365Mail != null)
                            {
                                // AddRange with strings adds each string as its own recipient
                                // address.
                                obj365Mail.ToRecipients.AddRange(sCleanTo.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                            }

                            if (HASHMAIL.ContainsKey("TO"))
                            {
                                HASHMAIL["TO"] = sCleanTo;
                            }

                            if (DEBUG_APPLICATION)
                            {
                                Util.WriteTrace("TO = " + Util.RemoveUnwantedChars(sCleanTo));
                            }
                        }

                    }

                }
                catch
                {
                }

                try
                {
                    if (HashWriteDetails != null && !HashWriteDetails.ContainsKey("TO"))
                    {
                        HashWriteDetails.Add("TO", Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "TO", ""
                                        ));
                    }
                    else if (HashWriteDetails != null && HashWriteDetails.ContainsKey("TO"))
                    {
                        HashWriteDetails["TO"] = Util.AddItemsReadItemsfromHashTable(
                                        false,
                                        ref HASHMAIL,
                                        true,
                                        "TO", ""
                                        );
                    }
                }
                catch
                {
                }

                //charset present in eml files
                sCharSet = Util.AddItemsReadItemsfromHashTable(
                                false,
                                ref HASHMAIL,
                                true,
                                "CHARSET1", ""

                                );

                sCharSet2 = Util.AddItemsReadItemsfromHashTable(
                                false,
                                ref HASHMAIL,
                                true,
                                "CHARSET2", ""

                                );

                //codepage present in eml files
                CodePageValue = Util.AddItemsReadItemsfromHashTable(
                                false,
                                ref HASHMAIL,
                                true,
                                "CODEPAGE1", ""

                                );

                CodePageValue2 = Util.AddItemsReadItemsfromHashTable(
                                false,
                                ref HASHMAIL,
                                true,
                                "CODEPAGE2", ""

                                );

                // HTMLCHARSET becomes the charset that ChilkatOutlookEmbeddedData gives to the
                // rebuilt eml, unless an RTF body later replaces it.
                HtmlCharset = Util.AddItemsReadItemsfromHashTable(
                                false,
                                ref HASHMAIL,
                                true,
                                "HTMLCHARSET", ""

                        );
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in AssignMailContactCalProperties" + ex.ToString());
            }
        }
        #endregion
        #region CDOPST Read & Write to PST

        /// <summary>
        /// This variant attaches only to mail, contact or calendar items and applies the count and
        /// size caps.
        /// </summary>
        public static void AddAttachmentsFromHashGUI(Hashtable HashWriteDetails,
                            ref Redemption.RDOMail objMail,
                            ref Redemption.RDOContactItem objContact,
                            ref Redemption.RDOAppointmentItem objCalendar,
                            ref string sContactPic)
        {
            try
            {
                // The picture path is reset first, so the caller sees only a picture found in this
                // list.
                sContactPic = "";
                if (HashWriteDetails != null && HashWriteDetails.ContainsKey("ATTACH"))
                {
                    string AttachmentPath = HashWriteDetails["ATTACH"].ToString();

                    if (!string.IsNullOrEmpty(AttachmentPath))
                    {
                        List<string> LstOfAttach = Util.LowMemSplit(AttachmentPath, ";", true);
                        int nCount = 0;

                        foreach (string sPath in LstOfAttach)
                        {
                            // nCount counts list entries, including empty or missing ones, so the
                            // cap can be reached before 20 files are actually added.
                            nCount++;
                            // At most 20 attachments are added to a contact or calendar item. The
                            // rest are dropped.
                            if (nCount > 20)
                            {
                                break;
                            }
                            if (!string.IsNullOrEmpty(sPath) && File.Exists(sPath))
                            {
                                string sAttachName = string.Empty;

                                // A path with no separator after its first character leaves the
                                // attachment name empty.
                                int nPos = sPath.LastIndexOf(Path.DirectorySeparatorChar);
                                if (nPos > 0)
                                {
                                    try
                                    {
                                        sAttachName = sPath.Substring(nPos + 1);
                                    }
                                    catch
                                    {
                                        sAttachName = "";
                                    }
                                }

                                try
                                {
                                    // 19922944 bytes is 19 * 1024 * 1024, that is 19 MB. The first
                                    // file above this size stops the loop, so it and every later
                                    // attachment are left out.
                                    long nMaxAttachSize = 19922944;

                                    long FileSizebytes = 0;

                                    Util.GetFileSize(@"\\?\" + sPath, out FileSizebytes);

                                    if (FileSizebytes > nMaxAttachSize)
                                    {
                                        break;
                                    }
                                }
                                catch
                                {
                                }

                                // A contact picture is held back for the contact setter. For a
                                // calendar item the same file is attached like any other.
                                if (objContact != null && !string.IsNullOrEmpty(sPath) && sPath.ToLower().Contains("ContactPicture".ToLower()))
                                {
                                    sContactPic = sPath;
                                }
                                else
                                {
                                    try
                                    {
                                        if (objMail != null)
                                        {
                                            // When objMail and objContact point at the same item,
                                            // as in CreateMSGStore, the else-if chain adds the
                                            // file only once, through objMail.
                                            objMail.Attachments.Add(sPath, ATTACH_BY_VALUE, 1, sAttachName);
                                        }
                                        else if (objContact != null)
                                        {
                                            objContact.Attachments.Add(sPath, ATTACH_BY_VALUE, 1, sAttachName);
                                        }
                                        else if (objCalendar != null)
                                        {
                                            objCalendar.Attachments.Add(sPath, ATTACH_BY_VALUE, 1, sAttachName);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Util.WriteTrace("Error in AddAttachmentsFromHash : " + ex.ToString());
                                    }
                                }
                            }
                        }
                        LstOfAttach.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in AddAttachmentsFromHash : " + ex.ToString());
            }
        }

        /// <summary>
        /// This adds every staged attachment to the single item reference that is set, restores
        /// inline-image Content-IDs from the body text, and returns a contact picture separately.
        /// Unlike the GUI variant, it has no count or size cap.
        /// </summary>
        public static void AddAttachmentsFromHash(Hashtable HashWriteDetails,
                                        ref Redemption.RDOMail objMail,
                                        ref Redemption.RDOContactItem objContact,
                                        ref Redemption.RDODistListItem objContactgrp,
                                        ref Redemption.RDOAppointmentItem objCalendar,
                                        ref Redemption.RDOTaskItem objTasks,
                                        ref EmailMessage obj365Mail,
                                        ref Contact obj365Contact,
                                        ref ContactGroup obj365Contactgrp,
                                        ref Appointment obj365Calendar,
                                        ref Microsoft.Exchange.WebServices.Data.Task obj365Tasks, ref string sContactPic,
                                        string sMailData)
        {
            try
            {
                sContactPic = "";
                if (HashWriteDetails != null && HashWriteDetails.ContainsKey("ATTACH"))
                {
                    string AttachmentPath = HashWriteDetails["ATTACH"].ToString();

                    if (!string.IsNullOrEmpty(AttachmentPath))
                    {
                        List<string> LstOfAttach = Util.LowMemSplit(AttachmentPath, ";", true);
                        int nCount = 0;

                        foreach (string sPath in LstOfAttach)
                        {
                            if (!string.IsNullOrEmpty(sPath) && File.Exists(sPath))
                            {
                                string sAttachName = string.Empty;

                                int nPos = sPath.LastIndexOf(Path.DirectorySeparatorChar);
                                if (nPos > 0)
                                {
                                    try
                                    {
                                        sAttachName = sPath.Substring(nPos + 1);
                                    }
                                    catch
                                    {
                                        sAttachName = "";
                                    }
                                }

                                if (objContact != null || objContactgrp != null
                                    || obj365Contact != null || obj365Contactgrp != null)
                                {
                                    // A contact picture file is not attached. It is handed back
                                    // through sContactPic so the contact code can set it as the
                                    // picture.
                                    if (!string.IsNullOrEmpty(sPath) && sPath.ToLower().Contains("ContactPicture".ToLower()))
                                    {
                                        sContactPic = sPath;
                                        continue;
                                    }
                                }
                                try
                                {
                                    string sContentID = string.Empty;
                                    string sValByRef = string.Empty;

                                    // The Content-ID is taken from the body's src="cid:name"
                                    // reference, so inline images keep their link. For example,
                                    // src="cid:img1.png@x" yields img1.png@x, the text up to the
                                    // closing quote.
                                    if (!string.IsNullOrEmpty(sMailData) && sMailData.ToLower().Contains("src=\"cid:" + sAttachName.ToLower()))
                                    {
                                        // The match ignores case, but the ID is cut from the
                                        // original text, so its case is kept.
                                        int n = sMailData.ToLower().IndexOf("src=\"cid:" + sAttachName.ToLower());
                                        if (n >= 0)
                                        {
                                            n = n + ("src=\"cid:").Length;
                                            sValByRef = sMailData.Substring(n);

                                            // The ID ends at the next double quote; without one,
                                            // no ID is set.
                                            n = sValByRef.IndexOf(@"""");
                                            if (n >= 0)
                                            {
                                                sContentID = sValByRef.Substring(0, n);
                                            }
                                            if (!string.IsNullOrEmpty(sContentID))
                                            {
                                                string sTrimmed = sContentID.TrimEnd(new char[] { '"' });
                                                sContentID = sTrimmed.TrimEnd(new char[] { '\'' });
                                            }
                                        }
                                    }

                                    if (objMail != null)
                                    {
                                        // Redemption attachment collections are 1-based. nCount is
                                        // therefore raised once Add has succeeded, and Item(nCount)
                                        // then points at the attachment just added. For example,
                                        // the first attachment is Item(1).
                                        objMail.Attachments.Add(sPath, ATTACH_BY_VALUE, 1, sAttachName);
                                        nCount++;
                                        if (!string.IsNullOrEmpty(sContentID))
                                        {
                                            (objMail.Attachments.Item(nCount)).ContentID = sContentID;
                                        }
                                    }
                                    else if (objContact != null)
                                    {
                                        objContact.Attachments.Add(sPath, ATTACH_BY_VALUE, 1, sAttachName);
                                        nCount++;
                                        if (!string.IsNullOrEmpty(sContentID))
                                        {
                                            (objContact.Attachments.Item(nCount)).ContentID = sContentID;
                                        }
                                    }
                                    else if (objContactgrp != null)
                                    {
                                        objContactgrp.Attachments.Add(sPath, ATTACH_BY_VALUE, 1, sAttachName);
                                        nCount++;
                                        if (!string.IsNullOrEmpty(sContentID))
                                        {
                                            (objContactgrp.Attachments.Item(nCount)).ContentID = sContentID;
                                        }
                                    }
                                    else if (objCalendar != null)
                                    {
                                        objCalendar.Attachments.Add(sPath, ATTACH_BY_VALUE, 1, sAttachName);
                                        nCount++;
                                        if (!string.IsNullOrEmpty(sContentID))
                                        {
                                            (objCalendar.Attachments.Item(nCount)).ContentID = sContentID;
                                        }
                                    }
                                    else if (objTasks != null)
                                    {
                                        objTasks.Attachments.Add(sPath, ATTACH_BY_VALUE, 1, sAttachName);
                                        nCount++;
                                        if (!string.IsNullOrEmpty(sContentID))
                                        {
                                            (objTasks.Attachments.Item(nCount)).ContentID = sContentID;
                                        }
                                    }
                                    else if (obj365Mail != null)
                                    {
                                        // EWS attachment collections are 0-based. nCount is
                                        // therefore raised after AddFileAttachment, and
                                        // Attachments[nCount] is the one just added. For example,
                                        // the first attachment is [0].
                                        obj365Mail.Attachments.AddFileAttachment(sAttachName, sPath);
                                        if (!string.IsNullOrEmpty(sContentID))
                                        {
                                            obj365Mail.Attachments[nCount].ContentId = sContentID;
                                        }
                                        nCount++;
                                    }
                                    else if (obj365Contact != null)
                                    {
                                        obj365Contact.Attachments.AddFileAttachment(sAttachName, sPath);
                                        if (!string.IsNullOrEmpty(sContentID))
                                        {
                                            obj365Contact.Attachments[nCount].ContentId = sContentID;
                                        }
                                        nCount++;
                                    }
                                    else if (obj365Contactgrp != null)
                                    {
                                        obj365Contactgrp.Attachments.AddFileAttachment(sAttachName, sPath);
                                        if (!string.IsNullOrEmpty(sContentID))
                                        {
                                            obj365Contactgrp.Attachments[nCount].ContentId = sContentID;
                                        }
                                        nCount++;
                                    }
                                    else if (obj365Calendar != null)
                                    {
                                        obj365Calendar.Attachments.AddFileAttachment(sAttachName, sPath);
                                        if (!string.IsNullOrEmpty(sContentID))
                                        {
                                            obj365Calendar.Attachments[nCount].ContentId = sContentID;
                                        }
                                        nCount++;
                                    }
                                    else if (obj365Tasks != null)
                                    {
                                        obj365Tasks.Attachments.AddFileAttachment(sAttachName, sPath);
                                        if (!string.IsNullOrEmpty(sContentID))
                                        {
                                            obj365Tasks.Attachments[nCount].ContentId = sContentID;
                                        }
                                        nCount++;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An attachment whose Add fails is traced and skipped, and
                                    // nCount is not raised for it.
                                    Util.WriteTrace("Error in AddAttachmentsFromHash : " + ex.ToString());
                                }
                            }
                        }
                        LstOfAttach.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in AddAttachmentsFromHash : " + ex.ToString());
            }
        }

        /// <summary>
        /// Attachments are added from their staged files; Chilkat names each by its file name.
        /// </summary>
        public static void AddAttachmentsToChilkatFromHash(Hashtable HashWriteDetails, ref Chilkat.Email email)
        {
            try
            {
                // The Hashtable indexer returns null for a missing key, so this check also covers
                // an absent ATTACH.
                if (HashWriteDetails != null && HashWriteDetails["ATTACH"] != null)
                {
                    string AttachmentPath = HashWriteDetails["ATTACH"].ToString();

                    if (!string.IsNullOrEmpty(AttachmentPath))
                    {
                        List<string> LstOfAttach = Util.LowMemSplit(AttachmentPath, ";", true);

                        foreach (string sPath in LstOfAttach)
                        {
                            if (!string.IsNullOrEmpty(AttachmentPath) && File.Exists(sPath))
                            {
                                string sAttachName = string.Empty;

                                int nPos = sPath.LastIndexOf(Path.DirectorySeparatorChar);
                                if (nPos > 0)
                                {
                                    sAttachName = sPath.Substring(nPos + 1);
                                }
                                if (email != null)
                                {
                                    email.AddFileAttachment(sPath);
                                }
                            }
                        }
                        LstOfAttach.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in AddAttachmentsToChkatFromHash" + ex.ToString());
            }
        }


        /// <summary>
        /// This rebuilds an item's content as an eml file with Chilkat. MIME text is parsed
        /// straight from sHTMLData, while an HTML file is converted through Chilkat.Mht. Subject,
        /// sender, recipients and date are then set from HashWriteDetails. The attachment files may
        /// be added, and an eml and a matching mht are written. bAttAdded tells the caller whether
        /// any attachment went into the eml.
        /// </summary>
        public static void ChilkatOutlookEmbeddedData(string sInHtmlFilePath,
            string sInSaveEMLFilePath, string sHTMLData, Hashtable HashWriteDetails,
            ref bool bAttAdded, bool bPlainContent, bool bMHTData, string sMessageID)
        {
            Chilkat.Mht mht = null;
            Chilkat.Email email = null;
            try
            {
                // The HTML source file is needed only when the input is not MIME text.
                if (!bMHTData && !File.Exists(sInHtmlFilePath))
                {
                    return;
                }

                mht = new Chilkat.Mht();
                email = new Chilkat.Email();

                //declaring variables assignments
                bAttAdded = false;

                bool success;

                #region Unlock
                // The component is unlocked once per process. After a successful unlock the flag
                // skips further calls.
                if (!UnlockChilkat)
                {
                    // A failed unlock returns before any file is written. The flag stays false, so
                    // the next call tries the unlock again.
                    success = mht.UnlockComponent("CHILKAT_UNLOCK_CODE");
                    if (success == false)
                    {
                        Util.WriteTrace("Error in com dll" + mht.LastErrorText);
                        return;
                    }
                    UnlockChilkat = true;
                }
                #endregion

                // Overwrite any existing eml file
                email.OverwriteExisting = true;

                #region Assign Charset, codepage
                // Images are excluded from the MHT fetch, so nothing is downloaded while the HTML
                // is converted.
                mht.ExcludeImagesMatching("*");
                mht.IgnoreMustRevalidate = true;

                // The charset comes from the static HtmlCharset, set by
                // AssignMailContactCalProperties or by the RTF path of WriteMailDataToPST.
                string sCharSetVar = HtmlCharset;
                #endregion

                #region Re-generate eml using chilkat

                email.Charset = sCharSetVar;
                if (bMHTData)
                {
                    // Encoding.GetEncoding throws for a charset name it does not know. The empty
                    // catch then skips writing this item's eml.
                    byte[] bytest = Encoding.GetEncoding(sCharSetVar).GetBytes(sHTMLData);
                    email.SetFromMimeBytes2(bytest, sCharSetVar);

                    // A body that already has base64 or quoted-printable encoding is saved as is.
                    // Otherwise quoted-printable is declared, so 8-bit text survives in the eml.
                    if (email.HasHeaderMatching("Content-Transfer-Encoding", "base64", true)
                        || email.HasHeaderMatching("Content-Transfer-Encoding", "quoted-printable", true)
                        )
                    {
                        // 15-01-19 to identify mail thread in gmail, we need message id
                        if (!string.IsNullOrEmpty(sMessageID))
                        {
                            email.AddHeaderField2("Message-ID", sMessageID);
                        }

                        email.SaveEml(sInSaveEMLFilePath);
                    }
                    else
                    {
                        email.Charset = sCharSetVar;

                        email.PreferredCharset = sCharSetVar;
                        email.AddHeaderField2("Content-Transfer-Encoding", "quoted-printable");

                        // 15-01-19 to identify mail thread in gmail, we need message id
                        if (!string.IsNullOrEmpty(sMessageID))
                        {
                            email.AddHeaderField2("Message-ID", sMessageID);
                        }

                        email.SaveEml(sInSaveEMLFilePath);
                    }
                }
                else
                {
                    // convert the html file into an eml file and load it
                    mht.GetAndSaveEML(sInHtmlFilePath, sInSaveEMLFilePath);
                    // GetAndSaveEML writes the converted file, which is then loaded back so that
                    // the header steps below apply to it.
                    email.LoadEml(sInSaveEMLFilePath);
                }

                #endregion

                #region Assign subject and receivers

                if (HashWriteDetails != null && HashWriteDetails["SUBJECT"] != null)
                {
                    email.Subject = HashWriteDetails["SUBJECT"].ToString();
                }

                if (HashWriteDetails != null && HashWriteDetails["FROM"] != null)
                {
                    string sFrom = HashWriteDetails["FROM"].ToString();
                    if (!string.IsNullOrEmpty(sFrom))
                    {
                        // A name without '@' gets "<@>" appended so Chilkat accepts it as an
                        // address.
                        if (sFrom.IndexOf("@") == -1)
                        {
                            // For example, a FROM of "Sales" becomes "Sales<@>".
                            email.From = HashWriteDetails["FROM"].ToString() + "<@>";
                        }
                        else
                        {
                            email.From = HashWriteDetails["FROM"].ToString();
                        }

                    }
                }

                if (HashWriteDetails != null && HashWriteDetails["TO"] != null)
                {
                    string sTo = HashWriteDetails["TO"].ToString();
                    if (!string.IsNullOrEmpty(sTo))
                    {
                        // ';' and ',' are both accepted as recipient separators.
                        sTo = sTo.Replace(";", ",");
                        // For example, "a@x;Sales" becomes "a@x,Sales<@>" before AddMultipleTo.
                        string[] arrTo = sTo.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                        StringBuilder sbd = new StringBuilder();
                        foreach (string s1 in arrTo)
                        {
                            string sActTo = s1;
                            if (!string.IsNullOrEmpty(sActTo) && sActTo.IndexOf("@") == -1)
                            {
                                sActTo = sActTo + "<@>";
                            }
                            sbd.Append(sActTo);
                            sbd.Append(",");
                        }

                        sTo = sbd.ToString();
                        sTo = sTo.TrimEnd(new char[] { ',' });
                        email.AddMultipleTo(sTo);
                    }
                }

                if (HashWriteDetails != null && HashWriteDetails["DATESENT"] != null
                    && !string.IsNullOrEmpty(HashWriteDetails["DATESENT"].ToString()))
                {
                    try
                    {
                        DateTime dtSent = Convert.ToDateTime(HashWriteDetails["DATESENT"].ToString());
                        Chilkat.CkDateTime ckdate = new Chilkat.CkDateTime();
                        ckdate.SetFromDateTime(true, dtSent);
                        email.SetDt(ckdate);
                    }
                    catch
                    {
                    }
                }
                #endregion

                #region Add Attachments
                // Attachments go into the eml only when the save-as option says so.
                // Util.ReturnBoolean interprets the value.
                if (true == Util.ReturnBoolean(nSaveAsEmlMhtMsgHtmlTxtRtf)
                    && HashWriteDetails != null && HashWriteDetails["ATTACH"] != null)
                {
                    string AttachmentPath = HashWriteDetails["ATTACH"].ToString();

                    if (!string.IsNullOrEmpty(AttachmentPath))
                    {
                        List<string> LstOfAttach = Util.LowMemSplit(AttachmentPath, ";", true);

                        foreach (string sPath in LstOfAttach)
                        {
                            if (!string.IsNullOrEmpty(AttachmentPath) && File.Exists(sPath))
                            {
                                // This is set on the first file that exists, so one embedded
                                // attachment is enough to mark the whole set as embedded.
                                bAttAdded = true;
                                email.AddFileAttachment(sPath);
                            }
                        }
                        LstOfAttach.Clear();
                    }
                }

                #endregion

                #region Write EML File
                // 15-01-19 to identify mail thread in gmail, we need message id
                if (!string.IsNullOrEmpty(sMessageID))
                {
                    email.AddHeaderField2("Message-ID", sMessageID);
                }

                // The mht is written next to the eml, with the same name but the .mht extension.
                email.CreateTempMht(sInSaveEMLFilePath.Replace(@".eml", ".mht"));

                email.SaveEml(sInSaveEMLFilePath);

                // drop all the attachpaths
                email.DropAttachments();
                email.DropRelatedItems();

                EMLFILENAME = sInSaveEMLFilePath;

                MHTFILENAME = sInSaveEMLFilePath.Replace(@".eml", ".mht");

                GC.Collect();

                if (email != null)
                {
                    // Objects disposed here are set to null, so the finally block does not dispose
                    // them a second time.
                    email.Dispose();
                    email = null;
                }

                if (mht != null)
                {
                    mht.Dispose();
                    mht = null;
                }
                #endregion
            }
            catch
            {
            }
            finally
            {
                // The return after a failed unlock and an error skip the disposal above.
                if (email != null)
                {
                    email.Dispose();
                }

                if (mht != null)
                {
                    mht.Dispose();
                }
            }
        }

        /// <summary>
        /// This parses an email again under another charset. When the static sCharSet differs from
        /// the charset Chilkat parsed, the email is replaced by a new object, the charset text in
        /// sHTMLData is rewritten to sReplaceCharset, and ChilkatEMLHeader parses again. The new
        /// email, the mime text and the success flag go back to the caller by ref.
        /// </summary>
        private static void ReassignCharsetForChilkat(string sInHtmlFilePath,
            string sReplaceCharset, string sSearchIndxStr,
            ref string sHTMLData, bool bPlainContent, bool bMHTData, Chilkat.Mht mht,
             ref Chilkat.Email email, ref string mime, ref bool success)
        {
            try
            {
                // The email is rebuilt only when the requested charset differs from the parsed
                // one. The HTML charset declaration is rewritten before the email is parsed again.
                if (sCharSet != email.Charset)
                {
                    string sOrgCharset = email.Charset;

                    //Dispose email object and re-instantiate email object
                    if (email != null)
                    {
                        email.Dispose();
                        email = null;
                        mime = string.Empty;
                    }

                    // The new object is parsed after the charset text is swapped. For example,
                    // with sSearchIndxStr "charset=" and charsets "gb2312" to "gbk",
                    // "CHARSET=GB2312" becomes "charset=gbk".
                    email = new Chilkat.Email();

                    // chinese - replace charset and codepage
                    sHTMLData = System.Text.RegularExpressions.Regex.Replace(
                           sHTMLData,
                                sSearchIndxStr + sOrgCharset,
                                sSearchIndxStr + sReplaceCharset,
                                System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    email.Charset = sReplaceCharset;

                    // bDriectAssignment is true here, so for input that is not MHT, the MIME is
                    // generated again from sHTMLData or from the file.
                    success = ChilkatEMLHeader(sInHtmlFilePath, sHTMLData, bPlainContent,
                        mht, ref email, ref mime, true, bMHTData);
                    email.Charset = sReplaceCharset;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// This fills email from MIME and returns Chilkat's success result, or false on any
        /// exception. MHT data is parsed directly. With bDriectAssignment, MIME is made from the
        /// HTML string when bPlainContent is set, or from the file otherwise, and is handed back
        /// through mime. Without it, the mime already passed in is parsed.
        /// </summary>
        private static bool ChilkatEMLHeader(string sInHtmlFilePath, string sHTMLData, bool bPlainContent,
            Chilkat.Mht mht, ref Chilkat.Email email, ref string mime, bool bDriectAssignment, bool bMHTData)
        {
            bool bReturn = false;
            try
            {

                // Generate the EML

                // Overwrite any existing eml file
                email.OverwriteExisting = true;

                mht.ExcludeImagesMatching("*");
                mht.IgnoreMustRevalidate = true;

                // MHT data is already MIME text and is parsed directly. Otherwise MIME is produced
                // from the HTML string or from the file first.
                if (bMHTData)
                {
                    bReturn = email.SetFromMimeText(sHTMLData);
                }
                else if (bDriectAssignment)
                {
                    if (bPlainContent)
                    {
                        mime = mht.HtmlToEML(sHTMLData);
                    }
                    else
                    {
                        mime = mht.GetEML(sInHtmlFilePath);
                    }
                    bReturn = email.SetFromMimeText(mime);
                }
                else
                {
                    bReturn = email.SetFromMimeText(mime);
                }
                return bReturn;
            }
            catch
            {
                return bReturn;
            }
        }

        /// <summary>
        /// This fills the item from the staged content and saves or uploads it. The text is classed
        /// as MIME or headers, as RTF, or as anything else. MIME with real headers is rebuilt
        /// through Chilkat and imported, RTF is converted to HTML by edbconv.exe, and any other
        /// text becomes the body. Attachments, type-specific data and the sent flag follow. Then
        /// the PST item is saved or the server item is imported, and all temporary files and tables
        /// are cleared.
        /// </summary>
        public static void WriteMailDataToPST(string sMaildata, string sGuid, string sSubject, string sMessageID,
                                        ref Redemption.RDOMail objMail,
                                        ref Redemption.RDOContactItem objContact,
                                        ref Redemption.RDODistListItem objContactgrp,
                                        ref Redemption.RDOAppointmentItem objCalendar,
                                        ref Redemption.RDOTaskItem objTasks,
                                        ref Hashtable HashWriteDetails,
                                        ref Hashtable HashConCalTask,
                                        string sFldName, string sMailboxLiveOffice365,
                                        int nLiveOffice365,
                                        string sFolderPathPST, string sFolderType, string sMailType,
                                        ref EmailMessage obj365Mail,
                                        ref Contact obj365Contact,
                                        ref ContactGroup obj365Contactgrp,
                                        ref Appointment obj365Calendar,
                                        ref Microsoft.Exchange.WebServices.Data.Task obj365Tasks)
        {
            //eml, js, txt, mht files
            string sFulleml = string.Empty;

            //RTF Path
            string sFullRTF = string.Empty;

            //RTF Conversion eml path
            string sFullRTFeml = string.Empty;

            //RTF Converstion mht path
            string sFullRTFmht = string.Empty;

            //final eml path
            string sFinaleml = string.Empty;

            try
            {
                #region Define variables & set dates
                bool bresult = true;

                //Get date for not present files
                DateTime dtR = DateTime.Now;
                // dtR stays at the current time when DATERECEIVED is missing or does not parse. It
                // becomes the PST item's received time and is passed to the calendar setter.
                if (HashWriteDetails != null && HashWriteDetails["DATERECEIVED"] != null
                   && !string.IsNullOrEmpty(HashWriteDetails["DATERECEIVED"].ToString()))
                {
                    try
                    {
                        dtR = Convert.ToDateTime(HashWriteDetails["DATERECEIVED"].ToString());
                    }
                    catch
                    {
                    }
                }

                #region html to text conversion
                HtmlToText cvhtml = new HtmlToText();
                string sBodyText = string.Empty;
                #endregion
                if (DEBUG_APPLICATION)
                {
                    Util.WriteTrace("Inside WriteMailDataToPST: " + nLiveOffice365);
                }
                #endregion
                string strMailthreads = sMaildata;

                // All temporary names come from the GUID. For example, "G1" gives "G1", "G1.html",
                // "G1.eml", "G1.mht" and "G1.rtf" inside sAppData.
                sFileName = sGuid;

                //Email embedded
                if (objCalendar != null || obj365Calendar != null)
                {
                    //Calendars prefer invite messages
                    if (strMailthreads.Contains("BEGIN:"))
                    {
                        // For calendar items, a body holding "BEGIN:", as vCalendar text does, is
                        // dropped. The whole body step below is then skipped, leaving only the
                        // attachment and save steps.
                        strMailthreads = "";
                    }
                }

                // set when the attachments were added to the eml file
                bool bEmptyMail = false;

                // set when the mail is imported from the generated eml file
                bool bAttachmentsTreated = false;

                #region Write Mail data
                // An empty body goes straight to the attachment and save steps.
                if (!string.IsNullOrEmpty(strMailthreads))
                {
                    sFulleml = Util.FormatFolderPath(sAppData) + sFileName;

                    sFinaleml = Util.FormatFolderPath(sAppData) + sFileName + ".html";

                    sFullRTFeml = Util.FormatFolderPath(sAppData) + sFileName + ".eml";

                    sFullRTFmht = Util.FormatFolderPath(sAppData) + sFileName + ".mht";

                    sFullRTF = Util.FormatFolderPath(sAppData) + sFileName + ".rtf";

                    // Content that looks like MIME or headers, and is no RTF, goes through the mail
                    // path. Text without a "Received:" header near the start and without
                    // "mime-version:" is treated as plain HTML and used as the body. Real MIME is
                    // rebuilt by Chilkat and imported.
                    if ((strMailthreads.ToLower().Contains("Content-Type:".ToLower())
                            || strMailthreads.ToLower().Contains("Received:".ToLower())
                            || strMailthreads.ToLower().Contains("Content-Type: multipart".ToLower())
                            )
                        && (!strMailthreads.ToLower().Contains(@"\rtf1\")
                            && !strMailthreads.ToLower().Contains(@"\rtf\")
                            ))
                    {
                        // Only the first 20 characters are searched for "Received:"; shorter text
                        // is always taken as HTML.
                        if (strMailthreads.Length > 20)
                        {
                            // For example, HTML with a Content-Type meta tag, no "Received:" in
                            // its first 20 characters and no "mime-version:" is renamed to the
                            // .html name and used as the HTML body.
                            if (!strMailthreads.ToLower().Substring(0, 20).Contains("Received:".ToLower())
                                        && !strMailthreads.ToLower().Contains("mime-version:".ToLower()))
                            {
                                // MoveFile renames the staged body file to the .html name, and
                                // sFullRTFeml then points at that file for the existence test
                                // below.
                                bresult = Util.MoveFile(sFulleml, sFinaleml);
                                sFullRTFeml = sFinaleml;
                            }
                            else
                            {
                                // Only this branch sets bAttachmentsTreated, which later decides
                                // between importing the file and setting the body.
                                bAttachmentsTreated = true;
                                // Both bool arguments are true, marking the text as plain content
                                // and as MIME, so Chilkat parses strMailthreads directly and
                                // writes sFullRTFeml.
                                ChilkatOutlookEmbeddedData(sFinaleml, sFullRTFeml, strMailthreads, HashWriteDetails, ref bEmptyMail,
                                                           true, true, sMessageID);
                            }
                        }
                        else
                        {
                            bresult = Util.MoveFile(sFulleml, sFinaleml);
                            sFullRTFeml = sFinaleml;
                        }

                        // A failed rename falls through to the else branch, which still sets the
                        // body from the text held in memory.
                        if (bresult == true)
                        {
                            if (File.Exists(sFullRTFeml))
                            {
                                // Only mail that went through Chilkat is imported from the rebuilt
                                // eml, because only then does the file hold full MIME.
                                if ((objMail != null || obj365Mail != null) && bAttachmentsTreated)
                                {
                                    SetRedemptionObjectImport(ref objMail, ref objContact, ref objContactgrp,
                                        ref objCalendar, ref objTasks,
                                            ref obj365Mail,
                                            ref obj365Contact,
                                            ref obj365Contactgrp,
                                            ref obj365Calendar,
                                            ref obj365Tasks,
                                                sFullRTFeml);
                                }
                                else if (objMail != null || obj365Mail != null)
                                {
                                    SetRedemptionObjectBody(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks,
                                                        ref obj365Mail,
                                                        ref obj365Contact,
                                                        ref obj365Contactgrp,
                                                        ref obj365Calendar,
                                                        ref obj365Tasks,
                                                                    ref strMailthreads, true);
                                }
                                else if (objContact != null || objContactgrp != null || objCalendar != null || objTasks != null
                                    || obj365Contact != null || obj365Contactgrp != null || obj365Calendar != null || obj365Tasks != null)
                                {
                                    // Server items take the raw text. PST contacts, calendars and
                                    // tasks get text converted from HTML.
                                    if (obj365Contact != null || obj365Contactgrp != null || obj365Calendar != null || obj365Tasks != null)
                                    {
                                        sBodyText = strMailthreads;
                                    }
                                    else
                                    {
                                        sBodyText = cvhtml.Convert(strMailthreads);
                                    }

                                    SetRedemptionObjectBody(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks,
                                                    ref obj365Mail,
                                                    ref obj365Contact,
                                                    ref obj365Contactgrp,
                                                    ref obj365Calendar,
                                                    ref obj365Tasks,
                                                                ref sBodyText, false);

                                    sBodyText = string.Empty;
                                }
                            }
                        }
                        else
                        {
                            if (objMail != null || obj365Mail != null)
                            {
                                SetRedemptionObjectBody(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks,
                                                    ref obj365Mail,
                                                    ref obj365Contact,
                                                    ref obj365Contactgrp,
                                                    ref obj365Calendar,
                                                    ref obj365Tasks,
                                                                ref strMailthreads, true);
                            }
                            else if (objContact != null || objContactgrp != null || objCalendar != null || objTasks != null
                                || obj365Contact != null || obj365Contactgrp != null || obj365Calendar != null || obj365Tasks != null)
                            {
                                if (obj365Contact != null || obj365Contactgrp != null || obj365Calendar != null || obj365Tasks != null)
                                {
                                    sBodyText = strMailthreads;
                                }
                                else
                                {
                                    sBodyText = cvhtml.Convert(strMailthreads);
                                }

                                SetRedemptionObjectBody(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks,
                                                    ref obj365Mail,
                                                    ref obj365Contact,
                                                    ref obj365Contactgrp,
                                                    ref obj365Calendar,
                                                    ref obj365Tasks,
                                                                ref sBodyText, false);

                                sBodyText = string.Empty;
                            }
                        }
                    }
                    else if (strMailthreads.ToLower().Contains(@"\rtf1\")
                                || strMailthreads.ToLower().Contains(@"\rtf"))
                    {
                        Hashtable rtfObj = new Hashtable();

                        // Paragraph marks are turned into line breaks before conversion. The
                        // buffer is created at twice the input length to leave room for the longer
                        // replacements.
                        rtfObj.Add("\\pard", "\\line");
                        rtfObj.Add("\\par", "\\line");
                        rtfObj.Add(@"\r\n", "");

                        strMailthreads = Util.StringBuilderReplaceMultiple(new StringBuilder(strMailthreads, strMailthreads.Length * 2), rtfObj);

                        rtfObj.Clear();

                        // edbconv.exe converts the staged file under its .rtf name. The line-break
                        // rewrite above changes only the text in memory, which is used when the
                        // conversion yields nothing.
                        bresult = Util.MoveFile(sFulleml, sFullRTF);

                        // For example, "C:\data\" becomes "C:\data", so no trailing backslash ends
                        // up right before the closing quote of the argument.
                        string sPathVal = sAppData.Trim(new char[] { '\\' });

                        // edbconv.exe is given the RTF file and the output folder, both quoted,
                        // with inner quotes removed. It is expected to write sFinaleml as HTML.
                        string argsval = "\"" + sFullRTF.Replace("\"", "") + "\" \"" + sPathVal.Replace("\"", "") + "\"";

                        string sexecPath = Util.FormatFolderPath(ApplicationStartupPath) + @"edbconv.exe";

                        // The old .html is removed first, so any file read afterwards comes from
                        // this conversion.
                        Util.DeleteFile(sFinaleml);

                        Util.edbtoolexecute(sexecPath, argsval);

                        string sCurHtml = Util.binary_reader(sFinaleml);

                        // If the converter produced nothing, the RTF text itself is used further
                        // on.
                        if (string.IsNullOrEmpty(sCurHtml))
                        {
                            sCurHtml = strMailthreads;
                        }

                        bool bSkipParsing = true;

                        // RetrieveCharsetFromHtml also reports through bSkipParsing. A false value
                        // leads to a charset meta tag being added below.
                        HtmlCharset = Util.RetrieveCharsetFromHtml(sCurHtml, ref bSkipParsing);

                        //If Charset is missing then append the same
                        if (!bSkipParsing && !string.IsNullOrEmpty(sCurHtml))
                        {
                            if (objMail != null || obj365Mail != null)
                            {
                                if (sCurHtml.Length > 20
                                    && !sCurHtml.ToLower().Substring(0, 20).Contains("Received:".ToLower())
                                    && !sCurHtml.ToLower().Contains("mime-version:".ToLower())
                                    && !sCurHtml.ToLower().Substring(0, 20).Contains("<?xml".ToLower())
                                    && !sCurHtml.ToLower().Substring(0, 20).Contains("<xml".ToLower())
                                    && !sCurHtml.ToLower().Contains(@"\rtf1\")
                                    && !sCurHtml.ToLower().Contains(@"\rtf\")
                                    )
                                {
                                    // A charset meta tag is added to the front only for bare HTML.
                                    // Content that looks like MIME, XML or RTF is left as is.
                                    sCurHtml = "<meta charset=" + HtmlCharset + ">" + sCurHtml;
                                    // The file is rewritten, so Chilkat reads the HTML together
                                    // with the added charset tag.
                                    Util.binary_writer(sFinaleml, sCurHtml);
                                }
                            }
                        }
                        strMailthreads = sCurHtml;
                        if (objMail != null || obj365Mail != null)
                        {
                            // Mail goes through Chilkat with bMHTData set to false, so the .html
                            // file is converted and saved as sFullRTFeml.
                            ChilkatOutlookEmbeddedData(sFinaleml, sFullRTFeml, sCurHtml, HashWriteDetails, ref bEmptyMail,
                                                    false, false, sMessageID);

                        }
                        else
                        {
                            // Other item kinds use the .html file itself in the existence check
                            // below.
                            sFullRTFeml = sFinaleml;

                        }

                        if (File.Exists(sFullRTFeml))
                        {
                            if (objMail != null || obj365Mail != null)
                                SetRedemptionObjectImport(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks,
                                                    ref obj365Mail,
                                                    ref obj365Contact,
                                                    ref obj365Contactgrp,
                                                    ref obj365Calendar,
                                                    ref obj365Tasks,
                                                        sFullRTFeml);
                            else if (objContact != null || objContactgrp != null || objCalendar != null || objTasks != null ||
                                    obj365Contact != null || obj365Contactgrp != null || obj365Calendar != null || obj365Tasks != null)
                            {
                                string sLocalMail = Util.binary_reader(sFinaleml);

                                // If the conversion left RTF text, that text is turned into plain
                                // text. Otherwise the HTML is converted to text, or, for server
                                // items, used as it is.
                                if (!(sLocalMail.ToLower().Contains(@"\rtf1\")
                                    || sLocalMail.ToLower().Contains(@"\rtf\")))
                                {
                                    if (obj365Contact != null || obj365Contactgrp != null || obj365Calendar != null || obj365Tasks != null)
                                    {
                                        sBodyText = sLocalMail;
                                    }
                                    else
                                    {
                                        sBodyText = cvhtml.Convert(sLocalMail);
                                    }

                                    SetRedemptionObjectBody(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks,
                                                        ref obj365Mail,
                                                        ref obj365Contact,
                                                        ref obj365Contactgrp,
                                                        ref obj365Calendar,
                                                        ref obj365Tasks,
                                                                    ref sBodyText, false);

                                    sBodyText = string.Empty;
                                }
                                else
                                {
                                    sBodyText = Util.ConvertRTF2TEXT(strMailthreads);
                                    SetRedemptionObjectBody(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks,
                                                        ref obj365Mail,
                                                        ref obj365Contact,
                                                        ref obj365Contactgrp,
                                                        ref obj365Calendar,
                                                        ref obj365Tasks,
                                                                    ref sBodyText, false);

                                    sBodyText = string.Empty;
                                }

                                sLocalMail = string.Empty;

                            }
                        }
                        else
                        {
                            // Without any output file, the RTF text in memory is turned into plain
                            // text for the body.
                            sBodyText = Util.ConvertRTF2TEXT(strMailthreads);
                            SetRedemptionObjectBody(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks,
                                                ref obj365Mail,
                                                ref obj365Contact,
                                                ref obj365Contactgrp,
                                                ref obj365Calendar,
                                                ref obj365Tasks,
                                                            ref sBodyText, false);

                            sBodyText = string.Empty;
                        }
                    }
                    else
                    {
                        // Text that is neither MIME nor RTF is renamed to .html and used as the
                        // body: HTML for mail, and converted text for other PST items.
                        bresult = Util.MoveFile(sFulleml, sFinaleml);
                        sFullRTFeml = sFinaleml;

                        if (bresult == true)
                        {
                            if (File.Exists(sFullRTFeml))
                            {
                                if (objMail != null || obj365Mail != null)
                                {
                                    SetRedemptionObjectBody(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks,
                                                        ref obj365Mail,
                                                        ref obj365Contact,
                                                        ref obj365Contactgrp,
                                                        ref obj365Calendar,
                                                        ref obj365Tasks,
                                                                    ref strMailthreads, true);
                                }
                                else if (objContact != null || objContactgrp != null || objCalendar != null || objTasks != null
                                    || obj365Contact != null || obj365Contactgrp != null || obj365Calendar != null || obj365Tasks != null)
                                {
                                    if (obj365Contact != null || obj365Contactgrp != null || obj365Calendar != null || obj365Tasks != null)
                                    {
                                        sBodyText = strMailthreads;
                                    }
                                    else
                                    {
                                        sBodyText = cvhtml.Convert(strMailthreads);
                                    }


                                    SetRedemptionObjectBody(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks,
                                                        ref obj365Mail,
                                                        ref obj365Contact,
                                                        ref obj365Contactgrp,
                                                        ref obj365Calendar,
                                                        ref obj365Tasks,
                                                                    ref sBodyText, false);

                                    sBodyText = string.Empty;
                                }
                            }
                        }
                        else if (objMail != null || obj365Mail != null)
                        {
                            SetRedemptionObjectBody(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks,
                                                ref obj365Mail,
                                                ref obj365Contact,
                                                ref obj365Contactgrp,
                                                ref obj365Calendar,
                                                ref obj365Tasks,
                                                            ref strMailthreads, true);
                        }
                        else if (objContact != null || objContactgrp != null || objCalendar != null || objTasks != null
                            || obj365Contact != null || obj365Contactgrp != null || obj365Calendar != null || obj365Tasks != null)
                        {
                            if (obj365Contact != null || obj365Contactgrp != null || obj365Calendar != null || obj365Tasks != null)
                            {
                                sBodyText = strMailthreads;
                            }
                            else
                            {
                                sBodyText = cvhtml.Convert(strMailthreads);
                            }

                            SetRedemptionObjectBody(ref objMail, ref objContact, ref objContactgrp, ref objCalendar, ref objTasks,
                                                ref obj365Mail,
                                                ref obj365Contact,
                                                ref obj365Contactgrp,
                                                ref obj365Calendar,
                                                ref obj365Tasks,
                                                            ref sBodyText, false);

                            sBodyText = string.Empty;
                        }
                    }
                }

                #endregion

                #region Attach attachments
                if (objMail != null || objContact != null || objContactgrp != null || objCalendar != null || objTasks != null
                    || obj365Mail != null || obj365Contact != null || obj365Contactgrp != null || obj365Calendar != null
                    || obj365Tasks != null)
                {
                    string sContactPic = string.Empty;

                    // attachments already added to the eml are not added again
                    if (!bEmptyMail)
                    {
                        AddAttachmentsFromHash(HashWriteDetails, ref objMail, ref objContact, ref objContactgrp,
                                                           ref objCalendar, ref objTasks,
                                                           ref obj365Mail,
                                                           ref obj365Contact,
                                                           ref obj365Contactgrp,
                                                           ref obj365Calendar,
                                                           ref obj365Tasks, ref sContactPic, strMailthreads);
                    }

                    if (objContact != null || objContactgrp != null
                       || obj365Contact != null || obj365Contactgrp != null)
                    {
                        // The cleaned subject and the shared record table go to the contact
                        // setter, together with the held-back picture path.
                        Util.SetContactDataToRDOContact(sSubject, ref objContact, ref objContactgrp, ref obj365Contact, ref obj365Contactgrp, ref HashConCalTask,
                                                    sContactPic);
                    }

                    if (objCalendar != null || obj365Calendar != null)
                    {
                        Util.SetCalendarDataToRDOAppointment(sSubject, ref objCalendar, ref obj365Calendar, ref HashConCalTask, dtR);
                    }

                    if (objTasks != null || obj365Tasks != null)
                    {
                        Util.SetTaskDataToRDOTask(sSubject, ref objTasks, ref obj365Tasks, ref HashConCalTask);
                    }
                    // For PST items the sent flag is set again after all content steps, and the
                    // item is then saved with dtR as its received time.
                    if (nLiveOffice365 == (int)enumLiveOffice365.SERVERLESS)
                    {
                        SetMailEditProperty(
                                ref objMail,
                                ref objContact,
                                ref objContactgrp,
                                ref objCalendar,
                                ref objTasks,
                                ref obj365Mail,
                                ref obj365Contact,
                                ref obj365Contactgrp,
                                ref obj365Calendar,
                                ref obj365Tasks,
                                sFldName,
                                nLiveOffice365);

                        SaveRedemptionObject(ref objMail, ref objContact, ref objContactgrp,
                                               ref objCalendar, ref objTasks,
                                                   ref obj365Mail,
                                                   ref obj365Contact,
                                                   ref obj365Contactgrp,
                                                   ref obj365Calendar,
                                                   ref obj365Tasks, dtR, nLiveOffice365);
                    }
                    else // 365 Online
                    {
                        // Empty folder or item types default to "ipf.note". "ipm." prefixes are
                        // mapped to "ipf." for the server import.
                        if (string.IsNullOrEmpty(sFolderType))
                        {
                            sFolderType = "ipf.note";
                        }

                        if (string.IsNullOrEmpty(sMailType))
                        {
                            sMailType = "ipf.note";
                        }

                        // Both classes are turned to lowercase, and "ipm." becomes "ipf."; for
                        // example, "IPM.Appointment" is passed as "ipf.appointment".
                        Office365.Import365OnlineServer(
                                                ref OFFICE365_SERVICE, 
                                                ref obj365Mail, 
                                                ref obj365Contact,
                                                ref obj365Contactgrp,
                                                ref obj365Calendar, 
                                                ref obj365Tasks, 
                                                sFolderPathPST,
                                                sFolderType.ToLower().Replace("ipm.","ipf."),
                                                sMailType.ToLower().Replace("ipm.", "ipf."));
                    }

                    //Release the Redemption Objects
                    Util.ReleaseRedmRDOMail(ref objMail);
                    Util.ReleaseRedmRDOContact(ref objContact);
                    Util.ReleaseRedmRDOCalendar(ref objCalendar);
                    Util.ReleaseRedmRDOTasks(ref objTasks);

                    //Release 365 Objects
                    Util.Release365Mail(ref obj365Mail);
                    Util.Release365Contact(ref obj365Contact);
                    Util.Release365Calendar(ref obj365Calendar);
                    Util.Release365Tasks(ref obj365Tasks);

                    // reset a couple of params
                    Util.DeleteAttachmentsFromHash(ref HashWriteDetails);
                }
                #endregion

                #region Free Size after writing to pst

                sMaildata = string.Empty;
                strMailthreads = string.Empty;

                // All temporary companions of the GUID are deleted, whether or not each one was
                // created.
                Util.DeleteFile(sFinaleml);
                Util.DeleteFile(sFullRTFeml);
                Util.DeleteFile(sFullRTFmht);
                Util.DeleteFile(sFullRTF);

                //release files
                Util.DeleteAttachmentsFromHash(ref HashWriteDetails);

                if (HashConCalTask != null)
                {
                    // HashConCalTask is the shared record table, so this also clears
                    // REDEMPTION_OBJPARAM for the caller.
                    HashConCalTask.Clear();
                }

                #endregion
            }
            catch (Exception ex)
            {
                if (ex.ToString().ToLower().Contains("has reached its maximum size".ToLower())
                                         || ex.ToString().ToLower().Contains("MAPI_E_NOT_ENOUGH_MEMORY".ToLower()))
                {
                    MAPI_MAXI_MUM_LIMIT = true;
                }

                string sEx = ex.ToString();
                Util.WriteTrace("Error in WriteMailDataToPST:: " + sEx);

                //Dispose objects
                Util.ReleaseRedmRDOMail(ref objMail);
                Util.ReleaseRedmRDOContact(ref objContact);
                Util.ReleaseRedmRDOCalendar(ref objCalendar);
                Util.ReleaseRedmRDOTasks(ref objTasks);

                //Release 365 Objects
                Util.Release365Mail(ref obj365Mail);
                Util.Release365Contact(ref obj365Contact);
                Util.Release365Calendar(ref obj365Calendar);
                Util.Release365Tasks(ref obj365Tasks);

                //release files
                Util.DeleteAttachmentsFromHash(ref HashWriteDetails);

                Util.DeleteFile(sFinaleml);
                Util.DeleteFile(sFullRTFeml);
                Util.DeleteFile(sFullRTFmht);
                Util.DeleteFile(sFullRTF);

                if (HashConCalTask != null)
                {
                    HashConCalTask.Clear();
                }

                // A failure inside the Chilkat library sets a global flag for the caller.
                if (sEx.ToLower().Contains("ChilkatDotNet".ToLower()))
                {
                    CHILKAT_NET_ERROR = true;
                }
            }
        }


        /// <summary>
        /// This returns the record's received date when it parses, and the given fallback
        /// otherwise.
        /// </summary>
        private static DateTime GetDateReceived(Hashtable HashWriteDetails, DateTime dtRecvd)
        {
            try
            {
                if (HashWriteDetails != null && HashWriteDetails["DATERECEIVED"] != null
                   && !string.IsNullOrEmpty(HashWriteDetails["DATERECEIVED"].ToString()))
                {
                    try
                    {
                        dtRecvd = Convert.ToDateTime(HashWriteDetails["DATERECEIVED"].ToString());
                    }
                    catch
                    { }
                }
                return dtRecvd;
            }
            catch
            {
                // The outer fallback returns the current time, not the date that was passed in.
                return DateTime.Now;
            }
        }

        #region Dispose Redemption Objects
        /// <summary>
        /// A full collection with finalizers runs first, so released RCWs let go of the PST file.
        /// Then folders, store, root and session are released in that order.
        /// </summary>
        public static void DisposeRedemptionobject()
        {
            try
            {
                //Garbage Collection Collects
                GC.Collect();

                // Legacy Stream Collection
                try
                {
                    GC.WaitForPendingFinalizers();
                    GC.WaitForFullGCComplete();
                }
                catch { }

                //Releases expensive RDO objefcts upon clearing Redemption object 
                Util.ReleaseRedmRDOFolder(ref objFolderPST);

                //Release the Redemption COM Folders
                Util.ReleaseRedmRDOFolders(ref objInFolders);

                //release pst store
                Util.ReleaseRedmRDOPstStore(ref objPst);

                //Release used Redemption objects
                //Root folder FolderPST
                Util.ReleaseRedmRDOFolder(ref objCDoPstRoot);

                //Release session
                Util.ReleaseRedmRDOSession(ref objRDOSession);
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in Dispose :" + ex.ToString());
            }
        }
        #endregion

        #region Creates Folder Hierarchy

        /// <summary>
        /// Creates folder hierarchy/sub tree in CDO PST Store
        /// </summary>
        public static void CreatePSTFolderHierarchy(string sType, string sMailboxName, string sFolderPath, ref Redemption.RDOFolder objFldPST,
               ref Redemption.RDOFolders objInFld)
        {
            try
            {
                // An empty path creates nothing and leaves objFldPST as it was.
                if (!string.IsNullOrEmpty(sFolderPath))
                {
                    // The path is walked segment by segment, building "\\seg1\seg2..." to match
                    // Redemption FolderPath. The mailbox-name segment is skipped. For example,
                    // "Box\Inbox\Sub" with mailbox "Box" checks "\\Box" (skipped), then
                    // "\\Box\Inbox", then "\\Box\Inbox\Sub".
                    string[] sFtree = sFolderPath.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                    bool bFound = false;
                    string sPSTFolderPath = @"\\";
                    foreach (string s in sFtree)
                    {
                        sPSTFolderPath = sPSTFolderPath + s;
                        // The comparison ignores case, so "box" and "Box" both count as the
                        // mailbox segment.
                        if (s.ToLower() != sMailboxName.ToLower())
                        {
                            // bFound is reset for each segment. EnumeratePSTFolders sets objFldPST
                            // to the exact match, or to its parent when only the parent exists.
                            bFound = false;
                            //First Search the folders that are available in the PST folders
                            EnumeratePSTFolders(objCDoPstRoot, false, sPSTFolderPath, ref objFldPST, ref bFound);

                            // Reassign folder properly inside the PST later
                            if (!bFound)
                            {
                                // The new folder is made under the last folder found or created,
                                // or under the root when none is held yet.
                                if (objFldPST == null)
                                {
                                    objInFld = objCDoPstRoot.Folders;
                                }
                                else
                                {
                                    objInFld = objFldPST.Folders;
                                }

                                if (PSTFLDLIST_HASH != null)
                                {
                                    // PSTFLDLIST_HASH records paths already created in this store,
                                    // so a second pass does not add duplicate folders.
                                    if (!PSTFLDLIST_HASH.ContainsKey(sPSTFolderPath))
                                    {
                                        // The path is recorded before the folder is created, so a
                                        // failed creation is not tried again in this store.
                                        PSTFLDLIST_HASH.Add(sPSTFolderPath, sPSTFolderPath);

                                        // With "IPF", Util.GetPSTMailType gives a folder class, so
                                        // every new folder on the path gets the class of this item
                                        // type.
                                        CreateFoldersInPSTFile(objInFld, s, Util.GetPSTMailType(sType, "IPF"), ref objFldPST);
                                    }
                                }
                                else
                                {
                                    PSTFLDLIST_HASH.Add(sPSTFolderPath, sPSTFolderPath);

                                    CreateFoldersInPSTFile(objInFld, s, Util.GetPSTMailType(sType, "IPF"), ref objFldPST);
                                }
                            }
                        }

                        sPSTFolderPath = sPSTFolderPath + @"\";
                    }
                }
            }
            catch
            {
            }
        }
        #endregion Creates Folder Hierarchy

        #region Message Files Creation
        #region Create RDO_MSG_TYPE
        /// <summary>
        /// EML, MHT, MSG and any unknown value map to RFC822; HTML maps to MHTML.
        /// </summary>
        public static Redemption.rdoSaveAsType ReturnRDOSaveAsType(string sFileSaveAsType)
        {
            switch (sFileSaveAsType)
            {
                case "EML":
                case "MHT":
                case "MSG":
                    return Redemption.rdoSaveAsType.olRFC822_Redemption;
                case "HTML":
                    return Redemption.rdoSaveAsType.olMHTML;
                case "TXT":
                    return Redemption.rdoSaveAsType.olTXT;
                case "RTF":
                    return Redemption.rdoSaveAsType.olRTF;
            }
            return Redemption.rdoSaveAsType.olRFC822_Redemption;
        }
        #endregion
        #region Create RDO_MSG
        /// <summary>
        /// Creates a .msg file for the item
        /// and saves it in the requested format
        /// </summary>
        public static void CreateMSGStore(string sMsgFileName, string sType, string sIPMVal, string sEMLPath,
            ref Hashtable HashConCalTask, string sFileSaveAsType)
        {
            // The check only writes a trace message; the method goes on either way.
            if (Util.IsOutlookInstalled() == false)
            {
                Util.WriteTrace("ObleZoPST > Ensure that you have Outlook installed on your computer IsOutlookInstalled is false");
            }

            // The target extension is stripped and a unique ".MSG" name is chosen. The item is
            // built in that MSG first; other formats are saved from it, and the MSG is then
            // deleted.
            string sMsgExpFile = sMsgFileName.Replace("." + sFileSaveAsType, "");

            // For example, "D:\o\a.EML" with "EML" gives "D:\o\a" before the unique .MSG name is
            // chosen. The match is case-sensitive, so "a.eml" would stay as it is.
            Util.AssignPSTFileName(Util.FormatFolderPath(Util.GetFolderPath(sMsgExpFile)),
                Util.GetFileNameFolderPath(sMsgExpFile), ".MSG", ref sMsgExpFile);

            // Two sessions are opened: the first creates and writes the MSG, and the second
            // reopens the saved MSG from disk for SaveAs.
            Redemption.RDOSession objRDOSession = RedemptionLoader.new_RDOSession();

            Redemption.RDOContactItem objContact = null;

            Redemption.RDODistListItem objContactgrp = null;

            Redemption.RDOAppointmentItem objCalendar = null;

            Redemption.RDOMail objMail = null;

            Redemption.RDOSession objRDOSessionEML = RedemptionLoader.new_RDOSession();

            Redemption.RDOContactItem objeContact = null;

            Redemption.RDOAppointmentItem objeCalendar = null;

            Redemption.RDOMail objeMail = null;

            try
            {
                switch (sType)
                {
                    case "mail":
                        // MSG_FILE_FORMAT_TEMPLATE is passed as the format argument and sIPMVal as
                        // the message class.
                        objMail = objRDOSession.CreateMessageFromMsgFile(sMsgExpFile, sIPMVal, MSG_FILE_FORMAT_TEMPLATE);
                        // Mail content comes from the staged eml, which is deleted after the save.
                        objMail.Import(sEMLPath, ReturnRDOSaveAsType("EML"));

                        // for sent items
                        try
                        {
                            objMail.Sent = true;
                        }
                        catch
                        { }

                        objMail.Save();
                        Util.DeleteFile(sEMLPath);
                        break;
                    case "contact":
                        // Contacts always use the IPM.Contact class; sIPMVal is not used here.
                        objMail = objRDOSession.CreateMessageFromMsgFile(sMsgExpFile, "IPM.Contact", MSG_FILE_FORMAT_TEMPLATE);
                        // The as-cast gives the contact view of the same item, or null if the item
                        // is not a contact.
                        objContact = objMail as Redemption.RDOContactItem;
                        break;
                    case "calendar":
                        objMail = objRDOSession.CreateMessageFromMsgFile(sMsgExpFile, sIPMVal, MSG_FILE_FORMAT_TEMPLATE);
                        objCalendar = objMail as Redemption.RDOAppointmentItem;
                        break;
                    // Any other type creates no item; the method goes straight on to the cleanup
                    // steps.
                    default:
                        break;
                }

                //write attachments
                string sContactPic = string.Empty;

                if (sType == "contact" || sType == "calendar")
                {
                    // for custom properties
                    AddAttachmentsFromHashGUI(REDEMPTION_OBJPARAM,
                                           ref objMail, ref objContact, ref objCalendar, ref sContactPic);
                }
                else if (sType == "mail" && sFileSaveAsType != "MSG")
                {
                    //save as other formats EML, HTML, TXT, RTF
                    objeMail = objRDOSessionEML.GetMessageFromMsgFile(sMsgExpFile, false);
                    // SaveAs writes the requested format under the original sMsgFileName,
                    // extension included.
                    objeMail.SaveAs(sMsgFileName, ReturnRDOSaveAsType(sFileSaveAsType));
                }

                if (sType == "contact")
                {
                    Microsoft.Exchange.WebServices.Data.Contact objContactO365 = null;
                    Microsoft.Exchange.WebServices.Data.ContactGroup objContactgrpO365 = null;
                    // The EWS variables are null placeholders, because this setter takes the
                    // server and PST references together.
                    Util.SetContactDataToRDOContact("", ref objContact, ref objContactgrp, ref objContactO365,
                        ref objContactgrpO365, ref HashConCalTask, sContactPic);

                    objContact.Save();
                    if (sFileSaveAsType != "MSG")
                    {
                        //save as other formats EML, HTML, TXT, RTF
                        objeMail = objRDOSessionEML.GetMessageFromMsgFile(sMsgExpFile, false);
                        objeContact = objeMail as Redemption.RDOContactItem;
                        objeContact.SaveAs(sMsgFileName, ReturnRDOSaveAsType(sFileSaveAsType));
                    }
                }

                if (sType == "calendar")
                {
                    objCalendar.Save();
                    if (sFileSaveAsType != "MSG")
                    {
                        //save as other formats EML, HTML, TXT, RTF
                        objeMail = objRDOSessionEML.GetMessageFromMsgFile(sMsgExpFile, false);
                        objeCalendar = objeMail as Redemption.RDOAppointmentItem;
                        objeCalendar.SaveAs(sMsgFileName, ReturnRDOSaveAsType(sFileSaveAsType));
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.ToString().ToLower().Contains("Wrong OS".ToLower())
                    || ex.ToString().ToLower().Contains("CO_E_WRONGOSFORAPP".ToLower()))
                {
                    // A wrong-OS error cancels the whole export, not only this file.
                    CANCEL_OPERATION = true;
                    B_CO_E_WRONGOSFORAPP = true;
                }
                else
                {
                    B_CO_E_WRONGOSFORAPP = false;
                }

                Util.WriteTrace("Outlook in CreateMSGStore: " + ex.Message);
            }

            //Force collection to dispose temp files
            GC.Collect();

            //Legacy Stream Collection
            try
            {
                GC.WaitForPendingFinalizers();
                GC.WaitForFullGCComplete();
            }
            catch { }

            //Releases Redemption Objects
            Util.ReleaseRedmRDOMail(ref objMail);
            Util.ReleaseRedmRDOCalendar(ref objCalendar);
            Util.ReleaseRedmRDOContact(ref objContact);
            Util.ReleaseRedmRDOSession(ref objRDOSession);

            Util.ReleaseRedmRDOMail(ref objeMail);
            Util.ReleaseRedmRDOCalendar(ref objeCalendar);
            Util.ReleaseRedmRDOContact(ref objeContact);
            Util.ReleaseRedmRDOSession(ref objRDOSessionEML);

            //release .msg file also
            if (sFileSaveAsType != "MSG")
            {
                //release .msg file
                Util.DeleteFile(sMsgExpFile);
            }
        }
        #endregion
        #region Create Mht, Eml, Rtf From RDO
        /// <summary>
        /// This takes the same arguments as CreateMSGStore. sMsgFileName is the final output path,
        /// and the temporary MSG name is derived from it by removing "." plus sFileSaveAsType. The
        /// MSG is kept only when MSG itself was requested.
        /// </summary>
        public static void CreateMhtEmlFromRedemption(string sMsgFileName, string sType, string sIPMVal, string sEMLPath,
          ref Hashtable HashConCalTask, string sFileSaveAsType)
        {
            if (Util.IsOutlookInstalled() == false)
            {
                Util.WriteTrace("ObleZoPST > Ensure that you have Outlook installed on your computer IsOutlookInstalled is false");
            }

            // The same flow as CreateMSGStore: build a unique MSG, fill it, save the requested
            // format, then delete the MSG unless MSG was asked for.
            string sMsgExpFile = sMsgFileName.Replace("." + sFileSaveAsType, "");

            Util.AssignPSTFileName(Util.FormatFolderPath(Util.GetFolderPath(sMsgExpFile)),
                Util.GetFileNameFolderPath(sMsgExpFile), ".MSG", ref sMsgExpFile);

            Redemption.RDOSession objRDOSession = RedemptionLoader.new_RDOSession();

            Redemption.RDOContactItem objContact = null;

            Redemption.RDODistListItem objContactgrp = null;

            Redemption.RDOAppointmentItem objCalendar = null;

            Redemption.RDOMail objMail = null;

            Redemption.RDOSession objRDOSessionEML = RedemptionLoader.new_RDOSession();

            Redemption.RDOContactItem objeContact = null;

            Redemption.RDOAppointmentItem objeCalendar = null;

            Redemption.RDOMail objeMail = null;

            try
            {
                switch (sType)
                {
                    case "mail":
                        objMail = objRDOSession.CreateMessageFromMsgFile(sMsgExpFile, sIPMVal, MSG_FILE_FORMAT_TEMPLATE);
                        objMail.Import(sEMLPath, ReturnRDOSaveAsType("EML"));

                        // for sent items
                        try
                        {
                            objMail.Sent = true;
                        }
                        catch
                        { }

                        objMail.Save();
                        Util.DeleteFile(sEMLPath);
                        break;
                    case "contact":
                        objMail = objRDOSession.CreateMessageFromMsgFile(sMsgExpFile, "IPM.Contact", MSG_FILE_FORMAT_TEMPLATE);
                        objContact = objMail as Redemption.RDOContactItem;
                        break;
                    case "calendar":
                        objMail = objRDOSession.CreateMessageFromMsgFile(sMsgExpFile, sIPMVal, MSG_FILE_FORMAT_TEMPLATE);
                        objCalendar = objMail as Redemption.RDOAppointmentItem;
                        break;
                    default:
                        break;
                }

                //write attachments
                string sContactPic = string.Empty;

                if (sType == "contact" || sType == "calendar")
                {
                    // for custom properties
                    AddAttachmentsFromHashGUI(REDEMPTION_OBJPARAM,
                                           ref objMail, ref objContact, ref objCalendar, ref sContactPic);
                }
                else if (sType == "mail" && sFileSaveAsType != "MSG")
                {
                    //save as other formats EML, HTML, TXT, RTF
                    objeMail = objRDOSessionEML.GetMessageFromMsgFile(sMsgExpFile, false);
                    objeMail.SaveAs(sMsgFileName, ReturnRDOSaveAsType(sFileSaveAsType));
                }

                if (sType == "contact")
                {
                    Microsoft.Exchange.WebServices.Data.Contact objContactO365 = null;
                    Microsoft.Exchange.WebServices.Data.ContactGroup objContactgrpO365 = null;
                    Util.SetContactDataToRDOContact("", ref objContact, ref objContactgrp, ref objContactO365,
                        ref objContactgrpO365, ref HashConCalTask, sContactPic);

                    objContact.Save();
                    if (sFileSaveAsType != "MSG")
                    {
                        //save as other formats EML, HTML, TXT, RTF
                        objeMail = objRDOSessionEML.GetMessageFromMsgFile(sMsgExpFile, false);
                        objeContact = objeMail as Redemption.RDOContactItem;
                        objeContact.SaveAs(sMsgFileName, ReturnRDOSaveAsType(sFileSaveAsType));
                    }
                }

                if (sType == "calendar")
                {
                    objCalendar.Save();
                    if (sFileSaveAsType != "MSG")
                    {
                        //save as other formats EML, HTML, TXT, RTF
                        objeMail = objRDOSessionEML.GetMessageFromMsgFile(sMsgExpFile, false);
                        objeCalendar = objeMail as Redemption.RDOAppointmentItem;
                        objeCalendar.SaveAs(sMsgFileName, ReturnRDOSaveAsType(sFileSaveAsType));
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.ToString().ToLower().Contains("Wrong OS".ToLower())
                    || ex.ToString().ToLower().Contains("CO_E_WRONGOSFORAPP".ToLower()))
                {
                    CANCEL_OPERATION = true;
                    B_CO_E_WRONGOSFORAPP = true;
                }
                else
                {
                    B_CO_E_WRONGOSFORAPP = false;
                }

                Util.WriteTrace("Outlook in CreateMSGStore: " + ex.Message);
            }

            //Force collection to dispose temp files
            GC.Collect();

            //Legacy Stream Collection
            try
            {
                GC.WaitForPendingFinalizers();
                GC.WaitForFullGCComplete();
            }
            catch { }

            //Releases Redemption Objects
            Util.ReleaseRedmRDOMail(ref objMail);
            Util.ReleaseRedmRDOCalendar(ref objCalendar);
            Util.ReleaseRedmRDOContact(ref objContact);
            Util.ReleaseRedmRDOSession(ref objRDOSession);

            Util.ReleaseRedmRDOMail(ref objeMail);
            Util.ReleaseRedmRDOCalendar(ref objeCalendar);
            Util.ReleaseRedmRDOContact(ref objeContact);
            Util.ReleaseRedmRDOSession(ref objRDOSessionEML);

            //release .msg file also
            if (sFileSaveAsType != "MSG")
            {
                //release .msg file
                Util.DeleteFile(sMsgExpFile);
            }
        }
        #endregion
        #endregion

        #region Create new file & Verify Outlook Redemption Version Compability
        /// <summary>
        /// takes in a filename and format to be created
        /// and opens a new pst store for it
        /// </summary>
        public static bool CreatePSTStore(string sPSTLocation, string sMailboxName, bool bSplitFile, ref string sOutPSTfileName,
            ref Redemption.RDOSession objRDOSession, ref Redemption.RDOFolder root, bool bRetainPSTFileName)
        {
            try
            {
                string sPSTName = string.Empty;

                // fall back to the application folder for a drive-only location
                if (!string.IsNullOrEmpty(sPSTLocation) && sPSTLocation.Length <= 2)
                {
                    // For example, "D:" or "D" is replaced by the application folder.
                    sPSTLocation = Util.FormatFolderPath(ApplicationStartupPath);
                    Util.WriteTrace("PST New Location :: " + sPSTLocation);
                }

                sPSTLocation = Util.FormatFolderPath(sPSTLocation);

                sPSTName = sPSTLocation;

                // Characters that are not allowed in Windows file names are removed from the
                // mailbox name. For example, "a:b?" becomes "ab".
                string sMailboxNameVar = sMailboxName.Replace("<", "").Replace(">", "").Replace("/", "")
                                                .Replace("\\", "").Replace("*", "").Replace("?", "").Replace("|", "")
                                                .Replace("\"", "").Replace(":", "").Replace("\0", "");

                // If the cleaned name is empty, sPSTName stays the bare folder path.
                if (!string.IsNullOrEmpty(sMailboxNameVar))
                {
                    sPSTName = sPSTName + sMailboxNameVar + ".pst";
                }

                //Check Outlook is installed
                if (Util.IsOutlookInstalled() == false)
                {
                    Util.WriteTrace("ObleZoPST > Ensure that you have Outlook installed on your computer IsOutlookInstalled is false");
                }

                //Dispose PST Store object if its being reused
                Util.ReleaseRedmRDOFolder(ref root);
                // The previous store and session are released before a new session is made, so
                // only one store is open at a time.
                DisposeRedemptionobject();
                Thread.Sleep(100);

                //Create redemption session
                objRDOSession = RedemptionLoader.new_RDOSession();

                // An existing file gets a fresh name, unless the caller asked to keep the current
                // name, as in the split after a MAPI size error.
                if (File.Exists(sPSTName) && bRetainPSTFileName == false)
                {
                    // Util.AssignPSTFileName chooses the new name from folder, base name and
                    // extension, and writes it into sPSTName.
                    Util.AssignPSTFileName(sPSTLocation, sMailboxNameVar, ".pst", ref sPSTName);
                }
                //Retain filename
                if (bRetainPSTFileName == true && !string.IsNullOrEmpty(sOutPSTfileName))
                {
                    // Keeping the name overrides both the built name and any fresh one.
                    sPSTName = sOutPSTfileName;
                }

                //Create .pst file
                PstFilepath = sPSTName;

                // Add files and open them
                objPst = objRDOSession.LogonPstStore(sPSTName, PST_FORMAT_UNICODE, sMailboxName);

                //If checks if the file has been created - fail condition
                if (objPst == null)
                {
                    Util.ReleaseRedmRDOFolder(ref root);

                    //Disposing and garbage collecting memory
                    DisposeRedemptionobject();
                    return false;
                }

                try
                {
                    // root first gets IPMRootFolder, and is then replaced by the same folder
                    // reopened through its entry IDs with MAPI_BEST_ACCESS.
                    root = objPst.IPMRootFolder;

                    //Creates folder in redemption
                    root = objRDOSession.GetFolderFromID(objPst.IPMRootFolder.EntryID, objPst.EntryID, MAPI_BEST_ACCESS);

                    //Release pst store
                    Util.ReleaseRedmRDOPstStore(ref objPst);
                }
                catch (Exception ex)
                {
                    if (ex.ToString().ToLower().Contains("Wrong OS".ToLower())
                       || ex.ToString().ToLower().Contains("CO_E_WRONGOSFORAPP".ToLower()))
                    {
                        CANCEL_OPERATION = true;
                        B_CO_E_WRONGOSFORAPP = true;
                    }
                    else
                    {
                        B_CO_E_WRONGOSFORAPP = false;
                    }

                    Util.WriteTrace("Outlook in CreatePSTStore: " + ex.ToString());

                    Util.ReleaseRedmRDOFolder(ref root);

                    //Disposing and garbage collecting memory
                    DisposeRedemptionobject();

                    return false;
                }

                //Push output file name
                sOutPSTfileName = sPSTName;

                // Only success sets the caller's name variable; every failure leaves its old
                // value.
                return true;
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Outlook in CreatePSTStore: " + ex.ToString());

                if (ex.ToString().ToLower().Contains("Wrong OS".ToLower())
                       || ex.ToString().ToLower().Contains("CO_E_WRONGOSFORAPP".ToLower()))
                {
                    CANCEL_OPERATION = true;
                    B_CO_E_WRONGOSFORAPP = true;
                }
                else
                {
                    B_CO_E_WRONGOSFORAPP = false;
                }

                Util.ReleaseRedmRDOFolder(ref root);

                //Disposing and garbage collecting memory
                DisposeRedemptionobject();

                return false;
            }
        }


        /// <summary>
        /// takes in a filename and format to be created
        /// for version verification of outlook
        /// </summary>
        public static bool VerifyOutlookRedemptionVersion(string sPSTLocation, string sMailboxName,
            ref Redemption.RDOSession objRDOSession, ref Redemption.RDOFolder root, ref bool bNoOutlook, ref bool bWrongOS)
        {
            try
            {
                // Both out flags start as false, so the caller reads only this run's result.
                bNoOutlook = false;
                bWrongOS = false;

                string sPSTName = string.Empty;

                // fall back to the application folder for a drive-only location
                if (!string.IsNullOrEmpty(sPSTLocation) && sPSTLocation.Length <= 2)
                {
                    sPSTLocation = Util.FormatFolderPath(ApplicationStartupPath);
                }

                sPSTLocation = Util.FormatFolderPath(sPSTLocation);

                sPSTName = sPSTLocation;

                string sMailboxNameVar = sMailboxName.Replace("<", "").Replace(">", "").Replace("/", "")
                                                .Replace("\\", "").Replace("*", "").Replace("?", "").Replace("|", "")
                                                .Replace("\"", "").Replace(":", "").Replace("\0", "");

                if (!string.IsNullOrEmpty(sMailboxNameVar))
                {
                    sPSTName = sPSTName + sMailboxNameVar + ".pst";
                }

                //Check Outlook is installed
                if (Util.IsOutlookInstalled() == false)
                {
                    // Unlike CreatePSTStore, a missing Outlook is reported to the caller here, and
                    // the test still goes on.
                    bNoOutlook = true;
                }

                //Dispose PST Store object if its being reused
                Util.ReleaseRedmRDOFolder(ref root);
                // This releases the shared session and store, so any export store open at that
                // moment is closed.
                DisposeRedemptionobject();
                Thread.Sleep(100);

                //Create redemption session
                objRDOSession = RedemptionLoader.new_RDOSession();

                // A fresh name is always used here, so the test store never overwrites a real PST.
                // It is deleted on every exit path.
                Util.AssignPSTFileName(sPSTLocation, sMailboxNameVar, ".pst", ref sPSTName);

                //Create .pst file
                // Add files and open them
                objPst = objRDOSession.LogonPstStore(sPSTName, PST_FORMAT_UNICODE, sMailboxName);

                //If checks if the file has been created - fail condition
                if (objPst == null)
                {
                    Util.ReleaseRedmRDOFolder(ref root);

                    //Disposing and garbage collecting memory
                    DisposeRedemptionobject();

                    //Remove the temp file created for verification
                    Util.DeleteFile(sPSTName);
                    return false;
                }

                try
                {
                    root = objPst.IPMRootFolder;

                    //Creates folder in redemption
                    root = objRDOSession.GetFolderFromID(objPst.IPMRootFolder.EntryID, objPst.EntryID, MAPI_BEST_ACCESS);

                    //Release pst store
                    Util.ReleaseRedmRDOPstStore(ref objPst);
                }
                catch (Exception ex)
                {
                    if (ex.ToString().ToLower().Contains("Wrong OS".ToLower())
                       || ex.ToString().ToLower().Contains("CO_E_WRONGOSFORAPP".ToLower()))
                    {
                        bWrongOS = true;
                    }
                    else
                    {
                        bWrongOS = false;
                    }

                    Util.WriteTrace("Outlook in CreatePSTStore: " + ex.Message);

                    Util.ReleaseRedmRDOFolder(ref root);

                    //Disposing and garbage collecting memory
                    DisposeRedemptionobject();

                    //Remove the temp file created for verification
                    Util.DeleteFile(sPSTName);
                    return false;
                }

                //Disposing and garbage collecting memory
                DisposeRedemptionobject();

                //Remove the temp file created for verification
                Util.DeleteFile(sPSTName);
                // true means a PST could be created and its root folder opened.
                return true;
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Outlook in CreatePSTStore: " + ex.Message);
                if (ex.ToString().ToLower().Contains("Wrong OS".ToLower())
                       || ex.ToString().ToLower().Contains("CO_E_WRONGOSFORAPP".ToLower()))
                {
                    bWrongOS = true;
                }
                else
                {
                    bWrongOS = false;
                }

                Util.ReleaseRedmRDOFolder(ref root);

                //Disposing and garbage collecting memory
                DisposeRedemptionobject();

                //Remove the temp file created for verification
                Util.DeleteFile(Util.FormatFolderPath(sPSTLocation) + sMailboxName);
                // This path deletes location plus mailbox name. That name may differ from the
                // unique name chosen above.
                return false;
            }
        }

        #endregion

        #region Enumerates the items within MAPI PST Stores
        /// <summary>
        /// Enumerates the folders in PST Folders
        /// </summary>
        public static void EnumeratePSTFolders(Redemption.RDOFolder folder, bool bEnumerateAll, string sSearchPath, ref Redemption.RDOFolder objOutFolder, ref bool bFound)
        {
            try
            {
                if (folder != null)
                {
                    Redemption.RDOFolders folders = folder.Folders;
                    foreach (Redemption.RDOFolder fld in folders)
                    {
                        Redemption.RDOFolder2 f = (Redemption.RDOFolder2)fld;

                        // The folder path is turned to lowercase before decoding. For example,
                        // "\\Box\My%20Mail" decodes to "\\box\my mail".
                        string sfdrpath = System.Web.HttpUtility.UrlDecode(f.FolderPath.ToString().ToLower());
                        string sparpath = string.Empty;
                        // The parent path is the search path up to its last backslash; for
                        // "\\Box\Inbox\Sub" it is "\\Box\Inbox".
                        int fn = sSearchPath.LastIndexOf(@"\");
                        if (fn > 0)
                        {
                            sparpath = sSearchPath.Substring(0, fn);
                        }

                        // Paths are compared both raw and URL-decoded, since FolderPath may encode
                        // special characters.
                        if (f.FolderPath.ToLower() == sSearchPath.ToLower() || sfdrpath == sSearchPath.ToLower())
                        {
                            bFound = true;
                            //Return back the folder reference
                            objOutFolder = fld;
                            return;
                        }
                        else if (sparpath.ToLower() == f.FolderPath.ToString().ToLower() || sparpath.ToLower() == sfdrpath.ToLower())
                        {
                            // A folder that matches the parent is kept in objOutFolder while the
                            // search goes on, so the caller can create the missing child under it.
                            bFound = false;
                            //Return back the folder reference
                            objOutFolder = fld;
                        }
                        else
                        {
                            bFound = false;
                        }

                        // The search is depth first: each folder's subtree is searched before its
                        // next sibling, and the first exact match ends the search at every level.
                        EnumeratePSTFolders(fld, bEnumerateAll, sSearchPath, ref objOutFolder, ref bFound);
                        if (bFound)
                        {
                            return;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates required folders in the folders collection
        /// </summary>
        public static void CreateFoldersInPSTFile(Redemption.RDOFolders objFolders, string sFldName, string sType, ref Redemption.RDOFolder objOutFolder)
        {
            // The previous reference is saved, so the caller keeps a usable folder when the add
            // fails.
            Redemption.RDOFolder objorg = objOutFolder;
            try
            {
                // If the add fails (for example, the folder already exists), the previous folder
                // reference is kept.
                objOutFolder = objFolders.Add(sFldName, sType);
            }
            catch
            {
                objOutFolder = objorg;
            }
        }

        #endregion Enumerate Folders
        #endregion
    }
}
