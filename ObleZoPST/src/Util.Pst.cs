/*
 * Copies contact, group, calendar and task values from a hashtable of fixed upper-case keys into
 * Redemption items and EWS items. Each setter fills whichever of its ref items is non-null, so a
 * caller may pass items of both kinds or of only one. HashValue and HashDate do every lookup: a
 * missing key gives "" and a missing or rejected date gives null, so the setters can skip those
 * fields. Each setter catches and traces its own exceptions, so a failure stops the filling
 * partway and returns without throwing. The Release methods only set the caller's variable to
 * null.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Exchange.WebServices.Data;

namespace ObleZo
{
    // ObleZoPST's own Util members: they fill the Redemption (PST) and EWS (Office 365 / Exchange) items from the
    // contact, calendar and task values that ObleZo.exe staged in the item's hashtable, and release the items.
    public static partial class Util
    {
        // A staged value, trimmed; "" when the key is missing.
        private static string HashValue(Hashtable HashConCalTask, string sKey)
        {
            // A null hashtable and a null entry both give "", and values are trimmed, so a
            // whitespace-only entry counts as missing in the != "" checks below.
            return HashConCalTask != null && HashConCalTask[sKey] != null ? HashConCalTask[sKey].ToString().Trim() : "";
        }

        /// <summary>
        /// Parses with DateTime.TryParse under the current culture and rejects any year of 1601 or
        /// earlier. For example, "1601-01-01" parses but gives null, while "2020-05-01 10:00" is
        /// kept; text that does not parse also gives null.
        /// </summary>
        private static DateTime? HashDate(Hashtable HashConCalTask, string sKey)
        {
            DateTime dtValue;
            return DateTime.TryParse(HashValue(HashConCalTask, sKey), out dtValue) && dtValue.Year > 1601 ? dtValue : (DateTime?)null;
        }

        /// <summary>
        /// Contact and group fields from the staged keys. sSubject stands in for a missing full name; a contact
        /// picture file is attached to the contact.
        /// </summary>
        public static void SetContactDataToRDOContact(string sSubject, ref Redemption.RDOContactItem objContact, ref Redemption.RDODistListItem objContactgrp,
            ref Contact obj365Contact, ref ContactGroup obj365Contactgrp, ref Hashtable HashConCalTask, string sContactPic)
        {
            // Any exception, even one from a single property setter, lands in the catch, so every
            // field after it, on this item and on the later items, stays unset.
            try
            {
                // NAME falls back to sSubject, and this name is also the fallback for FileAs and
                // the names of both kinds of group. An empty NAME with an empty sSubject therefore
                // leaves all of these empty.
                string sName = HashValue(HashConCalTask, "NAME") != "" ? HashValue(HashConCalTask, "NAME") : sSubject;
                int nSensitivity;
                if (objContact != null)
                {
                    objContact.FullName = sName;
                    objContact.FirstName = HashValue(HashConCalTask, "FNAME");
                    objContact.MiddleName = HashValue(HashConCalTask, "MIDNAME");
                    objContact.LastName = HashValue(HashConCalTask, "LNAME");
                    objContact.Title = HashValue(HashConCalTask, "TITLE");
                    objContact.Suffix = HashValue(HashConCalTask, "SUFFIX");
                    objContact.Initials = HashValue(HashConCalTask, "INITIALS");
                    objContact.FileAs = HashValue(HashConCalTask, "FILEAS") != "" ? HashValue(HashConCalTask, "FILEAS") : sName;
                    objContact.CompanyName = HashValue(HashConCalTask, "COMPANY");
                    objContact.JobTitle = HashValue(HashConCalTask, "JOBTITLE");
                    objContact.Email1Address = HashValue(HashConCalTask, "EMAIL");
                    objContact.Email2Address = HashValue(HashConCalTask, "EMAIL2");
                    objContact.HomeTelephoneNumber = HashValue(HashConCalTask, "HOMEPHONE");
                    objContact.MobileTelephoneNumber = HashValue(HashConCalTask, "MOBILEPHONE");
                    objContact.BusinessTelephoneNumber = HashValue(HashConCalTask, "BUSINESSPHONE");
                    objContact.BusinessFaxNumber = HashValue(HashConCalTask, "FAX");
                    objContact.PagerNumber = HashValue(HashConCalTask, "PAGER");
                    objContact.BusinessAddress = HashValue(HashConCalTask, "ADDRESS");
                    objContact.BusinessAddressStreet = HashValue(HashConCalTask, "BSTREET");
                    objContact.BusinessAddressCity = HashValue(HashConCalTask, "BCITY");
                    objContact.BusinessAddressState = HashValue(HashConCalTask, "BSTATE");
                    objContact.BusinessAddressPostalCode = HashValue(HashConCalTask, "BPOSTCODE");
                    objContact.BusinessAddressCountry = HashValue(HashConCalTask, "BCOUNTRY");
                    objContact.HomeAddress = HashValue(HashConCalTask, "ADDRESSH");
                    objContact.HomeAddressStreet = HashValue(HashConCalTask, "HSTREET");
                    objContact.HomeAddressCity = HashValue(HashConCalTask, "HCITY");
                    objContact.HomeAddressState = HashValue(HashConCalTask, "HSTATE");
                    objContact.HomeAddressPostalCode = HashValue(HashConCalTask, "HPOSTCODE");
                    objContact.HomeAddressCountry = HashValue(HashConCalTask, "HCOUNTRY");
                    objContact.User1 = HashValue(HashConCalTask, "USER1");
                    // Birthday and anniversary are written only when HashDate accepts the value,
                    // so otherwise the item keeps its own value; each check parses the text a
                    // second time to read .Value.
                    if (HashDate(HashConCalTask, "BIRTHDAY") != null)
                        objContact.Birthday = HashDate(HashConCalTask, "BIRTHDAY").Value;
                    if (HashDate(HashConCalTask, "ANNIVERSARY") != null)
                        objContact.Anniversary = HashDate(HashConCalTask, "ANNIVERSARY").Value;
                    // Sensitivity is applied only for an integer from 0 to 3; "5" or "high" leaves
                    // the item's value untouched.
                    if (int.TryParse(HashValue(HashConCalTask, "SENSITIVITY"), out nSensitivity) && nSensitivity >= 0 && nSensitivity <= 3)
                        objContact.Sensitivity = nSensitivity;
                    // The picture is attached only if the path names an existing file, and the
                    // attachment is always named ContactPicture.jpg whatever the source file is
                    // called.
                    if (!string.IsNullOrEmpty(sContactPic) && File.Exists(sContactPic))
                        objContact.Attachments.Add(sContactPic, 1, -1, "ContactPicture.jpg");
                }

                if (objContactgrp != null)
                {
                    objContactgrp.DLName = sName;
                    // EMAILMEMBERGRP is a semicolon list: blank pieces are skipped and each member
                    // is trimmed, so "a@x; ;b@x;" adds two members. A missing key splits into one
                    // blank piece and adds none.
                    foreach (string sMember in HashValue(HashConCalTask, "EMAILMEMBERGRP").Split(';'))
                    {
                        if (sMember.Trim() != "")
                            objContactgrp.AddMember(sMember.Trim());
                    }
                }

                // The EWS contact gets only these fields; full name, title, postal addresses,
                // dates, sensitivity and picture stay on the PST contact alone.
                if (obj365Contact != null)
                {
                    obj365Contact.GivenName = HashValue(HashConCalTask, "FNAME");
                    obj365Contact.MiddleName = HashValue(HashConCalTask, "MIDNAME");
                    obj365Contact.Surname = HashValue(HashConCalTask, "LNAME");
                    obj365Contact.CompanyName = HashValue(HashConCalTask, "COMPANY");
                    obj365Contact.JobTitle = HashValue(HashConCalTask, "JOBTITLE");
                    obj365Contact.FileAs = HashValue(HashConCalTask, "FILEAS") != "" ? HashValue(HashConCalTask, "FILEAS") : sName;
                    // These indexer assignments run even for empty staged values, so a missing key
                    // assigns "" to that email or phone slot.
                    obj365Contact.EmailAddresses[EmailAddressKey.EmailAddress1] = HashValue(HashConCalTask, "EMAIL");
                    obj365Contact.EmailAddresses[EmailAddressKey.EmailAddress2] = HashValue(HashConCalTask, "EMAIL2");
                    obj365Contact.PhoneNumbers[PhoneNumberKey.HomePhone] = HashValue(HashConCalTask, "HOMEPHONE");
                    obj365Contact.PhoneNumbers[PhoneNumberKey.MobilePhone] = HashValue(HashConCalTask, "MOBILEPHONE");
                    obj365Contact.PhoneNumbers[PhoneNumberKey.BusinessPhone] = HashValue(HashConCalTask, "BUSINESSPHONE");
                    obj365Contact.PhoneNumbers[PhoneNumberKey.BusinessFax] = HashValue(HashConCalTask, "FAX");
                    obj365Contact.PhoneNumbers[PhoneNumberKey.Pager] = HashValue(HashConCalTask, "PAGER");
                }

                // The EWS group gets only its display name, and only when the name is non-empty;
                // no members are added to it here.
                if (obj365Contactgrp != null && sName != "")
                    obj365Contactgrp.DisplayName = sName;
            }
            catch (Exception ex)
            {
                // ToString puts the exception type, message and stack trace into the trace line.
                WriteTrace("Error in SetContactDataToRDOContact : " + ex.ToString());
            }
        }

        /// <summary>
        /// Start, end (half an hour after the start when missing or not later), location and time zone; an item
        /// without a start takes dtReceived.
        /// </summary>
        public static void SetCalendarDataToRDOAppointment(string sSubject, ref Redemption.RDOAppointmentItem objCalendar, ref Appointment obj365Calendar,
            ref Hashtable HashConCalTask, DateTime dtReceived)
        {
            try
            {
                // Start falls back to dtReceived and end falls back to start. An end that is not
                // after the start becomes start plus 30 minutes: start 10:00 with end 09:00, or
                // with no end, gives 10:30.
                DateTime dtStart = HashDate(HashConCalTask, "CALSTDATE") ?? dtReceived;
                DateTime dtEnd = HashDate(HashConCalTask, "CALENDDATE") ?? dtStart;
                if (dtEnd <= dtStart)
                    dtEnd = dtStart.AddMinutes(30);
                int nSensitivity;

                if (objCalendar != null)
                {
                    objCalendar.Start = dtStart;
                    objCalendar.End = dtEnd;
                    objCalendar.Location = HashValue(HashConCalTask, "CALLOCATION");
                    objCalendar.TimeZoneDescription = HashValue(HashConCalTask, "TIMEZONE");
                    // Busy status is set to 2 for every PST appointment, whatever was staged.
                    objCalendar.BusyStatus = 2;
                    if (int.TryParse(HashValue(HashConCalTask, "SENSITIVITY"), out nSensitivity) && nSensitivity >= 0 && nSensitivity <= 3)
                        objCalendar.Sensitivity = nSensitivity;
                }

                // The EWS appointment gets only start, end and location; time zone, busy status
                // and sensitivity go to the PST item alone.
                if (obj365Calendar != null)
                {
                    obj365Calendar.Start = dtStart;
                    obj365Calendar.End = dtEnd;
                    obj365Calendar.Location = HashValue(HashConCalTask, "CALLOCATION");
                }
            }
            catch (Exception ex)
            {
                WriteTrace("Error in SetCalendarDataToRDOAppointment : " + ex.ToString());
            }
        }

        /// <summary>
        /// Start, due and completion dates, owner, status ("Not started" ... "Deferred") and percent complete.
        /// </summary>
        public static void SetTaskDataToRDOTask(string sSubject, ref Redemption.RDOTaskItem objTasks, ref Microsoft.Exchange.WebServices.Data.Task obj365Tasks,
            ref Hashtable HashConCalTask)
        {
            try
            {
                DateTime? dtStart = HashDate(HashConCalTask, "STARTDATE");
                DateTime? dtDue = HashDate(HashConCalTask, "DUEDATE");
                DateTime? dtDone = HashDate(HashConCalTask, "COMPLETEDDATE");
                // STATUS is trimmed, lowercased and looked up in the five names, so its position
                // from 0 to 4 becomes the status code. For example, "Completed" gives 2, and an
                // unknown or missing status gives -1.
                int nStatus = Array.IndexOf(new[] { "not started", "in progress", "completed", "waiting on someone else", "deferred" },
                    HashValue(HashConCalTask, "STATUS").ToLower());
                int nPercent;
                // A missing or non-integer percent becomes 100 when the status is completed (2)
                // and 0 otherwise. A parsed value is used as it is with no range applied, so "150"
                // passes through.
                if (!int.TryParse(HashValue(HashConCalTask, "PERCOMPLETE"), out nPercent))
                    nPercent = nStatus == 2 ? 100 : 0;

                if (objTasks != null)
                {
                    // PST dates are written only when parsed, so existing values are kept. The EWS
                    // task below takes the nullable values directly, so a missing date assigns
                    // null there.
                    if (dtStart != null)
                        objTasks.StartDate = dtStart.Value;
                    if (dtDue != null)
                        objTasks.DueDate = dtDue.Value;
                    if (dtDone != null)
                        objTasks.DateCompleted = dtDone.Value;
                    // A status of -1 leaves the PST task's status unchanged, while percent
                    // complete and owner are always written, "" included.
                    if (nStatus >= 0)
                        objTasks.Status = nStatus;
                    objTasks.PercentComplete = nPercent;
                    objTasks.Owner = HashValue(HashConCalTask, "OWNER");
                }

                if (obj365Tasks != null)
                {
                    obj365Tasks.StartDate = dtStart;
                    obj365Tasks.DueDate = dtDue;
                    obj365Tasks.CompleteDate = dtDone;
                    // The EWS task receives the same percent as the PST task, and neither status
                    // nor owner is copied to it.
                    obj365Tasks.PercentComplete = nPercent;
                }
            }
            catch (Exception ex)
            {
                WriteTrace("Error in SetTaskDataToRDOTask : " + ex.ToString());
            }
        }

        /// <summary>
        /// The sent (bSent) or received time of whichever server item is set.
        /// </summary>
        public static void AddDateTimeToOffice365(DateTime dtValue, bool bSent, ref EmailMessage obj365Mail, ref Contact obj365Contact,
            ref ContactGroup obj365Contactgrp, ref Appointment obj365Calendar, ref Microsoft.Exchange.WebServices.Data.Task obj365Tasks)
        {
            // The five server items are walked as one array. Each non-null item gets dtValue as
            // its sent time when bSent is true and as its received time otherwise, so when several
            // items are set they all get the same time.
            foreach (Item objItem in new Item[] { obj365Mail, obj365Contact, obj365Contactgrp, obj365Calendar, obj365Tasks })
            {
                if (objItem != null && bSent)
                    objItem.DateTimeSent = dtValue;
                else if (objItem != null)
                    objItem.DateTimeReceived = dtValue;
            }
        }

        // The items are plain objects here: releasing one drops the reference.
        public static void Release365Mail(ref EmailMessage obj) { obj = null; }
        public static void Release365Contact(ref Contact obj) { obj = null; }
        public static void Release365Contactgrp(ref ContactGroup obj) { obj = null; }
        public static void Release365Calendar(ref Appointment obj) { obj = null; }
        public static void Release365Tasks(ref Microsoft.Exchange.WebServices.Data.Task obj) { obj = null; }
        public static void ReleaseRedmRDOMail(ref Redemption.RDOMail obj) { obj = null; }
        public static void ReleaseRedmRDOContact(ref Redemption.RDOContactItem obj) { obj = null; }
        public static void ReleaseRedmRDOContactgrp(ref Redemption.RDODistListItem obj) { obj = null; }
        public static void ReleaseRedmRDOCalendar(ref Redemption.RDOAppointmentItem obj) { obj = null; }
        public static void ReleaseRedmRDOTasks(ref Redemption.RDOTaskItem obj) { obj = null; }
        public static void ReleaseRedmRDOFolder(ref Redemption.RDOFolder obj) { obj = null; }
        public static void ReleaseRedmRDOFolders(ref Redemption.RDOFolders obj) { obj = null; }
        public static void ReleaseRedmRDOPstStore(ref Redemption.RDOPstStore obj) { obj = null; }
        /// <summary>
        /// Like the other Release methods, it clears only the variable passed by ref; any other
        /// reference to the same object still holds it.
        /// </summary>
        public static void ReleaseRedmRDOSession(ref Redemption.RDOSession obj) { obj = null; }
    }
}
