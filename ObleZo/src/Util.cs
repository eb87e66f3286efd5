using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ObleZo
{
    // General helpers shared by ObleZo.exe and ObleZoPST.exe (this file is linked into both).
    public static partial class Util
    {
        private static readonly object TraceLock = new object();

        #region Paths and files

        /// <summary>
        /// The app-data folder both programs share: [user app data]/ObleZo/2defbd4a818b221. Callers
        /// strip "2defbd4a818b221" to reach the parent that holds DAT, INFO, TCPSEQ and the .dat files.
        /// </summary>
        public static string GetAppDataPath(string sStartupPath)
        {
            string sBase = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (string.IsNullOrEmpty(sBase))
                sBase = sStartupPath;
            string sPath = Path.Combine(sBase, "ObleZo", "2defbd4a818b221");
            try { Directory.CreateDirectory(sPath); } catch { }
            return sPath;
        }

        public static string FormatFolderPath(string sPath)
        {
            if (string.IsNullOrEmpty(sPath) || sPath.EndsWith("\\") || sPath.EndsWith("/"))
                return sPath;
            return sPath + Path.DirectorySeparatorChar;
        }

        // Both separators are accepted, as the existing code builds paths with backslashes.
        public static string GetFolderPath(string sFilePath)
        {
            int nIndex = sFilePath.LastIndexOfAny(new char[] { '\\', '/' });
            return nIndex < 0 ? "" : sFilePath.Substring(0, nIndex);
        }

        public static string GetFileNameFolderPath(string sFilePath)
        {
            return sFilePath.Substring(sFilePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        /// <summary>Gives sFileName a free name in sFolder: name.ext, else name(1).ext, name(2).ext ...</summary>
        public static void AssignPSTFileName(string sFolder, string sName, string sExtension, ref string sFileName)
        {
            string sPath = FormatFolderPath(sFolder) + sName + sExtension;
            for (int i = 1; File.Exists(sPath); i++)
                sPath = FormatFolderPath(sFolder) + sName + "(" + i + ")" + sExtension;
            sFileName = sPath;
        }

        public static void GetFileSize(string sFilePath, out long nSize)
        {
            nSize = 0;
            try { nSize = new FileInfo(sFilePath.StartsWith(@"\\?\") ? sFilePath.Substring(4) : sFilePath).Length; } catch { }
        }

        public static void DeleteFile(string sFilePath)
        {
            try { if (File.Exists(sFilePath)) File.Delete(sFilePath); } catch { }
        }

        public static void DeleteFolder(string sFolder)
        {
            try { if (Directory.Exists(sFolder)) Directory.Delete(sFolder, true); } catch { }
        }

        public static bool MoveFile(string sFrom, string sTo)
        {
            try
            {
                DeleteFile(sTo);
                File.Move(sFrom, sTo);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string ReadTxtFile(string sFilePath, Encoding enc = null)
        {
            try { return File.Exists(sFilePath) ? File.ReadAllText(sFilePath, enc ?? Encoding.UTF8) : ""; } catch { return ""; }
        }

        public static void WriteTxtFile(string sFilePath, string sText, Encoding enc = null)
        {
            try { File.WriteAllText(sFilePath, sText, enc ?? Encoding.UTF8); } catch (Exception ex) { WriteTrace("WriteTxtFile : " + ex.Message); }
        }

        /// <summary>Writes sFolder\sFileName; false when it can't (the caller tests write access this way).</summary>
        public static bool WriteFile(string sFolder, string sFileName, string sText, Encoding enc)
        {
            try
            {
                File.WriteAllText(FormatFolderPath(sFolder) + sFileName, sText, enc);
                return true;
            }
            catch
            {
                return false;
            }
        }

        // The binary_* pair moves text as plain bytes (UTF-8 unless told), with no byte-order mark.
        public static string binary_reader(string sFilePath)
        {
            return binary_reader_encode(sFilePath, Encoding.UTF8);
        }

        // The other program may read or write the file at the same moment: both sides share it for reading and
        // writing, else one of them fails (under Mono a write then leaves the file empty, and its command is lost).
        public static string binary_reader_encode(string sFilePath, Encoding enc)
        {
            try
            {
                if (!File.Exists(sFilePath))
                    return "";
                using (FileStream fs = new FileStream(sFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (MemoryStream ms = new MemoryStream())
                {
                    fs.CopyTo(ms);
                    return enc.GetString(ms.ToArray());
                }
            }
            catch { return ""; }
        }

        public static void binary_writer(string sFilePath, string sText)
        {
            binary_writer_encode(sFilePath, sText, Encoding.UTF8);
        }

        public static void binary_writer_encode(string sFilePath, string sText, Encoding enc)
        {
            try
            {
                byte[] bText = enc.GetBytes(sText ?? "");
                using (FileStream fs = new FileStream(sFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                    fs.Write(bText, 0, bText.Length);
            }
            catch (Exception ex) { WriteTrace("binary_writer : " + ex.Message); }
        }

        /// <summary>
        /// One "KEY=base64(UTF-8 value)" line per entry and a last line "." that marks the file
        /// complete; ObleZo.exe writes it, ObleZoPST.exe reads it.
        /// </summary>
        public static void WriteHashtableToFile(ref Hashtable objHash, string sFilePath)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DictionaryEntry entry in objHash)
                sb.Append(entry.Key + "=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToString(entry.Value))) + "\n");
            binary_writer(sFilePath, sb.Append(".\n").ToString());
        }

        /// <summary>False while the file is missing or not yet written to its end mark.</summary>
        public static bool ReadHashtableFromFile(string sFilePath, ref Hashtable objHash)
        {
            try
            {
                string[] lines = binary_reader(sFilePath).Split('\n');
                if (lines.Length < 2 || lines[lines.Length - 2] != ".")
                    return false;
                for (int i = 0; i < lines.Length - 2; i++)
                {
                    int nIndex = lines[i].IndexOf('=');
                    objHash[lines[i].Substring(0, nIndex)] = Encoding.UTF8.GetString(Convert.FromBase64String(lines[i].Substring(nIndex + 1)));
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a .dat file of one line "name[##@@##more]##@@##secret": sSecret gets the last part
        /// (password or port) and sName the rest (user, server or "user##@@##version##@@##domain").
        /// </summary>
        public static void ReadLoginData(string sFolder, string sFileName, ref string sSecret, ref string sName)
        {
            string[] parts = ReadTxtFile(FormatFolderPath(sFolder) + sFileName).TrimEnd('\r', '\n').Split(new string[] { "##@@##" }, StringSplitOptions.None);
            sName = string.Join("##@@##", parts, 0, Math.Max(parts.Length - 1, 1));
            sSecret = parts.Length > 1 ? parts[parts.Length - 1] : "";
        }

        public static void WriteLoginData(string sFolder, string sFileName, string sSecret, string sName)
        {
            WriteTxtFile(FormatFolderPath(sFolder) + sFileName, sName + "##@@##" + sSecret);
        }

        // chkpst.dat and pstsznew.dat sit beside the app-data folder (frmMultipleMailbox writes them).
        public static bool ReadPSTSplitCheckBox(string sAppData)
        {
            return ReadTxtFile(FormatFolderPath(sAppData.Replace("2defbd4a818b221", "")) + "chkpst.dat", Encoding.Unicode).Trim() != "0";
        }

        public static int ReadSplitPSTSize(string sAppData)
        {
            int nSize;
            return int.TryParse(ReadTxtFile(FormatFolderPath(sAppData.Replace("2defbd4a818b221", "")) + "pstsznew.dat", Encoding.Unicode).Trim(), out nSize) ? nSize : 20;
        }

        #endregion

        #region Trace and report

        public static void WriteTrace(string sText)
        {
            WriteTraceNoDate(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " : " + sText);
        }

        /// <summary>Appends (or with bAppend false, rewrites) a line in a file beside the app-data folder; mailtrace.txt by default.</summary>
        public static void WriteTraceNoDate(string sText, string sFileName = null, bool bAppend = true)
        {
            try
            {
                string sPath = Path.Combine(FormatFolderPath(GetAppDataPath(Application.StartupPath).Replace("2defbd4a818b221", "")), sFileName ?? ClsData.MailTrace);
                lock (TraceLock)
                {
                    if (bAppend)
                        File.AppendAllText(sPath, sText + Environment.NewLine);
                    else
                        File.WriteAllText(sPath, sText + Environment.NewLine);
                }
            }
            catch { }
        }

        public static string RetrieveSystemInformation(string sInfo, string sFileSize, string sExtra)
        {
            return "OS: " + Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " (64-bit)" : " (32-bit)")
                + "\nCLR: " + Environment.Version + (Environment.Is64BitProcess ? " (64-bit process)" : " (32-bit process)")
                + "\nMachine: " + Environment.MachineName + ", processors: " + Environment.ProcessorCount
                + "\nInfo: " + sInfo + "\nFile size: " + sFileSize + "\n" + sExtra;
        }

        /// <summary>Mails a report through the SMTP host of OBLEZO_SMTP_HOST / OBLEZO_SMTP_PORT (default 127.0.0.1:25).</summary>
        public static void SendReport(string sTo, string sSubject, string sBody, string sUser)
        {
            try
            {
                string sHost = Environment.GetEnvironmentVariable("OBLEZO_SMTP_HOST");
                string sPort = Environment.GetEnvironmentVariable("OBLEZO_SMTP_PORT");
                using (SmtpClient client = new SmtpClient(string.IsNullOrEmpty(sHost) ? "127.0.0.1" : sHost, string.IsNullOrEmpty(sPort) ? 25 : int.Parse(sPort)))
                using (MailMessage msg = new MailMessage((sUser ?? "").Contains("@") ? sUser : "oblezo@localhost", sTo, sSubject, sBody))
                {
                    client.Send(msg);
                }
            }
            catch (Exception ex)
            {
                WriteTrace("SendReport : " + ex.Message);
            }
        }

        #endregion

        #region System

        public static string getOSArchitecture()
        {
            return Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
        }

        // The Redemption stand-in is what is installed here.
        public static bool IsOutlookInstalled()
        {
            return true;
        }

        /// <summary>
        /// Finds processes of sExeName (by process name, or by command line: Mono runs a managed exe
        /// as "mono X.exe") other than this one, and kills them when bKill is set.
        /// </summary>
        public static bool IsExeRunning(string sExeName, bool bKill)
        {
            bool bFound = false;
            int nSelf = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    string sCmdFile = Path.Combine("/proc", p.Id.ToString(), "cmdline");
                    string sCmd = File.Exists(sCmdFile) ? File.ReadAllText(sCmdFile).Replace('\0', ' ') : "";
                    if (p.Id != nSelf && (string.Equals(p.ProcessName, Path.GetFileNameWithoutExtension(sExeName), StringComparison.OrdinalIgnoreCase)
                        || Regex.IsMatch(sCmd, @"(^|[ /\\])" + Regex.Escape(sExeName) + "( |$)", RegexOptions.IgnoreCase)))
                    {
                        bFound = true;
                        if (bKill)
                            p.Kill();
                    }
                }
                catch { }
            }
            return bFound;
        }

#if !OBLEZOPST
        /// <summary>
        /// Starts the backend (ObleZoPST64.exe on a 64-bit system when present, else ObleZoPST.exe)
        /// from the program's folder and starts the client that polls its INFO\ answers.
        /// </summary>
        public static void TCPServerConnection(string sAppDataFolder, bool bStartExe)
        {
            try
            {
                string sExe = Path.Combine(Application.StartupPath, "ObleZoPST64.exe");
                if (!getOSArchitecture().Contains("64") || !File.Exists(sExe))
                    sExe = Path.Combine(Application.StartupPath, "ObleZoPST.exe");
                if (bStartExe)
                {
                    ProcessStartInfo info = new ProcessStartInfo(sExe) { UseShellExecute = false, WorkingDirectory = Application.StartupPath };
                    ClsData.PSTEXEID = Process.Start(info).Id.ToString();
                    ClsData.REDEMPTION_PST_EXE_NAME = Path.GetFileName(sExe);
                }
                ClsData.RECEIVETHREADCLOSE = false;
                ClsData.objClsTcpClient = new ClsTcpClient();
                ClsData.bTcpConnected = ClsData.objClsTcpClient.ConnectTCP();
            }
            catch (Exception ex)
            {
                WriteTrace("TCPServerConnection : " + ex.Message);
            }
        }
#endif

        #endregion

        #region Tables and hashtables

        public static void ClearESOBLEZOTable()
        {
            ClsData.dtEsobleZo.Rows.Clear();
        }

        public static void ClearESOBLEZOPSTTable()
        {
            ClsData.dtEsobleZoPST.Rows.Clear();
        }

        /// <summary>
        /// bAdd: adds sKey (an existing key takes a non-empty sValue when bReplace). Returns the
        /// value now held for sKey, or sValue when there is none.
        /// </summary>
        public static string AddItemsReadItemsfromHashTable(bool bAdd, ref Hashtable objHash, bool bReplace, string sKey, string sValue)
        {
            if (bAdd)
            {
                if (!objHash.ContainsKey(sKey))
                    objHash.Add(sKey, sValue);
                else if (bReplace && !string.IsNullOrEmpty(sValue))
                    objHash[sKey] = sValue;
            }
            return objHash[sKey] != null ? objHash[sKey].ToString() : sValue;
        }

        // Deletes the staged attachment files listed (";"-separated) under "ATTACH".
        public static void DeleteAttachmentsFromHash(Hashtable objHash)
        {
            DeleteAttachmentsFromHash(ref objHash);
        }

        public static void DeleteAttachmentsFromHash(ref Hashtable objHash)
        {
            if (objHash != null && objHash["ATTACH"] != null)
                foreach (string sFile in LowMemSplit(objHash["ATTACH"].ToString(), ";", true))
                    DeleteFile(sFile);
        }

        /// <summary>With only user folders shown, these system folders of a mailbox are left out with their subfolders.</summary>
        public static void AddToExlcudeFoldersHash(string sMailbox)
        {
            foreach (string sFolder in new string[] { "common views", "deferred action", "finder", "non_ipm_subtree", "recoverable items", "schedule", "shortcuts", "spooler queue", "system", "views" })
                ClsData.HASH_EXCLUDEFLD[sMailbox + sFolder] = sMailbox + sFolder;
        }

        /// <summary>
        /// True when sPath (folder sTag) or a folder above it is already listed for export, with
        /// sParent set to that path; otherwise lists it and sets sParent to sPath.
        /// </summary>
        public static bool FindInTreeParentHash(string sPath, ref string sParent, string sTag)
        {
            foreach (DictionaryEntry entry in ClsData.HASH_ONLY_TREE_PARENT)
            {
                string sListed = entry.Value.ToString();
                if ((string)entry.Key == sTag || sPath.StartsWith(sListed + "\\"))
                {
                    sParent = sListed;
                    return true;
                }
            }
            ClsData.HASH_ONLY_TREE_PARENT[sTag] = sPath;
            sParent = sPath;
            return false;
        }

        // MAILSIZE holds the item size in KB, attachments included, so for an OST/PST row the body itself is
        // measured through the libpff message pointer in SEEKKEY. An EDB row holds no body size; its item size stands in.
        public static bool AvoidEmailWithMoreThan5MBBodyContent(DataRow dRow)
        {
            long nSizeKB;
#if !OBLEZOPST
            if (ClsData.APPLICATION_TYPE != "EDB")
            {
                IntPtr nMsgPtr = new IntPtr(Convert.ToInt64(dRow["SEEKKEY"])), ErrorMessage;
                UIntPtr nHtml, nRtf, nText;
                OstToPst.GetBodyHTMLSize(nMsgPtr, out nHtml, out ErrorMessage);
                OstToPst.GetBodyRTFSize(nMsgPtr, out nRtf, out ErrorMessage);
                OstToPst.GetBodyPlainTextSize(nMsgPtr, out nText, out ErrorMessage);
                return Math.Max(nHtml.ToUInt64(), Math.Max(nRtf.ToUInt64(), nText.ToUInt64())) > 5 * 1024 * 1024;
            }
#endif
            return long.TryParse(Convert.ToString(dRow["MAILSIZE"]), out nSizeKB) && nSizeKB > 5 * 1024;
        }

        #endregion

        #region Strings

        public static string GetPSTMailType(string sType, string sPrefix = "IPM")
        {
            string s = (sType ?? "").ToLower();
            string sKind = s.Contains("distlist") ? "DistList" : s.Contains("contact") ? "Contact"
                : (s.Contains("appointment") || s.Contains("calendar") || s.Contains("schedule")) ? "Appointment"
                : s.Contains("task") ? "Task" : (s.Contains("journal") || s.Contains("activity")) ? "Journal"
                : s.Contains("stickynote") ? "StickyNote" : "Note";
            return sPrefix + "." + sKind;
        }

        public static bool ReturnBoolean(int nValue)
        {
            return nValue > 0;
        }

        public static string ConvertToType(string sType, string sValue)
        {
            try { return Convert.ToString(Convert.ChangeType(sValue.Trim(), Type.GetType("System." + sType), System.Globalization.CultureInfo.InvariantCulture)); } catch { return "0"; }
        }

        public static bool IsDigitsOnly(string sValue)
        {
            return !string.IsNullOrEmpty(sValue) && sValue.All(c => c >= '0' && c <= '9');
        }

        public static bool IsLegalXmlChar(char c)
        {
            return c == 0x9 || c == 0xA || c == 0xD || (c >= 0x20 && c <= 0xFFFD);
        }

        // True when the text holds characters that no 8-bit charset carries.
        public static bool VerifyUnicode(string sText)
        {
            return sText.Any(c => c > 0xFF);
        }

        /// <summary>Turns every non-ASCII character into a numeric HTML entity; markup stays as it is.</summary>
        public static void ConvertToHTMLEncode(string sText, ref string sEncoded)
        {
            StringBuilder sb = new StringBuilder(sText.Length);
            for (int i = 0; i < sText.Length; i++)
            {
                if (sText[i] < 0x80)
                    sb.Append(sText[i]);
                else if (char.IsHighSurrogate(sText[i]) && i + 1 < sText.Length && char.IsLowSurrogate(sText[i + 1]))
                    sb.Append("&#" + char.ConvertToUtf32(sText[i], sText[++i]) + ";");
                else
                    sb.Append("&#" + (int)sText[i] + ";");
            }
            sEncoded = sb.ToString();
        }

        // The browser preview shows entities whatever charset it guesses.
        public static string WebBrowserIECharIssue(string sHtml)
        {
            if (string.IsNullOrEmpty(sHtml) || sHtml.IndexOf("<html", StringComparison.OrdinalIgnoreCase) < 0)
                return sHtml;
            string sEncoded = "";
            ConvertToHTMLEncode(sHtml, ref sEncoded);
            return sEncoded;
        }

        public static void TextFormat(ref string sText)
        {
            sText = sText.Replace("\0", "");
        }

        public static string TrimString(string sText)
        {
            return sText.Trim(' ', '\t', '\r', '\n', '\0', '"', '\'');
        }

        public static string RemoveUnwantedChars(string sText)
        {
            return new string((sText ?? "").Where(c => !char.IsControl(c)).ToArray()).Trim();
        }

        public static string RemoveWindowsFilePathSepcialChars(string sText, bool bReplaceWithUnderscore)
        {
            foreach (char c in "\\/:*?\"<>|")
                sText = sText.Replace(c.ToString(), bReplaceWithUnderscore ? "_" : "");
            return RemoveUnwantedChars(sText);
        }

        // Removes every listed string except sKeep ("NA" keeps none).
        public static void ReplaceString(ref string sText, List<string> lstRemove, string sReplace, string sKeep)
        {
            if (sText == null)
                return;
            foreach (string s in lstRemove)
                if (!string.IsNullOrEmpty(s) && s != sKeep)
                    sText = sText.Replace(s, sReplace);
        }

        public static string ReplaceNewlines(string sText, string sReplace)
        {
            return Regex.Replace(sText ?? "", "\r\n|\r|\n", sReplace);
        }

        public static string StringBuilderReplaceOne(StringBuilder sb, string sOld, string sNew)
        {
            return sb.Replace(sOld, sNew).ToString();
        }

        // Longer keys first, so "\pard" is replaced before "\par".
        public static string StringBuilderReplaceMultiple(StringBuilder sb, Hashtable objReplace)
        {
            foreach (string sKey in objReplace.Keys.Cast<string>().OrderByDescending(k => k.Length))
                sb.Replace(sKey, Convert.ToString(objReplace[sKey]));
            return sb.ToString();
        }

        public static bool ContainsAny(string sText, string[] arrFind, ref string sFound)
        {
            foreach (string s in arrFind)
            {
                if (!string.IsNullOrEmpty(s) && sText.Contains(s))
                {
                    sFound = s;
                    return true;
                }
            }
            return false;
        }

        public static List<string> LowMemSplit(string sText, string sSeparator, bool bRemoveEmpty)
        {
            return (sText ?? "").Split(new string[] { sSeparator }, bRemoveEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None).ToList();
        }

        public static string ToCommaDelimitedJoinString(IEnumerable<string> values, string sSeparator)
        {
            return string.Join(sSeparator, values);
        }

        public static byte[] GetBytes(string sText)
        {
            return Encoding.UTF8.GetBytes(sText);
        }

        public static string GetString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        // "https://mail.example.org/owa" gives "mail.example.org".
        public static string VerifyDomainName(string sDomain)
        {
            string s = (sDomain ?? "").Trim();
            int nIndex = s.IndexOf("://");
            if (nIndex >= 0)
                s = s.Substring(nIndex + 3);
            nIndex = s.IndexOf('/');
            return nIndex >= 0 ? s.Substring(0, nIndex) : s;
        }

        #endregion

        #region RTF

        public static string ConvertRTF2TEXT(string sRtf)
        {
            try { return RtfConvert(sRtf, false); } catch { return ""; }
        }

        /// <summary>
        /// Does the work of the program's RTF-to-HTML tool in-process. sArgs is
        /// "\"file.rtf\" \"output folder\"": it writes file.html into the output folder.
        /// </summary>
        public static void edbtoolexecute(string sExePath, string sArgs)
        {
            try
            {
                MatchCollection args = Regex.Matches(sArgs, "\"([^\"]*)\"");
                string sRtfFile = args[0].Groups[1].Value;
                binary_writer(Path.Combine(args[1].Groups[1].Value, Path.GetFileNameWithoutExtension(sRtfFile) + ".html"), RtfConvert(binary_reader(sRtfFile), true));
            }
            catch (Exception ex)
            {
                WriteTrace("edbtoolexecute : " + ex.Message);
            }
        }

        /// <summary>
        /// Walks RTF text. For HTML, RTF that carries HTML (\fromhtml) gives that HTML back, other
        /// RTF gives its text as HTML; for plain text, the text without the HTML tags.
        /// </summary>
        private static string RtfConvert(string sRtf, bool bHtml)
        {
            bool bEncap = sRtf.Contains(@"\fromhtml");
            StringBuilder sb = new StringBuilder();
            List<byte> bytes = new List<byte>();
            Encoding enc = Encoding.GetEncoding(1252);
            Stack<int> stack = new Stack<int>();
            int nState = 0, nUc = 1, nSkip = 0;     // state bits: 1 skipped group, 2 HTML tag group, 4 \htmlrtf part
            bool bStar = false;
            Func<bool> Keep = () => (nState & 1) == 0 && !(bEncap && (bHtml ? (nState & 6) == 4 : (nState & 2) == 2));
            Action Flush = () => { sb.Append(enc.GetString(bytes.ToArray())); bytes.Clear(); };
            Action<char> Text = c => { Flush(); if (nSkip > 0) nSkip--; else if (Keep()) sb.Append(c); };
            for (int i = 0; i < sRtf.Length; i++)
            {
                char c = sRtf[i];
                if (c == '{' || c == '}')
                {
                    Flush();
                    if (c == '{') stack.Push(nState); else nState = stack.Count > 0 ? stack.Pop() : 0;
                }
                else if (c != '\\')
                {
                    if (c != '\r' && c != '\n') Text(c);
                }
                else if (++i < sRtf.Length)
                {
                    c = sRtf[i];
                    if (c == '\'' && i + 2 < sRtf.Length)
                    {
                        if (nSkip > 0) nSkip--; else if (Keep()) bytes.Add(Convert.ToByte(sRtf.Substring(i + 1, 2), 16));
                        i += 2;
                    }
                    else if (c == '*') bStar = true;
                    else if (c == '\\' || c == '{' || c == '}') Text(c);
                    else if (c == '~') Text('\u00a0');
                    else if (c == '\r' || c == '\n') Text('\n');
                    else if (char.IsLetter(c))
                    {
                        int j = i, nParam;
                        while (j < sRtf.Length && char.IsLetter(sRtf[j])) j++;
                        int k = j < sRtf.Length && sRtf[j] == '-' ? j + 1 : j;
                        while (k < sRtf.Length && char.IsDigit(sRtf[k])) k++;
                        string sWord = sRtf.Substring(i, j - i);
                        bool bParam = int.TryParse(sRtf.Substring(j, k - j), out nParam);
                        i = k < sRtf.Length && sRtf[k] == ' ' ? k : k - 1;
                        Flush();
                        if (bStar) { nState |= sWord == "htmltag" ? 2 : 1; bStar = false; }
                        else if (" fonttbl colortbl stylesheet info pict object header footer listtable listoverridetable rsidtbl themedata colorschememapping latentstyles datastore generator xmlnstbl ".Contains(" " + sWord + " ")) nState |= 1;
                        else if (sWord == "par" || sWord == "line") Text('\n');
                        else if (sWord == "tab") Text('\t');
                        else if (sWord == "htmlrtf") nState = bParam && nParam == 0 ? nState & ~4 : nState | 4;
                        else if (sWord == "uc" && bParam) nUc = nParam;
                        else if (sWord == "u" && bParam) { Text((char)(nParam < 0 ? nParam + 65536 : nParam)); nSkip = nUc; }
                        else if (sWord == "ansicpg" && bParam) enc = Encoding.GetEncoding(nParam);
                    }
                }
            }
            Flush();
            string sText = sb.ToString();
            if (!bHtml)
                return (bEncap ? WebUtility.HtmlDecode(sText) : sText).Replace("\n", "\r\n");
            return bEncap ? sText : "<html><body>" + WebUtility.HtmlEncode(sText).Replace("\n", "<br>\r\n") + "</body></html>";
        }

        #endregion
    }
}
