// Stand-in for Chilkat's .NET library (Email, Mht, CkDateTime), built on MimeKit (MIT): it loads, edits and
// saves .eml files and writes .mht files for the members the code calls. Like Chilkat, a failure returns
// false/null and never throws. It has no licence of its own: UnlockComponent answers as the component does,
// true for any non-empty code and false for an empty one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using MimeKit.Utils;

namespace Chilkat
{
    public class CkDateTime
    {
        internal DateTimeOffset Dt;

        public bool SetFromDateTime(bool bLocal, DateTime dt)
        {
            Dt = new DateTimeOffset(DateTime.SpecifyKind(dt, bLocal ? DateTimeKind.Local : DateTimeKind.Utc));
            return true;
        }
    }

    public class Email : IDisposable
    {
        internal static readonly FormatOptions Crlf = new FormatOptions { NewLineFormat = NewLineFormat.Dos };
        MimeMessage m = new MimeMessage();
        string charset;

        internal static bool Try(Action a) { try { a(); return true; } catch { return false; } }
        internal static bool Like(string s, string pattern, bool caseSensitive) =>
            Regex.IsMatch(s, "^" + Regex.Escape(pattern).Replace(@"\*", ".*") + "$", caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
        IEnumerable<TextPart> Texts() => m.BodyParts.OfType<TextPart>().Where(t => !t.IsAttachment);
        static InternetAddress Addr(string s) => MailboxAddress.TryParse(s, out var a) ? a : new MailboxAddress(s.Split('<')[0].Trim(), "");
        static void Drop(MimeEntity e, Func<Multipart, MimeEntity, bool> drop)
        {
            if (e is Multipart mp)
                foreach (var c in mp.ToList())
                    if (drop(mp, c)) mp.Remove(c); else Drop(c, drop);
        }

        public bool OverwriteExisting { get; set; }
        public string PreferredCharset { get; set; }
        public string Subject { set => m.Subject = value; }
        public string From { set => Try(() => { m.From.Clear(); m.From.Add(Addr(value)); }); }

        public string Charset
        {
            get => Texts().Select(t => t.ContentType.Charset).FirstOrDefault(c => c != null) ?? charset;
            set { charset = value; foreach (var t in Texts()) Try(() => t.SetText(value, t.Text)); }
        }

        public string Body
        {
            get => m.HtmlBody ?? m.TextBody ?? "";
            set
            {
                var t = Texts().FirstOrDefault(x => x.IsHtml) ?? Texts().FirstOrDefault();
                if (t != null) Try(() => t.SetText(t.ContentType.Charset ?? "utf-8", value));
                else if (m.Body == null) m.Body = new TextPart("html") { Text = value };
            }
        }

        public bool LoadEml(string path) => Try(() => m = MimeMessage.Load(path));
        public bool SaveEml(string path) => Try(() => m.WriteTo(Crlf, path));
        public bool SetFromMimeText(string mime) => SetFromMimeBytes2(Encoding.UTF8.GetBytes(mime), "utf-8");

        // The charset reads 8-bit headers and labels text parts that declare none.
        public bool SetFromMimeBytes2(byte[] mime, string charset) => Try(() =>
        {
            m = MimeMessage.Load(new ParserOptions { CharsetEncoding = Encoding.GetEncoding(charset) }, new MemoryStream(mime));
            foreach (var t in Texts().Where(t => t.ContentType.Charset == null)) t.ContentType.Charset = charset;
        });

        // Looks at the top-level headers (MimeKit keeps the Content-* ones on the body entity); '*' is a wildcard.
        public bool HasHeaderMatching(string fieldName, string valuePattern, bool caseSensitive) =>
            m.Headers.Concat(m.Body?.Headers ?? new HeaderList()).Any(h =>
                h.Field.Equals(fieldName, StringComparison.OrdinalIgnoreCase) && Like(h.Value.Trim(), valuePattern, caseSensitive));

        // Adds or replaces a header; a Content-Transfer-Encoding sets the encoding of the text bodies.
        public void AddHeaderField2(string fieldName, string fieldValue)
        {
            if (!fieldName.Equals("Content-Transfer-Encoding", StringComparison.OrdinalIgnoreCase)) Try(() => m.Headers[fieldName] = fieldValue);
            else if (MimeUtils.TryParse(fieldValue, out ContentEncoding e)) foreach (var t in Texts()) t.ContentTransferEncoding = e;
        }

        public bool AddMultipleTo(string commaSeparatedAddresses) => Try(() => m.To.AddRange(commaSeparatedAddresses.Split(',').Select(Addr)));

        public bool SetDt(CkDateTime dt) { m.Date = dt.Dt; return true; }

        // Returns the attachment's content type, or null when the file can't be read.
        public string AddFileAttachment(string path)
        {
            if (!File.Exists(path)) return null;
            var a = new MimePart(MimeTypes.GetMimeType(path))
            {
                Content = new MimeContent(new MemoryStream(File.ReadAllBytes(path))),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = Path.GetFileName(path)
            };
            if (!(m.Body is Multipart mixed && mixed.ContentType.IsMimeType("multipart", "mixed")))
            {
                mixed = new Multipart("mixed");
                if (m.Body != null) mixed.Add(m.Body);
                m.Body = mixed;
            }
            mixed.Add(a);
            return a.ContentType.MimeType;
        }

        public void DropAttachments() => Drop(m.Body, (p, c) => c.IsAttachment);
        public void DropRelatedItems() => Drop(m.Body, (p, c) => p.ContentType.IsMimeType("multipart", "related") && p.IndexOf(c) > 0);

        // The MHT is the email (headers, bodies, related items) without its attachments; returns the path.
        public string CreateTempMht(string path)
        {
            var s = new MemoryStream();
            m.WriteTo(s);
            s.Position = 0;
            var mht = MimeMessage.Load(s);
            Drop(mht.Body, (p, c) => c.IsAttachment);
            return Try(() => mht.WriteTo(Crlf, path)) ? path : null;
        }

        public void Dispose() { }
    }

    public class Mht : IDisposable
    {
        readonly List<string> excluded = new List<string>();
        public string LastErrorText { get; private set; } = "";
        public bool IgnoreMustRevalidate { get; set; }

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = string.IsNullOrEmpty(unlockCode) ? "UnlockComponent: the unlock code is empty." : "";
            return LastErrorText == "";
        }

        public void ExcludeImagesMatching(string pattern) => excluded.Add(pattern);

        public string HtmlToEML(string html) => Eml(html, "");

        // Reads an HTML file (path or file: URL) in the charset its META tag names, else UTF-8 (a BOM wins).
        public string GetEML(string url)
        {
            try
            {
                string path = url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
                byte[] bytes = File.ReadAllBytes(path);
                using (var r = new StreamReader(new MemoryStream(bytes), Meta(Encoding.GetEncoding(28591).GetString(bytes)), true))
                    return Eml(r.ReadToEnd(), Path.GetDirectoryName(Path.GetFullPath(path)));
            }
            catch (Exception ex)
            {
                LastErrorText = ex.Message;
                return null;
            }
        }

        public bool GetAndSaveEML(string url, string emlPath)
        {
            string eml = GetEML(url);
            return eml != null && Email.Try(() => File.WriteAllText(emlPath, eml));
        }

        public void Dispose() { }

        static Encoding Meta(string html)
        {
            var x = Regex.Match(html, @"<meta[^>]*charset\s*=\s*[""']?([\w.:-]+)", RegexOptions.IgnoreCase);
            try { return x.Success ? Encoding.GetEncoding(x.Groups[1].Value) : Encoding.UTF8; } catch { return Encoding.UTF8; }
        }

        // HTML -> MIME text: a quoted-printable text/html body in the HTML's charset, with the local images
        // it references embedded as related parts unless ExcludeImagesMatching excludes them.
        string Eml(string html, string dir)
        {
            var b = new BodyBuilder();
            foreach (Match x in Regex.Matches(html, @"<img[^>]+src\s*=\s*[""']([^""']+)", RegexOptions.IgnoreCase))
            {
                string src = x.Groups[1].Value, file = Path.Combine(dir, src);
                if (excluded.Any(p => Email.Like(src, p, false)) || !File.Exists(file)) continue;
                var r = b.LinkedResources.Add(file);
                r.ContentId = MimeUtils.GenerateMessageId();
                html = html.Replace(src, "cid:" + r.ContentId);
            }
            b.HtmlBody = html;
            var m = new MimeMessage { Body = b.ToMessageBody() };
            foreach (var t in m.BodyParts.OfType<TextPart>())
            {
                t.SetText(Meta(html), html);
                t.ContentTransferEncoding = ContentEncoding.QuotedPrintable;
            }
            var s = new MemoryStream();
            m.WriteTo(Email.Crlf, s);
            return Encoding.GetEncoding(28591).GetString(s.ToArray());
        }
    }
}
