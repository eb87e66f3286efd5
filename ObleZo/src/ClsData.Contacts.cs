/*
 * Turns raw contact text and an item subject into name, phone, email, address and company values,
 * stored under fixed upper-case keys in a Hashtable the caller supplies. Both record splitters
 * take the piece after the first "^split^" marker when there is one, strip NUL characters, and cut
 * the rest into segments on ClsData.SpecialCahr2013New. SplitContactData_OLD sorts the segments
 * itself with the GetContact*2013 helpers and writes its keys with Hashtable.Add. SplitContactData
 * just filters segments into a candidate list and passes that list and the subject to
 * GetContact2013FNameLNameETC. GetContactPhone2013 pulls one phone-like run out of a line, and
 * SplitContactFnameMNameLNameFromSubject resets and refills the name keys from a display name.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.AccessControl;
using Microsoft.Win32;
using Microsoft.Exchange.WebServices.Data;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Process = System.Diagnostics.Process;
using System.Collections;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Web;
using ObleZo.Properties;
using System.Data.OleDb;
using Chilkat;
using System.Diagnostics;

namespace ObleZo
{
    public partial class ClsData
    {

        #region Contact
        /// <summary>
        /// Walks the segments once, in order. Email comes from segments containing "SMTP". Mobile
        /// and business phones are looked up until both are set. The company is the segment two
        /// positions after the one where the business phone first appears. Every other segment
        /// without an "@" is stripped of the subject's words and passed on as an address piece. The
        /// subject itself becomes FNAME and NAME.
        /// </summary>
        public static void SplitContactData_OLD(string sInData, ref Hashtable HashConCalTask, string sSubject)
        {
            // Each value starts empty, so any part not found is stored as an empty string rather
            // than null.
            string sFName = string.Empty;
            string sMobilePhone = string.Empty;
            string sHomePhone = string.Empty;
            string sEmail = string.Empty;
            string sBusinessPhone = string.Empty;
            string sOtherAdd = string.Empty;
            string sData = string.Empty;
            string sCompany = string.Empty;
            try
            {
                // With two or more parts the second one is used, and otherwise the first; anything
                // thrown inside this try is swallowed and the defaults reach the table.
                List<string> lstParts = Util.LowMemSplit(sInData, "^split^", false);
                if (lstParts.Count >= 2)
                {
                    sData = lstParts[1];
                }
                else
                {
                    sData = lstParts[0];
                }
                // The builder is given twice the text's length as capacity, with "\0" as the text
                // to replace and an empty replacement.
                sData = Util.StringBuilderReplaceOne(new StringBuilder(sData, (sData.Length * 2)), "\0", "");

                // Empty entries are dropped, so runs of delimiters do not produce blank segments.
                string[] sSegments = sData.Split(ClsData.SpecialCahr2013New, StringSplitOptions.RemoveEmptyEntries);

                sFName = sSubject;
                // Counts segments from the one where the business phone was first found: 1 on that
                // segment, 2 on the next, 3 on the one after, which is taken as the company, and
                // then 4, which stops both the counting and the company pick.
                int iPhoneType = 0;
                foreach (string seg in sSegments)
                {

                    if (seg.Contains("SMTP"))
                    {
                        GetContactEmail2013(seg, ref sEmail);

                    }

                    // Once both phones hold a value, later segments no longer reach the phone
                    // helper, so the first values found are kept.
                    if (string.IsNullOrEmpty(sMobilePhone) || string.IsNullOrEmpty(sBusinessPhone))
                    {
                        GetContactMBPhone2013(seg, ref sMobilePhone, ref sBusinessPhone);
                    }

                    if (!string.IsNullOrEmpty(sBusinessPhone) && iPhoneType < 4)
                    {
                        iPhoneType = iPhoneType + 1;
                    }
                    if (iPhoneType == 3)
                    {
                        sCompany = seg;
                        // The segment is kept as the company only if cleaning with
                        // LstSpecialCharaters leaves it unchanged and it has at least 3 non-space
                        // characters; otherwise the company stays empty, and since the counter
                        // moves to 4 no later segment is tried.
                        Util.ReplaceString(ref sCompany, LstSpecialCharaters, "", "NA");
                        if (sCompany != seg)
                        {
                            sCompany = "";
                        }
                        if (sCompany.Trim().Length < 3)
                        {
                            sCompany = "";
                        }
                        iPhoneType = 4;
                    }

                    // When no email has been found yet, sEmail is empty and seg.Contains("") is
                    // true, so no segment reaches the address step until an email is known.
                    if ((!seg.Contains("@") && !seg.Contains(sEmail) && !seg.Contains("SMTP")))
                    {
                        string sTemp = seg;
                        // Both texts are split on spaces, hyphens and commas, so those characters
                        // never survive into the address words.
                        string[] Arr_Subj = sSubject.Split(new string[] { " ", "-", "," }, StringSplitOptions.RemoveEmptyEntries);
                        string[] Arr_Corresp = sTemp.Split(new string[] { " ", "-", "," }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string sArr_Subj in Arr_Subj)
                        {
                            int iArrcount = 0;
                            foreach (string sArr_Corresp in Arr_Corresp)
                            {
                                // A segment word is blanked when it equals a subject word, when
                                // both are equal after trimming H, Q and M from their ends, or
                                // when it is exactly two characters longer and contains the
                                // subject word. For example, subject "Ann Lee" and segment "Ann
                                // Lee 12 Oak Road" leave "12", "Oak" and "Road", which the join
                                // below turns into "12 Oak Road,".
                                if (sArr_Corresp.Trim() == sArr_Subj.Trim() || sArr_Corresp.Trim().Trim(new char[] { 'H', 'Q', 'M' }) == sArr_Subj.Trim().Trim(new char[] { 'H', 'Q', 'M' }) || sArr_Corresp.Length == sArr_Subj.Length + 2 && sArr_Corresp.Contains(sArr_Subj))
                                {
                                    Arr_Corresp[iArrcount] = "";
                                }
                                else
                                {
                                    // Words that do not match are trimmed of H, Q and M once for
                                    // each subject word, so a later subject word is compared
                                    // against the already trimmed word.
                                    Arr_Corresp[iArrcount] = Arr_Corresp[iArrcount].Trim().Trim(new char[] { 'H', 'Q', 'M' });
                                }
                                iArrcount = iArrcount + 1;
                            }
                        }
                        sTemp = "";
                        foreach (string sArr_Corresp in Arr_Corresp)
                        {
                            if (!string.IsNullOrEmpty(sArr_Corresp))
                            {
                                // The remaining words are joined by spaces and passed on, with a
                                // trailing comma, as the address piece.
                                sTemp = (sTemp.TrimEnd(new char[] { ',' }) + " " + sArr_Corresp.Trim(new char[] { ',' })).Trim() + ",";
                            }
                        }
                        // sOtherAdd is passed by reference on every qualifying segment, together
                        // with the email found so far.
                        GetContactAddress2013(sTemp, ref sOtherAdd, sEmail);
                    }
                }


            }
            catch { }
            // Runs after the try, so it also applies when parsing failed partway; an address of 10
            // characters or fewer is dropped.
            if (sOtherAdd.Length <= 10)
            {
                sOtherAdd = "";
            }
            
            sCompany = sCompany.TrimEnd(new char[] { 'Q' });
            // Only the upper-case "FAX" is removed from the address.
            if (sOtherAdd.Contains("FAX"))
            {
                sOtherAdd = sOtherAdd.Replace("FAX", "");
            }
            // Hashtable.Add throws ArgumentException if a key is already present, and these calls
            // sit outside the try, so the table must not already hold any of these nine keys.
            HashConCalTask.Add("FNAME", sFName);
            HashConCalTask.Add("LNAME", "");
            HashConCalTask.Add("NAME", sFName);
            HashConCalTask.Add("HOMEPHONE", sHomePhone);
            HashConCalTask.Add("MOBILEPHONE", sMobilePhone);
            HashConCalTask.Add("BUSINESSPHONE", sBusinessPhone);
            HashConCalTask.Add("EMAIL", sEmail);
            HashConCalTask.Add("ADDRESS", sOtherAdd);
            HashConCalTask.Add("COMPANY", sCompany);
        }
        /// <summary>
        /// Keeps a segment only if it is not the first segment, does not contain "/cn", "fax" or
        /// "smtp" (case-insensitive), and does not contain both "&lt;" and "&gt;". Each kept
        /// segment is cleaned into one candidate value; values whose text before a hyphen passes
        /// Util.OnlyHexInString are dropped. Building HashConCalTask from the surviving list and
        /// the subject is left to GetContact2013FNameLNameETC; any exception ends the method
        /// silently.
        /// </summary>
        public static void SplitContactData(string sInData, ref Hashtable HashConCalTask, string sSubject)
        {
            string sData = string.Empty;

            try
            {
                // Part selection and NUL removal match SplitContactData_OLD, so the two methods
                // read the same segments from the same input.
                List<string> lstParts = Util.LowMemSplit(sInData, "^split^", false);
                if (lstParts.Count >= 2)
                {
                    sData = lstParts[1];
                }
                else
                {
                    sData = lstParts[0];
                }
                sData = Util.StringBuilderReplaceOne(new StringBuilder(sData, (sData.Length * 2)), "\0", "");
                string[] sSegments = sData.Split(ClsData.SpecialCahr2013New, StringSplitOptions.RemoveEmptyEntries);
                // The loop runs over an array copy of the segment list.
                List<string> lstSegments = new List<string>(sSegments);
                List<string> lstFinal = new List<string>();
                // chkI is 1 on the first segment, and that segment is never added to lstFinal.
                int chkI = 0;
                foreach (string s in lstSegments.ToArray())
                {
                    chkI++;
                    string sCompany = string.Empty;
                    if (!s.ToLower().Contains("/cn") && !s.ToLower().Contains("fax") &&
                            !s.ToLower().Contains("smtp"))
                    {
                        // A segment is skipped only when it has both angle brackets; one bracket
                        // alone does not exclude it.
                        if (!s.ToLower().Contains("<") || !s.ToLower().Contains(">"))
                        {
                            if (chkI != 1)
                            {
                                string[] Inp = s.Split(ClsData.SpecialCahr2013New, StringSplitOptions.RemoveEmptyEntries);

                                foreach (string inp in Inp)
                                {
                                    // Cleans each piece in turn and stops at the first one longer
                                    // than 2 characters; if none is, the last piece's cleaned
                                    // value is used, so values of two characters or fewer can
                                    // still reach lstFinal.
                                    sCompany = inp;
                                    Util.ReplaceString(ref sCompany, LstSpecialCharaters, "", "NA");

                                    sCompany = sCompany.Trim();
                                    // Trailing H and Q are removed first, and then everything from
                                    // the first 'Q' on is cut when that 'Q' is past index 3:
                                    // "AcmeQx" becomes "Acme", while in "AbQcd" the 'Q' is at
                                    // index 2 and is kept.
                                    sCompany = sCompany.TrimEnd(new char[] { 'H', 'Q' });
                                    int index=sCompany.IndexOf('Q');
                                    if (index > 3)
                                    {
                                        sCompany=sCompany.Substring(0, index);
                                    }
                                    if (sCompany.Length > 2)
                                    {
                                        break;
                                    }
                                }
                                bool bInhex = false;
                                // Only a hyphen after position 0 is tested; the prefix before it,
                                // with spaces and dots trimmed, decides the check, so "0A1F-Acme"
                                // is dropped if Util.OnlyHexInString accepts "0A1F".
                                if (sCompany.IndexOf("-") >= 0)
                                {
                                    int ihypen = sCompany.IndexOf("-");
                                    if (ihypen > 0)
                                    {
                                        string sPrefix = sCompany.Substring(0, ihypen);

                                        if (Util.OnlyHexInString(sPrefix.Trim().Trim(new char[] { '.' })))
                                        {
                                            bInhex = true;
                                        }
                                    }
                                }
                                if (!bInhex)
                                {
                                    lstFinal.Add(sCompany);
                                }
                            }
                        }
                    }

                }
                sSegments = lstFinal.ToArray();
                // The table is filled by this call alone; if an exception happens earlier, nothing
                // is added and the caller gets the table unchanged.
                GetContact2013FNameLNameETC(lstFinal, ref HashConCalTask, sSubject);
                lstFinal.Clear();
                lstSegments.Clear();
            }
            catch { }

        }
        /// <summary>
        /// This Method is used to get the phone from the Line.
        /// </summary>
        private static void GetContactPhone2013(string sInData, ref string sPhone)
        {
            try
            {
                // When the line has an "@", the first "@"-separated piece with a digit after its
                // first character replaces the input; a piece that starts with a digit is not
                // chosen by this test.
                if (sInData.Contains("@"))
                {
                    string[] s = sInData.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string s1 in s)
                    {
                        int j = s1.IndexOfAny("0123456789".ToCharArray());
                        if (j > 0)
                        {
                            sInData = s1;
                            break;
                        }
                    }
                }

                // Parentheses are swapped for placeholder letters before the special-character
                // cleanup and restored afterwards, so they survive the cleanup.
                sInData = sInData.Replace("(", "TTT");
                sInData = sInData.Replace(")", "UUU");
                Util.ReplaceString(ref sInData, LstSpecialCharaters, "", "NA");
                // After cleanup, text of 6 characters or fewer ends the call with sPhone unchanged
                // and skips the digit-count check below.
                if (sInData.Length <= 6)
                {
                    return;
                }
                sInData = sInData.Replace("TTT", "(");
                sInData = sInData.Replace("UUU", ")");
                // Reading starts at the first '(' or digit, and only when sPhone is still empty,
                // so an existing phone is never appended to here.
                int i = sInData.IndexOfAny("(0123456789".ToCharArray());
                int iascii;
                // The non-breaking space U+00A0 is allowed inside a phone, as are ordinary spaces.
                string sNbsp = Convert.ToChar(0xA0).ToString();
                if (i >= 0 && string.IsNullOrEmpty(sPhone))
                {
                    sInData = sInData.Substring(i);
                    // Characters are copied until the first one that is not a digit, space, '+',
                    // '.', ';', '-', '_', parenthesis, non-breaking space, or one of the letters
                    // e, x, t, h, o, m, w, r, k. For example, "(555) 123-4567 ext 9 Fax" stops at
                    // 'F' and trims to "(555) 123-4567 ext 9".
                    foreach (char c in sInData)
                    {
                        if (!char.IsDigit(c))
                        {
                            if (c.ToString() != " " && c.ToString() != "+" && c.ToString() != "e" && c.ToString() != "x" && c.ToString() != "t" && c.ToString() != "."
                                && c.ToString() != ";" && c.ToString() != "h" && c.ToString() != "o" && c.ToString() != "m" && c.ToString() != "w" && c.ToString() != "r" && c.ToString() != "k" && c.ToString() != "-"
                                && c.ToString() != "_" && c.ToString() != sNbsp && c.ToString() != "(" && c.ToString() != ")")
                            {
                                break;
                            }
                        }
                        sPhone = sPhone + c;
                        i = i + 1;
                    }
                    i = i + 1;
                }
                sPhone = sPhone.Trim();
                string sPhoneGet = sPhone;
                // Counts ASCII digits 0 to 9 in the result; with fewer than 5 the phone is
                // cleared, so "ext 12" gives an empty value. The check also applies to a phone
                // passed in already set, whenever the input passed the length test.
                int iValidphone = 0;
                if (!string.IsNullOrEmpty(sPhoneGet))
                {
                    char[] sPhoneChars = sPhoneGet.ToCharArray();


                    foreach (char ch in sPhoneChars)
                    {
                        iascii = ch;
                        if (iascii >= 48 && iascii <= 57)
                        {
                            iValidphone = iValidphone + 1;
                        }
                    }
                    if (iValidphone < 5)
                    {
                        sPhone = "";
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// A null or empty subject returns before the table is touched. Otherwise LNAME, FNAME,
        /// MIDNAME and NAME are first reset to empty, so values from earlier calls never remain.
        /// Any exception is swallowed and leaves whatever keys were already set.
        /// </summary>
        public static void SplitContactFnameMNameLNameFromSubject(string sSubject, ref Hashtable HashConCalTask)
        {
            try
            {
                if (string.IsNullOrEmpty(sSubject))
                {
                    return;
                }
                // After these four blocks all four keys exist, so the later ContainsKey checks
                // always take the update branch.
                if (!HashConCalTask.ContainsKey("LNAME"))
                {
                    HashConCalTask.Add("LNAME", "");
                }
                else
                {
                    HashConCalTask["LNAME"] = "";

                }

                if (!HashConCalTask.ContainsKey("FNAME"))
                {
                    HashConCalTask.Add("FNAME", "");
                }
                else
                {
                    HashConCalTask["FNAME"] = "";
                }



                if (!HashConCalTask.ContainsKey("MIDNAME"))
                {
                    HashConCalTask.Add("MIDNAME", "");
                }
                else
                {
                    HashConCalTask["MIDNAME"] = "";
                }



                if (!HashConCalTask.ContainsKey("NAME"))
                {
                    HashConCalTask.Add("NAME", "");
                }
                else
                {
                    HashConCalTask["NAME"] = "";
                }



                // A subject with "@" is stored whole as FNAME and NAME and is not split, leaving
                // LNAME and MIDNAME empty.
                if (sSubject.Contains("@"))
                {
                    if (!string.IsNullOrEmpty(sSubject))
                    {
                        if (!HashConCalTask.ContainsKey("FNAME"))
                        {
                            HashConCalTask.Add("FNAME", sSubject);
                        }
                        else
                        {
                            HashConCalTask["FNAME"] = sSubject;
                        }
                    }

                    if (!string.IsNullOrEmpty(sSubject))
                    {
                        if (!HashConCalTask.ContainsKey("NAME"))
                        {
                            HashConCalTask.Add("NAME", sSubject);
                        }
                        else
                        {
                            HashConCalTask["NAME"] = sSubject;
                        }
                    }
                }
                else
                {
                    // Each of "-", "(", ")", "[" and "]" is replaced by a space only when its
                    // first occurrence is after position 0: "(Ann) Lee" keeps its leading "(" and
                    // splits into "(Ann" and "Lee".
                    int index = sSubject.IndexOf("-");
                    if (index > 0)
                    {
                        sSubject = sSubject.Replace("-", " ");
                    }
                    index = sSubject.IndexOf("(");
                    if (index > 0)
                    {
                        sSubject = sSubject.Replace("(", " ");
                    }
                    index = sSubject.IndexOf(")");
                    if (index > 0)
                    {
                        sSubject = sSubject.Replace(")", " ");
                    }
                    index = sSubject.IndexOf("[");
                    if (index > 0)
                    {
                        sSubject = sSubject.Replace("[", " ");
                    }
                    index = sSubject.IndexOf("]");
                    if (index > 0)
                    {
                        sSubject = sSubject.Replace("]", " ");
                    }
                    // Splitting drops empty entries, so the replaced characters and repeated
                    // spaces do not add words.
                    string[] strArr = sSubject.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    string sFirstName = "";
                    string sLastName = "";
                    string sMiddleName = "";
                    // NAME in every branch is the subject after the replacements above, not the
                    // original text; "Mary-Jane" is stored as "Mary Jane".
                    if (strArr.Length == 1)
                    {
                        sFirstName = strArr[0];
                        if (!string.IsNullOrEmpty(sFirstName))
                        {
                            if (!HashConCalTask.ContainsKey("FNAME"))
                            {
                                HashConCalTask.Add("FNAME", sFirstName);
                            }
                            else
                            {
                                HashConCalTask["FNAME"] = sFirstName;
                            }
                        }

                        if (!string.IsNullOrEmpty(sSubject))
                        {
                            if (!HashConCalTask.ContainsKey("NAME"))
                            {
                                HashConCalTask.Add("NAME", sSubject);
                            }
                            else
                            {
                                HashConCalTask["NAME"] = sSubject;
                            }
                        }

                    }
                    // Two words give FNAME and LNAME, with MIDNAME left empty.
                    if (strArr.Length == 2)
                    {
                        sFirstName = strArr[0];
                        sLastName = strArr[1];
                        if (!string.IsNullOrEmpty(sFirstName))
                        {
                            if (!HashConCalTask.ContainsKey("FNAME"))
                            {
                                HashConCalTask.Add("FNAME", sFirstName);
                            }
                            else
                            {
                                HashConCalTask["FNAME"] = sFirstName;
                            }
                        }

                        if (!string.IsNullOrEmpty(sLastName))
                        {
                            if (!HashConCalTask.ContainsKey("LNAME"))
                            {
                                HashConCalTask.Add("LNAME", sLastName);
                            }
                            else
                            {
                                HashConCalTask["LNAME"] = sLastName;
                            }
                        }

                        if (!string.IsNullOrEmpty(sSubject))
                        {
                            if (!HashConCalTask.ContainsKey("NAME"))
                            {
                                HashConCalTask.Add("NAME", sSubject);
                            }
                            else
                            {
                                HashConCalTask["NAME"] = sSubject;
                            }
                        }
                    }
                    // Three words map in order, so "Mary Jane Smith" gives FNAME "Mary", MIDNAME
                    // "Jane" and LNAME "Smith".
                    if (strArr.Length == 3)
                    {
                        sFirstName = strArr[0];
                        sMiddleName = strArr[1];
                        sLastName = strArr[2];
                        if (!string.IsNullOrEmpty(sMiddleName))
                        {
                            if (!HashConCalTask.ContainsKey("MIDNAME"))
                            {
                                HashConCalTask.Add("MIDNAME", sMiddleName);
                            }
                            else
                            {
                                HashConCalTask["MIDNAME"] = sMiddleName;
                            }
                        }

                        if (!string.IsNullOrEmpty(sFirstName))
                        {
                            if (!HashConCalTask.ContainsKey("FNAME"))
                            {
                                HashConCalTask.Add("FNAME", sFirstName);
                            }
                            else
                            {
                                HashConCalTask["FNAME"] = sFirstName;
                            }
                        }
                        if (!string.IsNullOrEmpty(sLastName))
                        {
                            if (!HashConCalTask.ContainsKey("LNAME"))
                            {
                                HashConCalTask.Add("LNAME", sLastName);
                            }
                            else
                            {
                                HashConCalTask["LNAME"] = sLastName;
                            }
                        }

                        if (!string.IsNullOrEmpty(sSubject))
                        {
                            if (!HashConCalTask.ContainsKey("NAME"))
                            {
                                HashConCalTask.Add("NAME", sSubject);
                            }
                            else
                            {
                                HashConCalTask["NAME"] = sSubject;
                            }
                        }
                    }
                    // With four words the first two form FNAME: "Ana Maria de Silva" gives FNAME
                    // "Ana Maria", MIDNAME "de" and LNAME "Silva".
                    if (strArr.Length == 4)
                    {
                        sFirstName = strArr[0] + " " + strArr[1];
                        sMiddleName = strArr[2];
                        sLastName = strArr[3];
                        if (!string.IsNullOrEmpty(sMiddleName))
                        {
                            if (!HashConCalTask.ContainsKey("MIDNAME"))
                            {
                                HashConCalTask.Add("MIDNAME", sMiddleName);
                            }
                            else
                            {
                                HashConCalTask["MIDNAME"] = sMiddleName;
                            }
                        }

                        if (!string.IsNullOrEmpty(sFirstName))
                        {
                            if (!HashConCalTask.ContainsKey("FNAME"))
                            {
                                HashConCalTask.Add("FNAME", sFirstName);
                            }
                            else
                            {
                                HashConCalTask["FNAME"] = sFirstName;
                            }
                        }
                        if (!string.IsNullOrEmpty(sLastName))
                        {
                            if (!HashConCalTask.ContainsKey("LNAME"))
                            {
                                HashConCalTask.Add("LNAME", sLastName);
                            }
                            else
                            {
                                HashConCalTask["LNAME"] = sLastName;
                            }
                        }

                        if (!string.IsNullOrEmpty(sSubject))
                        {
                            if (!HashConCalTask.ContainsKey("NAME"))
                            {
                                HashConCalTask.Add("NAME", sSubject);
                            }
                            else
                            {
                                HashConCalTask["NAME"] = sSubject;
                            }
                        }
                    }
                    // Five words split as two, two and one.
                    if (strArr.Length == 5)
                    {
                        sFirstName = strArr[0] + " " + strArr[1];
                        sMiddleName = strArr[2] + " " + strArr[3];
                        sLastName = strArr[4];
                        if (!string.IsNullOrEmpty(sMiddleName))
                        {
                            if (!HashConCalTask.ContainsKey("MIDNAME"))
                            {
                                HashConCalTask.Add("MIDNAME", sMiddleName);
                            }
                            else
                            {
                                HashConCalTask["MIDNAME"] = sMiddleName;
                            }
                        }

                        if (!string.IsNullOrEmpty(sFirstName))
                        {
                            if (!HashConCalTask.ContainsKey("FNAME"))
                            {
                                HashConCalTask.Add("FNAME", sFirstName);
                            }
                            else
                            {
                                HashConCalTask["FNAME"] = sFirstName;
                            }
                        }
                        if (!string.IsNullOrEmpty(sLastName))
                        {
                            if (!HashConCalTask.ContainsKey("LNAME"))
                            {
                                HashConCalTask.Add("LNAME", sLastName);
                            }
                            else
                            {
                                HashConCalTask["LNAME"] = sLastName;
                            }
                        }

                        if (!string.IsNullOrEmpty(sSubject))
                        {
                            if (!HashConCalTask.ContainsKey("NAME"))
                            {
                                HashConCalTask.Add("NAME", sSubject);
                            }
                            else
                            {
                                HashConCalTask["NAME"] = sSubject;
                            }
                        }
                    }
                    // Six words split as two, two and two. Seven or more words match no branch, so
                    // all four keys, NAME included, stay empty.
                    if (strArr.Length == 6)
                    {
                        sFirstName = strArr[0] + " " + strArr[1];
                        sMiddleName = strArr[2] + " " + strArr[3];
                        sLastName = strArr[4] + " " + strArr[5];
                        if (!string.IsNullOrEmpty(sMiddleName))
                        {
                            if (!HashConCalTask.ContainsKey("MIDNAME"))
                            {
                                HashConCalTask.Add("MIDNAME", sMiddleName);
                            }
                            else
                            {
                                HashConCalTask["MIDNAME"] = sMiddleName;
                            }
                        }

                        if (!string.IsNullOrEmpty(sFirstName))
                        {
                            if (!HashConCalTask.ContainsKey("FNAME"))
                            {
                                HashConCalTask.Add("FNAME", sFirstName);
                            }
                            else
                            {
                                HashConCalTask["FNAME"] = sFirstName;
                            }
                        }
                        if (!string.IsNullOrEmpty(sLastName))
                        {
                            if (!HashConCalTask.ContainsKey("LNAME"))
                            {
                                HashConCalTask.Add("LNAME", sLastName);
                            }
                            else
                            {
                                HashConCalTask["LNAME"] = sLastName;
                            }
                        }

                        if (!string.IsNullOrEmpty(sSubject))
                        {
                            if (!HashConCalTask.ContainsKey("NAME"))
                            {
                                HashConCalTask.Add("NAME", sSubject);
                            }
                            else
                            {
                                HashConCalTask["NAME"] = sSubject;
                            }
                        }
                    }

                }
            }
            catch { }
        }
        #endregion

    }
}
