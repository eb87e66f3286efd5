// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data), plain: the server is the mailbox store
// on this machine (MailStore.cs); the Url is never contacted. The mailbox is the impersonated address, else the
// credentials' user; a user the store does not know is refused as the real client is. Folders are directories;
// a saved item is <id>.eml (its MimeContent) or, without MimeContent, <id>.txt (its set properties), and each
// attachment is copied beside it as <id>_<name>. ItemSetterProperties.cs adds more properties to the items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013 }
    public enum WellKnownFolderName { MsgFolderRoot, Root }
    public enum BasePropertySet { IdOnly, FirstClassProperties }
    public enum FolderTraversal { Shallow, Deep }
    public enum ConflictResolutionMode { AutoResolve }
    public enum ConnectingIdType { SmtpAddress }
    public enum ResolveNameSearchLocation { DirectoryOnly }
    public enum MapiPropertyType { Integer, IntegerArray }
    public enum Importance { Low, Normal, High }

    public class ServiceRequestException : Exception { internal ServiceRequestException(string message) : base(message) { } }
    public class ServiceResponseException : Exception { internal ServiceResponseException(string message) : base(message) { } }

    public abstract class ExchangeCredentials { }

    public class WebCredentials : ExchangeCredentials
    {
        internal readonly string User;
        /// <summary>
        /// The password is ignored, so any password passes for a user the store knows, where the
        /// real server checks it.
        /// </summary>
        public WebCredentials(string username, string password) { User = username; }
    }

    public class ImpersonatedUserId
    {
        internal readonly string Id;
        public ImpersonatedUserId(ConnectingIdType idType, string id) { Id = id; }
    }

    public class ExchangeService
    {
        public ExchangeService() { }
        public ExchangeService(ExchangeVersion requestedServerVersion) { }

        public ExchangeCredentials Credentials { get; set; }
        public Uri Url { get; set; }
        /// <summary>
        /// Stored only: Box reads just WebCredentials, so default credentials without them give the
        /// 401 here, where the real client signs in as the current Windows user.
        /// </summary>
        public bool UseDefaultCredentials { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        // The folder of the mailbox this service acts on; every call goes through here.
        internal string Box()
        {
            string own = MailStore.Find((Credentials as WebCredentials)?.User);
            if (own == null) throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
            return ImpersonatedUserId == null ? own
                : MailStore.Find(ImpersonatedUserId.Id) ?? throw new ServiceResponseException("The SMTP address has no mailbox associated with it.");
        }

        /// <summary>
        /// Root and MsgFolderRoot both list the mailbox directory itself, and only the first
        /// PageSize folders come back, with no later pages.
        /// </summary>
        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, FolderView view) => Find(Box(), view);
        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view) { Box(); return Find(parentFolderId.Dir, view); }

        FindFoldersResults Find(string dir, FolderView view) => new FindFoldersResults(
            Directory.GetDirectories(dir, "*", view.Traversal == FolderTraversal.Deep ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .OrderBy(d => d).Take(view.PageSize).Select(d => new Folder(this, d)));

        // Lists the store's mailboxes whose address holds the name ("SMTP:" alone lists them all).
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation location, bool returnContactDetails, PropertySet contactDataPropertySet)
        {
            Box();
            string key = Regex.Replace(nameToResolve, "^smtp:", "", RegexOptions.IgnoreCase);
            return new NameResolutionCollection(MailStore.Mailboxes().Where(a => a.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(a => new NameResolution(a)).ToList());
        }
    }

    public class NameResolution
    {
        /// <summary>
        /// A Contact is built even when returnContactDetails is false, where the real service
        /// leaves Contact null then.
        /// </summary>
        internal NameResolution(string address) { Mailbox = new EmailAddress(address); Contact = new Contact(address.Split('@')[0]); }
        public EmailAddress Mailbox { get; }
        public Contact Contact { get; }
    }

    public class NameResolutionCollection : Collection<NameResolution>
    {
        internal NameResolutionCollection(IList<NameResolution> list) : base(list) { }
    }

    public class PropertyDefinitionBase { }
    public class PropertyDefinition : PropertyDefinitionBase { }
    public static class FolderSchema { public static readonly PropertyDefinition DisplayName = new PropertyDefinition(); }

    // Every property is in the store's answer, so a property set selects nothing here.
    public class PropertySet
    {
        public PropertySet(BasePropertySet basePropertySet) { }
        public void Add(PropertyDefinitionBase property) { }
    }

    public class FolderView
    {
        internal readonly int PageSize;
        public FolderView(int pageSize) { PageSize = pageSize; }
        public PropertySet PropertySet { get; set; }
        public FolderTraversal Traversal { get; set; }
    }

    public class FolderId
    {
        internal readonly string Dir;
        internal FolderId(string dir) { Dir = dir; }
        public override string ToString() => Dir;
    }

    public class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults(IEnumerable<Folder> folders) { Folders = new Collection<Folder>(folders.ToList()); }
        public Collection<Folder> Folders { get; }
        public IEnumerator<Folder> GetEnumerator() => Folders.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Folder
    {
        internal const string HasId = "This operation can't be performed because this service object already has an ID. To update this service object, use the Update() method instead.";
        readonly ExchangeService service;

        public Folder(ExchangeService service) { this.service = service; }
        internal Folder(ExchangeService service, string dir) : this(service) { DisplayName = Path.GetFileName(dir); Id = new FolderId(dir); }

        public string DisplayName { get; set; }
        /// <summary>
        /// Stored only: FolderClass, like the CalendarFolder and other subclasses, gives a plain
        /// directory here, without the folder class the server keeps.
        /// </summary>
        public string FolderClass { get; set; }
        public FolderId Id { get; private set; }

        public void Save(WellKnownFolderName parentFolderName) => Create(service.Box());
        public void Save(FolderId parentFolderId) { service.Box(); Create(parentFolderId.Dir); }

        void Create(string parent)
        {
            if (Id != null) throw new InvalidOperationException(HasId);
            string dir = Path.Combine(parent, MailStore.Safe(DisplayName));
            if (Directory.Exists(dir)) throw new ServiceResponseException("A folder with the specified name already exists.");
            Id = new FolderId(Directory.CreateDirectory(dir).FullName);
        }
    }

    public class CalendarFolder : Folder { public CalendarFolder(ExchangeService service) : base(service) { } }
    public class ContactsFolder : Folder { public ContactsFolder(ExchangeService service) : base(service) { } }
    public class TasksFolder : Folder { public TasksFolder(ExchangeService service) : base(service) { } }
    public class SearchFolder : Folder { public SearchFolder(ExchangeService service) : base(service) { } }

    /// <summary>
    /// The address is dropped, while the real Mailbox keeps it as its Address.
    /// </summary>
    public class Mailbox { public Mailbox(string smtpAddress) { } }

    public class EmailAddress
    {
        public EmailAddress(string smtpAddress) { Address = smtpAddress; }
        public string Address { get; }
        public override string ToString() => Address;
    }

    public class EmailAddressCollection : Collection<EmailAddress>
    {
        public EmailAddress Add(string smtpAddress) { var a = new EmailAddress(smtpAddress); Add(a); return a; }
        public void AddRange(IEnumerable<string> smtpAddresses) { foreach (string s in smtpAddresses) Add(s); }
    }

    public class MessageBody
    {
        readonly string text;
        public MessageBody(string text) { this.text = text; }
        public static implicit operator MessageBody(string textBody) => new MessageBody(textBody);
        public override string ToString() => text;
    }

    public class MimeContent
    {
        internal readonly byte[] Content;
        /// <summary>
        /// The character set is ignored, and the bytes are written as they are.
        /// </summary>
        public MimeContent(string characterSet, byte[] content) { Content = content; }
    }

    public class ExtendedPropertyDefinition
    {
        internal readonly int Tag;
        /// <summary>
        /// The MAPI type is ignored; only the tag keys the value.
        /// </summary>
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType) { Tag = tag; }
    }

    public class Attachment
    {
        internal string Name;
        public string ContentId { get; set; }
        public override string ToString() => Name;
    }

    public class FileAttachment : Attachment
    {
        internal readonly string FileName;
        internal FileAttachment(string name, string fileName) { Name = name; FileName = fileName; }
    }

    public class AttachmentCollection : Collection<Attachment>
    {
        public FileAttachment AddFileAttachment(string name, string fileName) { var a = new FileAttachment(name, fileName); Add(a); return a; }
    }

    public partial class Item
    {
        readonly ExchangeService service;
        readonly Dictionary<int, object> extended = new Dictionary<int, object>();
        string stem;

        public Item(ExchangeService service) { this.service = service; }

        // Save() without a folder puts the item in its kind's default folder, as the server does.
        internal virtual string DefaultFolder => "Drafts";

        public MimeContent MimeContent { get; set; }
        public MessageBody Body { get; set; }
        public string Subject { get; set; }
        public Importance? Importance { get; set; }
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();
        public bool IsNew => stem == null;

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value) => extended[extendedPropertyDefinition.Tag] = value;

        public void Save() => Save(null);

        public void Save(FolderId parentFolderId)
        {
            if (stem != null) throw new InvalidOperationException(Folder.HasId);
            string box = service.Box();
            string s = Path.Combine(parentFolderId?.Dir ?? Directory.CreateDirectory(Path.Combine(box, DefaultFolder)).FullName, Guid.NewGuid().ToString("N"));
            Write(s);
            stem = s;
        }

        /// <summary>
        /// The conflict mode is ignored, and the whole item is written again.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            if (stem == null) throw new InvalidOperationException("This operation can't be performed because this service object doesn't have an Id.");
            service.Box();
            Write(stem);
        }

        // Properties whose value is null or an empty collection are not written, nor IsNew.
        void Write(string s)
        {
            if (MimeContent != null) File.WriteAllBytes(s + ".eml", MimeContent.Content);
            else File.WriteAllLines(s + ".txt", new[] { "Type: " + GetType().Name }
                .Concat(GetType().GetProperties().Select(p => new { p.Name, Value = p.GetValue(this) })
                    .Where(x => x.Value != null && x.Name != nameof(IsNew) && !(x.Value is ICollection c && c.Count == 0))
                    .Select(x => x.Name + ": " + (x.Value is IEnumerable e && !(x.Value is string) ? string.Join("; ", e.Cast<object>()) : x.Value)))
                .Concat(extended.Select(x => $"ExtendedProperty 0x{x.Key:X4}: {x.Value}")));
            foreach (var a in Attachments.OfType<FileAttachment>()) File.Copy(a.FileName, s + "_" + MailStore.Safe(a.Name), true);
        }
    }

    public partial class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service) { }
        public EmailAddress From { get; set; }
        public bool? IsRead { get; set; }
        public EmailAddressCollection ToRecipients { get; } = new EmailAddressCollection();
    }

    public partial class Contact : Item
    {
        public Contact(ExchangeService service) : base(service) { }
        internal Contact(string alias) : base(null) { Alias = alias; }
        internal override string DefaultFolder => "Contacts";
        public string DisplayName { get; set; }
        public string Alias { get; }
    }

    public partial class ContactGroup : Item
    {
        public ContactGroup(ExchangeService service) : base(service) { }
        internal override string DefaultFolder => "Contacts";
        public string DisplayName { get; set; }
    }

    public partial class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service) { }
        internal override string DefaultFolder => "Calendar";
    }

    public partial class Task : Item
    {
        public Task(ExchangeService service) : base(service) { }
        internal override string DefaultFolder => "Tasks";
    }
}
