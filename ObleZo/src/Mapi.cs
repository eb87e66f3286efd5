/*
 * Names the property identifiers used to read message, contact, task, appointment and attachment
 * values, so callers use names instead of raw numbers.
 */
namespace ObleZo
{
    // The MAPI properties OstToPst reads through libpff, numbered as libpff's LIBPFF_ENTRY_TYPE_* (libpff/mapi.h).
    public class Mapi
    {
        /// <summary>
        /// Each value is a property ID, the upper 16 bits of a MAPI property tag without its type
        /// part, kept unsigned by the uint backing.
        /// </summary>
        public enum EntryTypes : uint
        {
            MessageImportance = 0x0017,
            MessagePriority = 0x0026,
            MessageSubject = 0x0037,
            MessageHeaders = 0x007d,
            MessageSenderName = 0x0c1a,
            MessageSenderEmailAddress = 0x0c1f,
            /// <summary>
            /// Members spelled as LIBPFF_ENTRY_TYPE_* carry the same kind of value as the others;
            /// only their name style differs.
            /// </summary>
            LIBPFF_ENTRY_TYPE_MESSAGE_DISPLAY_TO = 0x0e04,
            MessageSize = 0x0e08,
            MessageStatus = 0x0e17,
            MessageBodyText = 0x1000,
            MessageBodyRTF = 0x1009,
            MessageBodyHTML = 0x1013,
            /// <summary>
            /// 0x3001 is the same ID as the S3001 column under which the 2010 reader finds an
            /// attachment's name.
            /// </summary>
            DisplayName = 0x3001,
            ContainerClass = 0x3613,
            AttachmentFilenameLong = 0x3707,
            ContactCallbackPhoneNumber = 0x3a02,
            LIBPFF_ENTRY_TYPE_CONTACT_GENERATIONAL_ABBREVIATION = 0x3a05,
            ContactGivenName = 0x3a06,
            ContactBusinessPhoneNumber1 = 0x3a08,
            ContactHomePhoneNumber = 0x3a09,
            ContactInitials = 0x3a0a,
            ContactSurname = 0x3a11,
            ContactPostalAddress = 0x3a15,
            ContactCompanyName = 0x3a16,
            ContactJobTitle = 0x3a17,
            ContactDepartmentName = 0x3a18,
            LIBPFF_ENTRY_TYPE_CONTACT_OFFICE_LOCATION = 0x3a19,
            ContactPrimaryPhoneNumber = 0x3a1a,
            ContactBusinessPhoneNumber2 = 0x3a1b,
            ContactMobilePhoneNumber = 0x3a1c,
            ContactBusinessFaxNumber = 0x3a24,
            ContactCountry = 0x3a26,
            LIBPFF_ENTRY_TYPE_CONTACT_LOCALITY = 0x3a27,
            ContactTitle = 0x3a45,
            /// <summary>
            /// 0x3fde matches the L3fde column that GetCodePageFromBody reads for the internet code
            /// page.
            /// </summary>
            MessageBodyCodepage = 0x3fde,
            /// <summary>
            /// From 0x8000 up, the IDs fall in MAPI's named-property range, unlike the fixed IDs
            /// above.
            /// </summary>
            DistributionListName = 0x8053,
            ContactEmailAddress1 = 0x8083,
            ContactEmailAddress2 = 0x8093,
            ContactEmailAddress3 = 0x80a3,
            TaskStatus = 0x8101,
            TaskPercentageCommplete = 0x8102,
            TaskIsComplete = 0x811c,
            TaskIsRecurring = 0x8126,
            AppointmentBusyStatus = 0x8205,
            AppointmentLocation = 0x8208,
            AppointmentDuration = 0x8213,
            AppointmentIsRecurring = 0x8223,
            AppointmentRecurrencePattern = 0x8232,
            AppointmentTimezone = 0x8234
        }
    }
}
