// Part of the EWS stand-in: the item properties that ObleZoPST's Util setters (ObleZoPST/src/Util.Pst.cs) set, as plain
// values that Item.Save writes with the item's other properties.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum EmailAddressKey { EmailAddress1, EmailAddress2 }
    public enum PhoneNumberKey { HomePhone, MobilePhone, BusinessPhone, BusinessFax, Pager }

    public partial class Item
    {
        public DateTime? DateTimeSent { get; set; }
        public DateTime? DateTimeReceived { get; set; }
    }

    public partial class Contact
    {
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string CompanyName { get; set; }
        public string JobTitle { get; set; }
        public string FileAs { get; set; }
        /// <summary>
        /// Plain dictionaries here, where the real API uses its own EmailAddressDictionary and
        /// PhoneNumberDictionary types.
        /// </summary>
        public Dictionary<EmailAddressKey, string> EmailAddresses { get; } = new Dictionary<EmailAddressKey, string>();
        public Dictionary<PhoneNumberKey, string> PhoneNumbers { get; } = new Dictionary<PhoneNumberKey, string>();
    }

    public partial class Appointment
    {
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public string Location { get; set; }
    }

    public partial class Task
    {
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? CompleteDate { get; set; }
        public double? PercentComplete { get; set; }
    }
}
