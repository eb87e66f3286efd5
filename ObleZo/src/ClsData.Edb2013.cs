/*
 * Reads records from an Exchange 2013 ESE database and turns them into field values: contact
 * names, e-mail addresses, phones and addresses, plus calendar location and start/end times,
 * message bodies with attachment details, and folder, mailbox and raw table dumps. The contact and
 * calendar methods write into a caller-owned Hashtable passed by ref, where each key is added only
 * while absent, so earlier values are kept. The table readers first build a list of column
 * formatter delegates with SetColumnNames or SetColumnNamesDebug, then hand that list to the
 * routine that walks the table rows. Exchange version, special-character lists and debug tracing
 * come from static members shared across the ClsData partial class.
 */
using System;
using System.Linq;
using Microsoft.Isam.Esent.Interop;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Text.RegularExpressions;
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.ComponentModel;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Principal;
namespace ObleZo
{
    public partial class ClsData

    {
        /// <summary>
        /// Fills HashConCalTask from a contact's text lines and its subject in fixed passes:
        /// e-mails first, then names taken from the subject words, then NAME, FNAME, INITIALS and
        /// LNAME matched against the lines, then combined FILLDATA forms, FILEAS, phones, and
        /// finally company, job title and address slots. Each pass relies on keys and positions set
        /// by the passes before it.
        /// </summary>
        public static void GetContact2013FNameLNameETC(List<string> ContactListData, ref Hashtable HashConCalTask, string sSubject)
        {
            // Any exception ends parsing silently, and the keys added up to that point stay in the
            // table.
            try
            {
                // Index of the line being examined, counted for every line and not only for e-mail
                // lines.
                int nAdrsCnt = 0;
                // Index of the second distinct e-mail line; it stays 0 when there is only one. The
                // last pass uses it as a boundary between company lines and address lines.
                int nPos = 0;
                // Index of the line matched as LNAME; it stays 0 when the last name came from the
                // subject or was not found.
                int lnamepos = 0;
                // Index of the line taken as FILEAS, or 0 when none was found.
                int fileaspos=0;
                foreach (string s in ContactListData)
                {
                    // A line counts as an e-mail when it has both "@" and ".", and no space
                    // directly before the "@".
                    if (s.Contains("@") && s.Contains(".") && !s.Contains(" @"))
                    {
                        if (!HashConCalTask.ContainsKey("EMAIL"))
                        {
                            // "EXM1" is removed before "EXM", so that "EXM1" does not leave a
                            // stray "1" behind.
                            HashConCalTask.Add("EMAIL", s.Replace("EXM1", "").Replace("EXM", ""));
                        }
                        else
                        {
                            string sTemp = HashConCalTask["EMAIL"].ToString();
                            if (!sTemp.Contains(s) && !s.Contains(sTemp))
                            {
                                sTemp = sTemp + ";" + s.Replace("EXM1", "").Replace("EXM", "");
                                HashConCalTask["EMAIL"] = sTemp;
                                // Only the first appended address sets nPos, so nPos marks the
                                // second distinct address.
                                if (nPos == 0)
                                    nPos = nAdrsCnt;
                            }
                        }
                    }
                    nAdrsCnt++;
                }
                int nSubPos = 0;
                // The body runs exactly once, since nPass only takes the value 0.
                for (int nPass = 0; nPass <= 0; nPass++)
                {
                    // The subject is split on spaces, and empty entries from repeated spaces are
                    // dropped.
                    string[] s = sSubject.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    // With two or more words and no hyphen in the first word, the subject is cut
                    // at its first hyphen. For example, "John Smith - Sales" becomes "John Smith"
                    // and is split again.
                    if (s.Length >= 2 && !s[0].Contains("-"))
                    {
                        nSubPos = sSubject.IndexOf("-");
                        if (nSubPos > 0)
                        {
                            sSubject = sSubject.Substring(0, nSubPos).Trim();
                            s = sSubject.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        }
                    }

                    string ssFNameLName = "";
                    string ssLname = "";
                    string ssMName = "";
                    // Words are mapped by count: 1 gives a first name only; 2 gives first and
                    // last; 3 gives first, middle and last; 4 to 6 group extra words in pairs. For
                    // example, "Anna Maria de la Cruz" gives first "Anna Maria", middle "de la"
                    // and last "Cruz". Seven or more words set none of these.
                    if (s.Length == 1)
                        ssFNameLName = s[0];
                    if (s.Length == 2)
                    {
                        ssFNameLName = s[0];
                        ssLname = s[1];
                    }
                    if (s.Length == 3)
                    {
                        ssFNameLName = s[0];
                        ssMName = s[1];
                        ssLname = s[2];
                        // MIDNAME is added only if absent, so a middle name already in the table
                        // wins over the subject's.
                        if (!HashConCalTask.ContainsKey("MIDNAME"))
                        {
                            HashConCalTask.Add("MIDNAME", ssMName);
                        }
                    }
                    if (s.Length == 4)
                    {
                        ssFNameLName = s[0] + " " + s[1];
                        ssMName = s[2];
                        ssLname = s[3];
                        if (!HashConCalTask.ContainsKey("MIDNAME"))
                        {
                            HashConCalTask.Add("MIDNAME", ssMName);
                        }
                    }
                    if (s.Length == 5)
                    {
                        ssFNameLName = s[0] + " " + s[1];
                        ssMName = s[2] + " " + s[3];
                        ssLname = s[4];
                        if (!HashConCalTask.ContainsKey("MIDNAME"))
                        {
                            HashConCalTask.Add("MIDNAME", ssMName);
                        }
                    }
                    if (s.Length == 6)
                    {
                        ssFNameLName = s[0] + " " + s[1];
                        ssMName = s[2] + " " + s[3];
                        ssLname = s[4] + " " + s[5];
                        if (!HashConCalTask.ContainsKey("MIDNAME"))
                        {
                            HashConCalTask.Add("MIDNAME", ssMName);
                        }
                    }
                    
                    // NAME is the first non-e-mail line that contains the first name but is not
                    // exactly equal to it. For example, "John Smith" is taken when the first name
                    // is "John".
                    foreach (string slname in ContactListData)
                    {
                        // Trim strips uppercase 'M' from both ends, so "Mark" becomes "ark". This
                        // gives a second, looser pattern to match.
                        string sFnameT = ssFNameLName.Trim(new char[] { 'M' });
                        // The empty branch passes over e-mail-like lines. A line with "@" and "."
                        // is still examined here if it also contains a comma.
                        if (slname.Contains("@") && slname.Contains(".") && !slname.Contains(","))
                        {
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(ssFNameLName))
                            {
                                if (slname.Contains(ssFNameLName) || slname.Contains(sFnameT))
                                {
                                    if (slname != ssFNameLName)
                                    {
                                        if (!HashConCalTask.ContainsKey("NAME"))
                                        {
                                            HashConCalTask.Add("NAME", slname);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    int ncnt = 0;
                        foreach (string ln in ContactListData)
                        {
                            string sFnameXT = "";
                            sFnameXT = ssFNameLName.Trim(new char[] { 'M' });
                            // FNAME is the first line equal to the first name, its 'M'-trimmed
                            // form, or the first name followed by the middle name.
                            if (!string.IsNullOrEmpty(ssFNameLName) && (ln == sFnameXT || ln == ssFNameLName || ln == ssFNameLName + " " + ssMName))
                            {
                                if (!HashConCalTask.ContainsKey("FNAME"))
                                {
                                    HashConCalTask.Add("FNAME", ln);
                                }
                            }
                            else if (!ln.Contains("@") && ln.Contains("."))
                            {
                                if (!HashConCalTask.ContainsKey("INITIALS"))
                                {
                                    HashConCalTask.Add("INITIALS", ln);
                                }
                            }

                            // Removing spaces lets "van Dyke" match when the middle name is "van"
                            // and the last name is "Dyke", because "vanDyke" equals ssMName +
                            // ssLname.
                            string s1 = ln.Replace(" ", "");
                            if (!string.IsNullOrEmpty(ssLname))
                            {
                                    if (ln == ssLname || ln == ssMName + " " + ssLname || ln == ssLname + " " + ssMName || s1 == ssLname || s1 == ssMName + ssLname || s1 == ssLname + ssMName)
                                    {
                                            if (!HashConCalTask.ContainsKey("LNAME"))
                                            {
                                                HashConCalTask.Add("LNAME", ln);
                                                lnamepos = ncnt;
                                                // This break ends the whole scan, so FNAME and
                                                // INITIALS are not looked for in lines after the
                                                // last-name line.
                                                break;
                                            }
                                    }
                            }

                            ncnt++;
                        }
                        // When no line matched, the names taken from the subject are used as they
                        // are.
                        if (!HashConCalTask.ContainsKey("FNAME"))
                        {
                            if (!string.IsNullOrEmpty(ssFNameLName))
                            {
                                HashConCalTask.Add("FNAME", ssFNameLName);
                            }
                        }
                        if (!HashConCalTask.ContainsKey("LNAME"))
                        {
                            if (!string.IsNullOrEmpty(ssLname))
                            {
                                HashConCalTask.Add("LNAME", ssLname);
                            }
                        }

                        // FILLDATA1 is "last first" and FILLDATA2 is "first last". For example,
                        // FNAME "John" with LNAME "Smith" gives "Smith John" and "John Smith".
                        if (HashConCalTask.ContainsKey("LNAME") && HashConCalTask.ContainsKey("FNAME"))
                        {
                            if (!HashConCalTask.ContainsKey("FILLDATA1"))
                            {
                                HashConCalTask.Add("FILLDATA1", HashConCalTask["LNAME"].ToString() + " " + HashConCalTask["FNAME"].ToString());
                            }
                            if (!HashConCalTask.ContainsKey("FILLDATA2"))
                            {
                                HashConCalTask.Add("FILLDATA2", HashConCalTask["FNAME"].ToString() + " " + HashConCalTask["LNAME"].ToString());
                            }
                        }
                        // With a middle name, three more orders are stored: first-middle-last,
                        // last-middle-first and last-first-middle.
                        if (HashConCalTask.ContainsKey("LNAME") && HashConCalTask.ContainsKey("FNAME") && HashConCalTask.ContainsKey("MIDNAME"))
                        {
                            if (!HashConCalTask.ContainsKey("FILLDATA3"))
                            {
                                HashConCalTask.Add("FILLDATA3", HashConCalTask["FNAME"].ToString() + " " + HashConCalTask["MIDNAME"].ToString() + " " + HashConCalTask["LNAME"].ToString());
                            }
                            if (!HashConCalTask.ContainsKey("FILLDATA4"))
                            {
                                HashConCalTask.Add("FILLDATA4", HashConCalTask["LNAME"].ToString() + " " + HashConCalTask["MIDNAME"].ToString() + " " + HashConCalTask["FNAME"].ToString());
                            }
                            if (!HashConCalTask.ContainsKey("FILLDATA5"))
                            {
                                HashConCalTask.Add("FILLDATA5", HashConCalTask["LNAME"].ToString() + " " + HashConCalTask["FNAME"].ToString() + " " + HashConCalTask["MIDNAME"].ToString());
                            }
                        }
                        ncnt = 0;
                        foreach (string ln in ContactListData)
                        {
                            string sTemp = "";
                            // The search key is LNAME, or FNAME if there is no LNAME. If neither
                            // exists it stays "", and Contains("") is true, so any comma line
                            // qualifies.
                            if (HashConCalTask.ContainsKey("LNAME"))
                            {
                                sTemp = HashConCalTask["LNAME"].ToString();
                            }
                            else if (HashConCalTask.ContainsKey("FNAME"))
                            {
                                sTemp = HashConCalTask["FNAME"].ToString();
                            }
                            // FILEAS is the first single-line entry with a comma, no "@" or ".",
                            // that contains the search key. For example, "Smith, John" qualifies
                            // when LNAME is "Smith".
                            if (!ln.Contains("@") && !ln.Contains(".") && !ln.Contains("\n") && !ln.Contains("\r") && !ln.Contains("\t") && ln.Contains(",") && !HashConCalTask.ContainsKey("FILEAS") && ln.Contains(sTemp))
                            {
                                HashConCalTask.Add("FILEAS", ln);
                                fileaspos = ncnt;
                                break;
                            }

                            ncnt++;
                        }
                        ncnt = 0;
                        // The fallback wants a line that is exactly "LNAME FNAME". Contains
                        // together with equal length is the same as string equality.
                        if (!HashConCalTask.ContainsKey("FILEAS"))
                        {
                            if (HashConCalTask.ContainsKey("LNAME") && HashConCalTask.ContainsKey("FNAME"))
                            {
                                foreach (string ln in ContactListData)
                                {
                                    if (!ln.Contains("@") && !ln.Contains(".") && !ln.Contains("\n") && !ln.Contains("\r") && !ln.Contains("\t"))
                                    {
                                        string sTemp = HashConCalTask["LNAME"].ToString() + " " + HashConCalTask["FNAME"].ToString();
                                        if (ln.Contains(sTemp) && ln.Length == sTemp.Length)
                                        {
                                            if (!HashConCalTask.ContainsKey("FILEAS"))
                                            {
                                                HashConCalTask.Add("FILEAS", ln);
                                                fileaspos = ncnt;
                                                break;
                                            }
                                        }
                                    }

                                    ncnt++;
                                }
                            }
                        }
                        // These hold the lines already used for each phone slot, so the same line
                        // does not fill two slots.
                        string sbusstore = string.Empty, smobstore=string.Empty, shomestore=string.Empty;
                        foreach (string ln in ContactListData)
                        {
                            // Only lines of 7 to 24 characters are offered to GetContactPhone2013.
                            // The line counts as a phone when sPRes comes back non-empty.
                            if (ln.Length > 6 && ln.Length < 25)
                            {
                                string sPRes = string.Empty;
                                GetContactPhone2013(ln, ref sPRes);
                                // Phone lines fill the slots in order: business, then mobile, then
                                // home. When a line fills business, the other two checks reject
                                // that same line, so the next phone line becomes mobile. A repeat
                                // of a stored line is skipped.
                                if (!HashConCalTask.ContainsKey("BUSINESSPHONE"))
                                {
                                    if (!string.IsNullOrEmpty(sPRes))
                                    {
                                        if (ln != smobstore && ln != shomestore)
                                        {
                                            HashConCalTask.Add("BUSINESSPHONE", ln);
                                            sbusstore = ln;
                                        }
                                    }
                                }
                                if (!HashConCalTask.ContainsKey("MOBILEPHONE"))
                                {
                                    if (!string.IsNullOrEmpty(sPRes))
                                    {
                                        if (ln != sbusstore && ln != shomestore)
                                        {
                                            HashConCalTask.Add("MOBILEPHONE", ln);
                                            smobstore = ln;
                                        }
                                    }
                                }
                                if (!HashConCalTask.ContainsKey("HOMEPHONE"))
                                {
                                    if (!string.IsNullOrEmpty(sPRes))
                                    {
                                        if (ln != sbusstore && ln != smobstore)
                                        {
                                            HashConCalTask.Add("HOMEPHONE", ln);
                                            shomestore = ln;
                                        }
                                    }
                                }
                            }
                        }
                        // Lines not already stored exactly as a value go to company, job title or
                        // address slots. Which one depends on where the line sits relative to
                        // lnamepos, nPos and fileaspos.
                        for (int ijj = 0; ijj < ContactListData.Count; ijj++)
                        {
                            string data = ContactListData[ijj].ToString();
                            if (!HashConCalTask.ContainsValue(data))
                            {
                                // && binds tighter than ||, so this reads (before nPos, with nPos
                                // set) or (before fileaspos, with fileaspos set). The first such
                                // line becomes COMPANY and the second becomes JOBTITLE.
                                if (ijj > lnamepos)
                                {
                                    if (ijj < nPos && nPos != 0 || ijj < fileaspos && fileaspos != 0)
                                    {
                                        if (!HashConCalTask.ContainsKey("COMPANY"))
                                        {
                                            HashConCalTask.Add("COMPANY", data);
                                        }
                                        else if (HashConCalTask.ContainsKey("COMPANY") && !HashConCalTask.ContainsKey("JOBTITLE"))
                                        {
                                            HashConCalTask.Add("JOBTITLE", data);
                                        }
                                    }
                                }
                                // Lines after the second e-mail or after FILEAS are treated as
                                // address data.
                                if (ijj > nPos && nPos != 0 || ijj > fileaspos && fileaspos != 0)
                                {
                                    // When that marker is the list's last index, the lines go to
                                    // ADDRESS, then ADDRESSH.
                                    if (ContactListData.Count - nPos == 1 || ContactListData.Count - fileaspos == 1)
                                    {
                                        if (!HashConCalTask.ContainsKey("ADDRESS"))
                                        {
                                            HashConCalTask.Add("ADDRESS", data);
                                        }
                                        else if (!HashConCalTask.ContainsKey("ADDRESSH"))
                                        {
                                            HashConCalTask.Add("ADDRESSH", data);
                                        }
                                    }
                                    if (ContactListData.Count - nPos > 1 || ContactListData.Count - fileaspos > 1)
                                    {
                                        // Checking again keeps a line just taken as COMPANY or
                                        // JOBTITLE in this same iteration out of the address
                                        // slots.
                                        if (!HashConCalTask.ContainsValue(data))
                                        {
                                            // Business slots fill before home slots. Text lines go
                                            // to city, street, state, then country. A line that
                                            // Util.IsDigitsOnly accepts goes to the postcode:
                                            // under 10 characters for business, under 8 for home.
                                            // For example, "Springfield" then "12345" give BCITY
                                            // and BPOSTCODE. Longer digit lines are dropped.
                                            if (!HashConCalTask.ContainsKey("BCITY") && !Util.IsDigitsOnly(data))
                                            {
                                                HashConCalTask.Add("BCITY", data);
                                            }
                                            else if (!HashConCalTask.ContainsKey("BSTREET") && !Util.IsDigitsOnly(data))
                                            {
                                                HashConCalTask.Add("BSTREET", data);
                                            }
                                            else if (!HashConCalTask.ContainsKey("BSTATE") && !Util.IsDigitsOnly(data))
                                            {
                                                HashConCalTask.Add("BSTATE", data);
                                            }
                                            else if (!HashConCalTask.ContainsKey("BCOUNTRY") && !Util.IsDigitsOnly(data))
                                            {
                                                HashConCalTask.Add("BCOUNTRY", data);
                                            }
                                            else if (!HashConCalTask.ContainsKey("BPOSTCODE") && Util.IsDigitsOnly(data) && data.Length < 10)
                                            {
                                                HashConCalTask.Add("BPOSTCODE", data);
                                            }
                                            else if (!HashConCalTask.ContainsKey("HCITY") && !Util.IsDigitsOnly(data))
                                            {
                                                HashConCalTask.Add("HCITY", data);
                                            }
                                            else if (!HashConCalTask.ContainsKey("HSTREET") && !Util.IsDigitsOnly(data))
                                            {
                                                HashConCalTask.Add("HSTREET", data);
                                            }
                                            else if (!HashConCalTask.ContainsKey("HSTATE") && !Util.IsDigitsOnly(data))
                                            {
                                                HashConCalTask.Add("HSTATE", data);
                                            }
                                            else if (!HashConCalTask.ContainsKey("HCOUNTRY") && !Util.IsDigitsOnly(data))
                                            {
                                                HashConCalTask.Add("HCOUNTRY", data);
                                            }
                                            else if (!HashConCalTask.ContainsKey("HPOSTCODE") && Util.IsDigitsOnly(data) && data.Length < 8)
                                            {
                                                HashConCalTask.Add("HPOSTCODE", data);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                }

            }
            catch { }
        }

     
        /// <summary>
        /// Adds three entries to HashConCalTask: CALLOCATION from the body text, and CALSTDATE and
        /// CALENDDATE from timestamps found in a second read of the item's content.
        /// </summary>
        public static void CalendarData2013(string sSeekKey, string sBodyTableName, ClsDatabase objClsdb, string sSentTime, string sReceiveTime, ref Hashtable HashConCalTask)
        {
            // The false flag gets the content searched for the location. The true flag, further
            // down, gets the content scanned for timestamps.
            string sHtmlBody = Get_Calendercontent_2013(ref objClsdb, sBodyTableName, sSeekKey, false, sSentTime, sReceiveTime);

            string sLocation = "";

            if (DEBUG_APPLICATION)
            {

                Util.WriteTraceNoDate(sHtmlBody, "data.txt", true);
            }
            try
            {
                // The builder's capacity is set to twice the body length. "\0" is replaced with ""
                // by Util.StringBuilderReplaceOne before the body is split.
                string sHtmlBodyMod = Util.StringBuilderReplaceOne(new StringBuilder(sHtmlBody, sHtmlBody.Length * 2), "\0", "");
                string[] sHtmlArr = sHtmlBodyMod.Split(SpecialCahr2013New, StringSplitOptions.RemoveEmptyEntries);
                List<string> HtmlArr = new List<string>(sHtmlArr);
                int nSplitCount = 0;
                string sFinalSubject = string.Empty;
                // Scanning goes backwards from the second-to-last piece down to index 3. For
                // example, with 10 pieces it checks indexes 8 to 3. With 4 or fewer pieces the
                // loop does not run and the subject stays "".
                nSplitCount = HtmlArr.Count - 2;

                for (int itemp = nSplitCount; itemp > 2; itemp--)
                {
                    sFinalSubject = HtmlArr[itemp];
                    string sFinalSubjectMod = sFinalSubject;
                    // A piece is considered only if it still has more than 3 characters after
                    // special characters and spaces are removed.
                    Util.ReplaceString(ref sFinalSubjectMod, LstSpecialCharaters, "", "NA");
                    sFinalSubjectMod = sFinalSubjectMod.Replace(" ", "");
                    if (sFinalSubjectMod.Length > 3)
                    {
                        if (!sFinalSubject.ToLower().Contains("client") && !sFinalSubject.ToLower().Contains("hub") &&
                            !sFinalSubject.ToLower().Contains("transport"))
                        {
                            // A piece is rejected only when it has "/cn", "<" and ">" all
                            // together. Any one of them alone does not reject it.
                            if (!sFinalSubject.ToLower().Contains("/cn") || !sFinalSubject.Contains("<") || !sFinalSubject.Contains(">"))
                            {
                                // The search is for 'Q', then the two-character marker string,
                                // then '8'. The first piece where a marker sits at index 3 or
                                // later is chosen. If no piece qualifies, the one checked last is
                                // used.
                                int nPos = sFinalSubject.IndexOf('Q');
                                if( nPos < 0)
                                {
                                    nPos = sFinalSubject.IndexOf("8�");
                                    if(nPos < 0)
                                    {
                                        nPos = sFinalSubject.IndexOf('8');
                                    }
                                }
                                if (nPos >= 3)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                string sSubject = sFinalSubject;
                if (DEBUG_APPLICATION)
                {

                    Util.WriteTraceNoDate(sSubject, "data.txt", true);
                }
                // Location parsing is skipped for a subject that contains "ProP" or "/cn", or both
                // "<" and ">".
                if (!sSubject.Contains("ProP") && !sSubject.ToLower().Contains("/cn"))
                {
                    if (!sSubject.Contains("<") || !sSubject.Contains(">"))
                    {
                        string[] sSubArr = sSubject.Split(SpecialCahr2013Subj, StringSplitOptions.RemoveEmptyEntries);
                        // Every path through this loop ends in a break, so only the first piece is
                        // ever examined.
                        foreach (string sval in sSubArr)
                        {
                            if (sval.ToLower().Contains("/cn") && sval.Contains("<") && sval.Contains(">"))
                            {
                                break;
                            }
                            sFinalSubject = sval;
                            Util.ReplaceString(ref sFinalSubject, LstSpecialCharaters, "", "NA");
                            sFinalSubject = sFinalSubject.Trim();
                            // Trailing 'H' characters are removed before the marker search, so
                            // they do not count toward the cut position.
                            sFinalSubject = sFinalSubject.TrimEnd(new char[] { 'H' });
                            int nPos = sFinalSubject.LastIndexOf('Q');
                            if (nPos < 0)
                            {
                                // With no 'Q', a piece of at least 3 characters is searched for
                                // the other markers. A piece with no letters is searched only when
                                // its last three characters are not all digits.
                                if (sFinalSubject.Length >= 3)
                                {
                                    int nCnt = System.Text.RegularExpressions.Regex.Matches(sFinalSubject, "[a-zA-Z]").Count;
                                    if (nCnt > 0)
                                    {
                                        nPos = sFinalSubject.LastIndexOf("8�");
                                        if (nPos < 0)
                                        {
                                            nPos = sFinalSubject.LastIndexOf('8');
                                        }
                                    }
                                    else
                                    {
                                        if (!Util.IsDigitsOnly(sFinalSubject.Substring(sFinalSubject.Length - 3)))
                                        {
                                            nPos = sFinalSubject.LastIndexOf("8�");
                                            if (nPos < 0)
                                            {
                                                nPos = sFinalSubject.LastIndexOf('8');
                                            }
                                        }
                                    }
                                }
                            }

                            // A marker before index 3 would leave at most 2 characters, so no
                            // location is taken.
                            if (nPos < 3)
                                break;
                            sFinalSubject = sFinalSubject.Substring(0, nPos);
                            // A cut result that is too short, or that looks like a time (":", "+"
                            // or "UTC"), is not used as a location.
                            if (sFinalSubject.Length <= 2 || sFinalSubject.Contains(":") || sFinalSubject.Contains("+") || sFinalSubject.Contains("UTC"))
                                break;

                            sLocation = sFinalSubject;
                            // Punctuation is trimmed from both ends, then trailing '8' and 'Q'
                            // characters. For example, "Room 12Q" is cut at the 'Q' and gives
                            // "Room 12".
                            sLocation = sLocation.Trim(new char[] { '=', '&', '*', '%', '$', '#', '@', '!', '^', '(', ')', '-', '_', '+', ':', ';', ',', '.', '?', '/', '\\' });
                            sLocation = sLocation.TrimEnd(new char[] { '8' });
                            sLocation = sLocation.TrimEnd(new char[] { 'Q' });
                            break;
                        }
                    }
                }
            }
            catch { }
            
            string sEndBody = Get_Calendercontent_2013(ref objClsdb, sBodyTableName, sSeekKey, true, sSentTime, sReceiveTime);
            string sstdt = "", sendt = "";
            int lengthb = sEndBody.Length;
            int i = 0;
            long year = 0, Month = 0, days = 0;
            List<string> lstdatestr = new List<string>();
            string sReceivedTime = "", sSentTime1 = "";
            // The content must be longer than 16 characters; a body of exactly 16 is not scanned.
            if (!string.IsNullOrEmpty(sEndBody) && (sEndBody.Length > 16))
            {
                while (i <= lengthb)
                {
                    try
                    {
                        // The content is read in back-to-back 16-character windows at offsets 0,
                        // 16, 32 and so on, while a full window still fits. A partial window at
                        // the end is ignored.
                        if (lengthb < (i + 16))
                        {
                            break;
                        }
                        string sTempDateTime = sEndBody.Substring(i, 16);
                        if (!string.IsNullOrEmpty(sTempDateTime))
                        {
                            string sSDate = Util.ConvertToTime(sTempDateTime, true, ref year, ref Month, ref days);
                            // Only dates whose year is after 1920 and at most 30 years past the
                            // current year are kept. A window that throws is also skipped by 16.
                            if (year > 1920 && year <= (DateTime.Now.Year + 30))
                            { 
                                lstdatestr.Add(sSDate);
                            }
                            if (DEBUG_APPLICATION && !string.IsNullOrEmpty(sSDate))
                            {

                                Util.WriteTraceNoDate(sSDate, "data.txt", true);
                            }
                        }
                        i = i + 16;
                    }
                    catch { i = i + 16; }
                }
                i = 0;
                if (lstdatestr.Count > 0)
                {
                    string[] s1 = lstdatestr.ToArray();
                    // The list is reversed, so dates found nearer the end of the content are
                    // considered first.
                    Array.Reverse(s1);
                    foreach (string s in s1)
                    {
                        try
                        {
                            DateTime dt = Convert.ToDateTime(s);
                            // Month and days are reused here to hold the minute and the second.
                            Month = dt.Minute;
                            days = dt.Second;
                            // Dates that are off a 5-minute mark are rounded down to it and their
                            // seconds cleared. For example, 10:07:33 becomes 10:05:00. The first
                            // such date becomes the received time, the second is kept in
                            // sSentTime1, and the scan stops at the third.
                            if (((Month % 5) != 0) || (days != 0))
                            {
                                Month = Month % 5;
                                days = 0;
                                if (Month > 0)
                                {
                                    dt = dt.AddMinutes(-Month);
                                }
                                dt = dt.AddSeconds(-dt.Second);
                                if (string.IsNullOrEmpty(sReceivedTime))
                                {
                                    sReceivedTime = dt.ToString();
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(sSentTime1))
                                    {
                                        sSentTime1 = dt.ToString();
                                    }
                                    else
                                    {
                                        break;
                                    }

                                }
                            }
                        }
                        catch { }
                    }

                    foreach (string s in s1)
                    {
                        try
                        {
                            string st = s;

                            DateTime dt = Convert.ToDateTime(s);
                            Month = dt.Minute;
                            days = dt.Second;
                            // Dates already exactly on a 5-minute mark with zero seconds are taken
                            // as the end (the first found) and then the start (the second found).
                            // The scan stops after that.
                            if (((Month % 5) == 0) && (days == 0))
                            {
                                if (string.IsNullOrEmpty(sendt))
                                    sendt = st;
                                else if (string.IsNullOrEmpty(sstdt))
                                    sstdt = st;
                                else
                                    break;
                            }
                        }
                        catch { }
                    }
                }
            }
            // Without an on-mark end date, the rounded received time is used as the end.
            if (string.IsNullOrEmpty(sendt))
            {
                sendt = sReceivedTime;
            }
            // Without a start, the start is set 30 minutes before the end. For example, an end of
            // 10:00 gives a start of 09:30.
            if (string.IsNullOrEmpty(sstdt) && (!string.IsNullOrEmpty(sendt)))
            {
                DateTime dt = Convert.ToDateTime(sendt);
                dt = dt.AddMinutes(-30);
                sstdt = dt.ToString();

            }
            if (!string.IsNullOrEmpty(sstdt) && !string.IsNullOrEmpty(sendt))
            {
                try
                {
                    DateTime dt1 = Convert.ToDateTime(sstdt);
                    DateTime dt2 = Convert.ToDateTime(sendt);
                    // If start equals end, the start is moved back 30 minutes.
                    if (DateTime.Compare(dt2, dt1) == 0)
                    {
                        dt1 = dt2.AddMinutes(-30);
                        sstdt = dt1.ToString();
                    }
                    else if (DateTime.Compare(dt2, dt1) < 0)
                    {
                        // If end is before start, the two are swapped. For example, start 10:00
                        // and end 09:30 become start 09:30 and end 10:00.
                        sendt = dt1.ToString();
                        sstdt = dt2.ToString();
                    }
                }
                catch { }
            }
            // Hashtable.Add throws if a key is already present, and these calls sit outside any
            // try. The table must not already hold these three keys when the method is called.
            HashConCalTask.Add("CALLOCATION", sLocation);
            HashConCalTask.Add("CALSTDATE", sstdt);
            HashConCalTask.Add("CALENDDATE", sendt);
        }
        /// <summary>
        /// Returns the item's body from GetDynamicBodyContent2013. When sAttStat lists attachments,
        /// it also reads each one through GetAttachmentDetails2013. Any exception outside the
        /// attachment block returns "".
        /// </summary>
        public static string GetBodyAndAttachmentData2013(string vNo, ref ClsDatabase objClsdb, string sBodyTableName, string sAttachmentTable, string sSeekID, string sAttStat,bool bOnlyNames,string sType)
        {
            try
            {
                string sHtmlBody = string.Empty;
                string sattachments = string.Empty;

                sHtmlBody = GetDynamicBodyContent2013(ref objClsdb, sBodyTableName, sSeekID, sType);
                // Attachment work is skipped when sAttStat is empty or equals "false" in any
                // letter case.
                if (!string.IsNullOrEmpty(sAttStat) && sAttStat.ToLower() != "false")
                {
                    // sAttStat holds the attachment count first, then one ID per attachment,
                    // joined by "^split^". A count larger than the number of IDs lists the IDs
                    // there are; an error returns the body alone.
                    List<string> sAttchmentIDList = Util.LowMemSplit(sAttStat, "^split^", true);
                    int nAttachments = 0;
                    try
                    {
                        nAttachments = Convert.ToInt32(sAttchmentIDList[0]);
                        StringBuilder sbAttachments = new StringBuilder();
                        string sData = string.Empty;
                        for (int iAtt = 1; iAtt <= nAttachments && iAtt < sAttchmentIDList.Count; iAtt++)
                        {
                            // IDs containing "full" in any case are skipped.
                            if (!sAttchmentIDList[iAtt].ToString().ToLower().Contains("full"))
                            {
                                // Each ID is right-padded with '0' to 16 characters to form the
                                // seek key. For example, "1A2B" becomes "1A2B000000000000".
                                string sSeekKeyAtt = sAttchmentIDList[iAtt].ToString().PadRight(16, '0');
                                sData = string.Empty;
                                // The first call, with true, fills sData, which is appended with a
                                // comma. When bOnlyNames is false, a second call with false
                                // follows for the same key.
                                GetAttachmentDetails2013(ref objClsdb, sAttachmentTable, sSeekKeyAtt, true, ref sData);
                                sbAttachments.Append(sData);
                                sbAttachments.Append(",");
                                if (!bOnlyNames)
                                {
                                    GetAttachmentDetails2013(ref objClsdb, sAttachmentTable, sSeekKeyAtt, false, ref sData);
                                }
                            }
                        }
                        sattachments = sbAttachments.ToString();
                        if (!string.IsNullOrEmpty(sattachments))
                        {
                            // The trailing comma is removed, so "a.txt,b.pdf," becomes
                            // "a.txt,b.pdf".
                            sattachments = sattachments.TrimEnd(new char[] { ',' });
                        }

                    }
                    catch
                    {
                        return sHtmlBody;
                    }
                    sAttchmentIDList.Clear();
                }

                return sHtmlBody;
            }
            catch { return ""; }
        }
     
        /// <summary>
        /// Picks the folder column list for the Exchange version, builds formatter delegates for
        /// those columns, and passes them to GetFolders_New along with the prefix and mailbox
        /// number. Exceptions are swallowed.
        /// </summary>
        internal static void GetFolders_General(ref ClsDatabase objClsdb, string tableName,string sPrefix,string sMBNUM)
        {
            try
            {
                string[] columns = new string[0];

                // Only version 2013 uses the 2013 column layout; every other value uses the
                // default list.
                if (nexchangeversion == 2013)
                {
                    columns = Util.GetFoldersColumn2013();
                }
                else
                {
                    columns = Util.GetFoldersColumn();
                }
                List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters = new List<Func<JET_SESID, JET_TABLEID, string>>();
                JET_SESID session = objClsdb.dbSessid;
                object objTable = null;
                Hashtable hBodyBinnaryValueSpecialCol = new Hashtable();

                SetColumnNames(session, objClsdb.dbDbid, tableName, columns, ref columnFormatters, ref objTable, ref hBodyBinnaryValueSpecialCol,false);


                // The folder walk runs only when at least one column formatter was built.
                if (columnFormatters.Count > 0)
                {
                    GetFolders_New(session, objClsdb.dbDbid, tableName, sPrefix, sMBNUM, columnFormatters);
                }
            }
            catch { }
        }
        /// <summary>
        /// Picks the mailbox column list for the Exchange version, builds formatters, and passes
        /// them, with the special-column table SetColumnNames filled, to GetMailBoxDetails_General.
        /// Unlike the folder path, it does this even when no formatter was built.
        /// </summary>
        internal static void GetMailboxes(ref ClsDatabase objClsdb, string tableName)
        {
            try
            {
                string[] columns = new string[0];

                if (nexchangeversion == 2013)
                {
                    columns = Util.GetMailboxColumn2013();
                }
                else
                {
                    columns = Util.GetMailboxColumn();
                }
                List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters = new List<Func<JET_SESID, JET_TABLEID, string>>();
                JET_SESID session = objClsdb.dbSessid;
                object objTable = null;
                Hashtable hBodyBinnaryValueSpecialCol = new Hashtable();

                SetColumnNames(session, objClsdb.dbDbid, tableName, columns, ref columnFormatters, ref objTable, ref hBodyBinnaryValueSpecialCol, false);

                GetMailBoxDetails_General(session, objClsdb.dbDbid, tableName, columnFormatters, hBodyBinnaryValueSpecialCol);
            }
            catch { }
        }
        /// <summary>
        /// Dumps every row of a table for debugging. It writes the table name to sFileName and
        /// sFileName + ".html", then writes each row's formatted columns, joined by "^STRSEP^", to
        /// sFileName + tableName + "TEMP.txt".
        /// </summary>
        public static void WriteAllEDBData(JET_SESID session, JET_DBID dbid, String tableName, String sFileName, string[] ColEdbData)
        {
            string sStrSeperater = "^STRSEP^";
            long nCount = 0;
            List<Func<JET_SESID, JET_TABLEID, string>> columnFormatters = new List<Func<JET_SESID, JET_TABLEID, string>>();
            // This call sits outside the try, so an exception while building formatters reaches
            // the caller.
            SetColumnNamesDebug(session, dbid, tableName, ColEdbData,ref columnFormatters);
            try
            {
                using (var table = new Table(session, dbid, tableName, OpenTableGrbit.ReadOnly))
                {
                    // The sequential hint is set for the full scan, and it is reset further down
                    // before the table is disposed.
                    Api.JetSetTableSequential(session, table, SetTableSequentialGrbit.None);
                    Util.WriteTraceNoDate("TABLENAME = " + tableName, sFileName);
                    Util.WriteTraceNoDate("TABLENAME = " + tableName, sFileName + ".html");
                    do
                    {
                        nCount++;
                        try
                        {
                            // Create an enumerable over all of the columnFormatters using the current row in the table.
                            var values =
                                from formatter in columnFormatters
                                select QuoteForCsv(formatter(session, table));

                            // Join the values with the separator.
                            string rowdata = string.Empty;
                            
                            try
                            {
                                rowdata = Util.ToCommaDelimitedJoinString(values, sStrSeperater);
                                // Each row is preceded by a line of asterisks, which separates
                                // records in the output file.
                                Util.WriteTraceNoDate("*****************************************************", sFileName + tableName + "TEMP.txt");
                                Util.WriteTraceNoDate(rowdata, sFileName + tableName + "TEMP.txt");
                                string value = string.Empty;
                                Util.ConvertToHTMLEncode(rowdata, ref value);
                            }
                            catch(Exception exx)
                            {
                                exx.ToString();
                            }

                            // In a do-while, continue jumps to the TryMoveNext condition, so an
                            // empty row still moves the cursor forward.
                            if (string.IsNullOrEmpty(rowdata))
                                continue;
                        }
                        catch { }
                    } while (Api.TryMoveNext(session, table));

                    Api.JetResetTableSequential(session, table, ResetTableSequentialGrbit.None);
                }
            }
            catch (Exception exx)
            {
                exx.ToString();
            }
        }

    }
}
