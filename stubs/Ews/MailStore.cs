// Part of the EWS and PowerShell stand-ins (also compiled into stubs/PowerShell): the "server" is a mailbox store
// on this machine, the folder named by OBLEZO_MAILSTORE (default: MailStore under the user's local application
// data), one sub-folder per mailbox named by its SMTP address (matched ignoring case).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

static class MailStore
{
    internal static string Root
    {
        get
        {
            string s = Environment.GetEnvironmentVariable("OBLEZO_MAILSTORE");
            return string.IsNullOrEmpty(s) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MailStore") : s;
        }
    }

    internal static IEnumerable<string> Mailboxes() =>
        Directory.Exists(Root) ? Directory.GetDirectories(Root).Select(Path.GetFileName).OrderBy(a => a) : Enumerable.Empty<string>();

    // The mailbox folder of an address, or null when the store does not know it.
    internal static string Find(string address) =>
        Mailboxes().Where(a => string.Equals(a, address, StringComparison.OrdinalIgnoreCase)).Select(a => Path.Combine(Root, a)).FirstOrDefault();

    // A folder or file name as the store can hold it (a name may not hold '/').
    internal static string Safe(string name) => string.Join("_", name.Split(Path.GetInvalidFileNameChars()));
}
