// Stand-in for PowerShell remoting (System.Management.Automation[.Runspaces]), plain: the connection Uri is never
// contacted. Opening a runspace refuses a credentials user that the mailbox store (MailStore.cs) does not know, as
// the remote end does (access denied); the one command the code runs, get-mailbox, answers with one object per
// mailbox folder (members PrimarySmtpAddress and WindowsEmailAddress); a numeric ResultSize limits the count.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Security;

namespace System.Management.Automation
{
    public class PSCredential
    {
        internal readonly string UserName;
        /// <summary>
        /// The password is not kept, unlike the real PSCredential, which exposes it through its
        /// Password property.
        /// </summary>
        public PSCredential(string userName, SecureString password) { UserName = userName; }
    }

    public class PSMemberInfo
    {
        internal PSMemberInfo(object value) { Value = value; }
        public object Value { get; }
    }

    // A member the object does not have reads as null, as in PowerShell.
    public class PSMemberInfoCollection<T> where T : PSMemberInfo
    {
        internal readonly Dictionary<string, T> Items = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        public T this[string name] => Items.TryGetValue(name, out T m) ? m : null;
    }

    public class PSObject
    {
        internal PSObject(params (string Name, object Value)[] members) { foreach (var m in members) Members.Items[m.Name] = new PSMemberInfo(m.Value); }
        public PSMemberInfoCollection<PSMemberInfo> Members { get; } = new PSMemberInfoCollection<PSMemberInfo>();
    }

    public class CommandNotFoundException : Exception { internal CommandNotFoundException(string message) : base(message) { } }

    public class PowerShell : IDisposable
    {
        Command command;

        public static PowerShell Create() => new PowerShell();
        /// <summary>
        /// Each call replaces the command held so far, so only the last one runs, while the real
        /// AddCommand appends to a pipeline of commands.
        /// </summary>
        public PowerShell AddCommand(string cmdlet) { command = new Command(cmdlet); return this; }
        public PowerShell AddParameter(string parameterName, object value) { command.Parameters.Add(parameterName, value); return this; }
        public Runspace Runspace { get; set; }

        public Collection<PSObject> Invoke()
        {
            Pipeline p = Runspace.CreatePipeline();
            p.Commands.Add(command);
            return p.Invoke();
        }

        public void Dispose() { }
    }
}

namespace System.Management.Automation.Remoting
{
    public class PSRemotingTransportException : Exception { internal PSRemotingTransportException(string message) : base(message) { } }
}

namespace System.Management.Automation.Runspaces
{
    public enum AuthenticationMechanism { Basic = 1, Kerberos = 6 }

    public class WSManConnectionInfo
    {
        internal readonly Uri Uri;
        internal readonly PSCredential Credential;

        /// <summary>
        /// The shell Uri is ignored, and the authentication and certificate-check settings below
        /// are only stored: nothing here reads them, while the real class applies them when it
        /// connects.
        /// </summary>
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential) { Uri = uri; Credential = credential; }

        public AuthenticationMechanism AuthenticationMechanism { get; set; }
        public bool SkipCACheck { get; set; }
        public bool SkipCNCheck { get; set; }
        public bool SkipRevocationCheck { get; set; }
        public int MaximumConnectionRedirectionCount { get; set; }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(WSManConnectionInfo connectionInfo) => new Runspace(connectionInfo);
    }

    public class Runspace : IDisposable
    {
        readonly WSManConnectionInfo info;

        internal Runspace(WSManConnectionInfo info) { this.info = info; }

        public void Open()
        {
            if (MailStore.Find(info.Credential?.UserName) == null)
                throw new PSRemotingTransportException("Connecting to remote server " + info.Uri.Host + " failed with the following error message : Access is denied. For more information, see the about_Remote_Troubleshooting Help topic.");
        }

        public Pipeline CreatePipeline() => new Pipeline(this);
        public void Close() { }
        public void Dispose() { }
    }

    public class Command
    {
        internal readonly string CommandText;
        public Command(string command) { CommandText = command; }
        public CommandParameterCollection Parameters { get; } = new CommandParameterCollection();
    }

    public class CommandParameterCollection : Dictionary<string, object>
    {
        internal CommandParameterCollection() : base(StringComparer.OrdinalIgnoreCase) { }
    }

    public class CommandCollection : Collection<Command>
    {
        internal CommandCollection() { }
    }

    public class Pipeline : IDisposable
    {
        internal Pipeline(Runspace runspace) { Runspace = runspace; }

        public Runspace Runspace { get; }
        public CommandCollection Commands { get; } = new CommandCollection();

        public Collection<PSObject> Invoke()
        {
            // Anything but exactly one command throws here, while the real pipeline runs several
            // commands in sequence.
            Command c = Commands.Single();
            if (!c.CommandText.Equals("get-mailbox", StringComparison.OrdinalIgnoreCase))
                throw new CommandNotFoundException("The term '" + c.CommandText + "' is not recognized as the name of a cmdlet, function, script file, or operable program. Check the spelling of the name, or if a path was included, verify that the path is correct and try again.");
            int n = c.Parameters.TryGetValue("ResultSize", out object size) && int.TryParse(size.ToString(), out int k) ? k : int.MaxValue;
            return new Collection<PSObject>(MailStore.Mailboxes().Take(n)
                .Select(a => new PSObject(("PrimarySmtpAddress", a), ("WindowsEmailAddress", a))).ToList());
        }

        public void Stop() { }
        public void Dispose() { }
    }
}
