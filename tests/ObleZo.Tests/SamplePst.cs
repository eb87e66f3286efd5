using System;
using System.IO;
using System.Reflection;

namespace ObleZo.Tests
{
    /// <summary>
    /// Test helper. Create(path) writes a Unicode PST through the Redemption stand-in (libpff reads it; a copy renamed
    /// .ost or .nst goes through the OST path). Under "Top of Personal Folders": Inbox with the mails "Hi" (Alice a@x.org
    /// to Bob b@y.org, plain body "Hello ✓ Grüße", attachment report.txt) and "Second" (Carol c@x.org, HTML body
    /// "&lt;p&gt;Second &lt;b&gt;body&lt;/b&gt;&lt;/p&gt;"), sent and received at Sent and Sent + 1 day, and an empty
    /// subfolder Sub; Contacts with John Smith j@a.com, Acme, home 111, mobile 222, business 333, address "1 Main St";
    /// Calendar with "Meet" in Room 1, Start to Start + 1 h; Tasks with "Do it", Start to Start + 1 day, in progress, 50 %,
    /// owner Alice. OpenMain(type, path) opens an "OST" or "PST" file in the main window as frmEDBOST's Continue does.
    /// </summary>
    public static class SamplePst
    {
        public static readonly DateTime Sent = new DateTime(2024, 3, 4, 5, 6, 7, DateTimeKind.Local);
        public static readonly DateTime Start = new DateTime(2024, 3, 6, 10, 0, 0, DateTimeKind.Local);

        // The program opens one file a run: libpff keeps the handle OstToPst opened and won't make another over it.
        public static frmMainEDB OpenMain(string sType, string sPath)
        {
            typeof(OstToPst).GetField("_PFFHandler", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, IntPtr.Zero);
            ClsData.APPLICATION_TYPE = sType;
            ClsData.sEDBPath = sPath;
            ClsData.FileOpenErrorOST = ClsData.DisplayVCPlusRedistMsg = false;
            ClsData.dtEsedbTree.Clear();
            return new frmMainEDB();
        }

        public static void Create(string sPath)
        {
            string sAttachment = Path.Combine(Path.GetDirectoryName(sPath), "report.txt");
            File.WriteAllText(sAttachment, "attachment text");
            Redemption.RDOSession objSession = RedemptionLoader.new_RDOSession();
            Redemption.RDOPstStore objStore = objSession.LogonPstStore(sPath, 1, "Box");
            Redemption.RDOFolder objRoot = objSession.GetFolderFromID(objStore.IPMRootFolder.EntryID, objStore.EntryID, 0);
            Redemption.RDOFolder objInbox = objRoot.Folders.Add("Inbox", "IPF.Note");
            Redemption.RDOMail objMail = objInbox.Items.Add("IPM.Note");
            objMail.Subject = "Hi"; objMail.Body = "Hello ✓ Grüße"; objMail.SenderName = "Alice"; objMail.SenderEmailAddress = "a@x.org";
            objMail.To = "Bob <b@y.org>"; objMail.SentOn = objMail.ReceivedTime = Sent;
            objMail.Attachments.Add(sAttachment, 1, 1, "report.txt");
            objMail.Save();
            objMail = objInbox.Items.Add("IPM.Note");
            objMail.Subject = "Second"; objMail.HTMLBody = "<p>Second <b>body</b></p>"; objMail.SenderName = "Carol"; objMail.SenderEmailAddress = "c@x.org";
            objMail.To = "Bob <b@y.org>"; objMail.SentOn = objMail.ReceivedTime = Sent.AddDays(1);
            objMail.Save();
            objInbox.Folders.Add("Sub", "IPF.Note");
            Redemption.RDOContactItem objContact = (Redemption.RDOContactItem)objRoot.Folders.Add("Contacts", "IPF.Contact").Items.Add("IPM.Contact");
            objContact.FirstName = "John"; objContact.LastName = "Smith"; objContact.Email1Address = "j@a.com"; objContact.CompanyName = "Acme";
            objContact.HomeTelephoneNumber = "111"; objContact.MobileTelephoneNumber = "222"; objContact.BusinessTelephoneNumber = "333"; objContact.BusinessAddress = "1 Main St";
            objContact.Save();
            Redemption.RDOAppointmentItem objAppointment = (Redemption.RDOAppointmentItem)objRoot.Folders.Add("Calendar", "IPF.Appointment").Items.Add("IPM.Appointment");
            objAppointment.Subject = "Meet"; objAppointment.Start = Start; objAppointment.End = Start.AddHours(1); objAppointment.Location = "Room 1"; objAppointment.BusyStatus = 2;
            objAppointment.Save();
            Redemption.RDOTaskItem objTask = (Redemption.RDOTaskItem)objRoot.Folders.Add("Tasks", "IPF.Task").Items.Add("IPM.Task");
            objTask.Subject = "Do it"; objTask.StartDate = Start; objTask.DueDate = Start.AddDays(1); objTask.Status = 1; objTask.PercentComplete = 50; objTask.Owner = "Alice";
            objTask.Save();
        }
    }
}
