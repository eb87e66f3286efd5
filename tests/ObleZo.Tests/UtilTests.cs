/*
 * Checks Util helpers of the window's assembly against the backend's copy, reached through the pst
 * alias, so data written by one side is proven readable by the other. The cases cover a hashtable
 * command file and a sequence file that is read while being rewritten. They also cover the
 * login-data layout, RTF to text and HTML, file-name and item-type mapping, and compressed RTF and
 * date decoding. xUnit makes a new instance per test, so each test gets its own temp folder from
 * the constructor, and Dispose deletes it.
 */
extern alias pst;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace ObleZo.Tests
{
    public class UtilTests : IDisposable
    {
        /// <summary>
        /// Formatted so file names can be appended by plain concatenation.
        /// </summary>
        private readonly string sDir = Util.FormatFolderPath(Path.Combine(Path.GetTempPath(), "utiltests-" + Guid.NewGuid().ToString("N")));

        public UtilTests() { Directory.CreateDirectory(sDir); }

        public void Dispose() { Util.DeleteFolder(sDir); }

        [Fact]
        public void HashtableFileFromTheClientReadsBackInTheBackendOnlyWhenComplete()
        {
            // The values include "=", a newline, a non-BMP emoji and an empty string to exercise
            // the file's encoding.
            Hashtable objHash = new Hashtable { { "SUBJECT", "a=b\nc ✓ 😀" }, { "EMPTY", "" } };
            Util.WriteHashtableToFile(ref objHash, sDir + "x.bim");
            Hashtable objRead = new Hashtable();
            Assert.True(pst::ObleZo.Util.ReadHashtableFromFile(sDir + "x.bim", ref objRead));
            Assert.Equal("a=b\nc ✓ 😀", Util.AddItemsReadItemsfromHashTable(false, ref objRead, true, "SUBJECT", ""));
            // The empty entry survives the round trip, so both keys are read back.
            Assert.Equal(2, objRead.Count);
            // A hand-written key=value file not produced by WriteHashtableToFile must be refused.
            File.WriteAllText(sDir + "y.bim", "SUBJECT=aGk=\n");
            Assert.False(pst::ObleZo.Util.ReadHashtableFromFile(sDir + "y.bim", ref objRead));
        }

        [Fact]
        public void CommandWrittenWhileTheBackendPollsTheFileIsKept()
        {
            // The backend reads tcpseqname every few milliseconds while the window writes the next name into it.
            bool bStop = false;
            // Keeps reading the file the loop below rewrites, to provoke overlapping access.
            Thread objPoll = new Thread(() => { while (!bStop) pst::ObleZo.Util.binary_reader_encode(sDir + "tcpseqname", Encoding.UTF8); });
            objPoll.Start();
            try
            {
                // 2000 rounds make an overlap between write and read likely.
                for (int i = 0; i < 2000; i++)
                {
                    Util.binary_writer_encode(sDir + "tcpseqname", "name" + i, Encoding.UTF8);
                    // Each read right after a write must give the whole new name, never an empty,
                    // partial or previous one.
                    Assert.Equal("name" + i, Util.binary_reader_encode(sDir + "tcpseqname", Encoding.UTF8));
                }
            }
            finally
            {
                bStop = true;
                // Joined so the poller is not left running against a folder that Dispose deletes.
                objPoll.Join();
            }
        }

        [Fact]
        public void LoginDataGivesTheSecretLastAndTheRestAsName()
        {
            Util.WriteLoginData(sDir, "LiveExch.dat", "pw", "user##@@##2013##@@##ex.local");
            // The secret is appended after the name with the same "##@@##" separator the name
            // already contains.
            Assert.Equal("user##@@##2013##@@##ex.local##@@##pw", File.ReadAllText(sDir + "LiveExch.dat"));
            string sSecret = "", sName = "";
            // The secret is split off at the last separator; everything before it, separators
            // included, becomes the name.
            Util.ReadLoginData(sDir, "LiveExch.dat", ref sSecret, ref sName);
            Assert.Equal("pw", sSecret);
            Assert.Equal("user##@@##2013##@@##ex.local", sName);
        }

        [Fact]
        public void RtfBecomesTextAndEncapsulatedHtmlComesBack()
        {
            Assert.Equal("Hello W\u00f6rld\r\nx \u20ac", Util.ConvertRTF2TEXT(@"{\rtf1\ansi\ansicpg1252{\fonttbl{\f0 Arial;}}\f0 Hello W\'f6rld\par x \u8364?}"));
            // HTML encapsulated in RTF: htmltag groups carry the HTML, and text between \htmlrtf
            // and \htmlrtf0 is RTF-only and dropped.
            File.WriteAllText(sDir + "m.rtf", @"{\rtf1\ansi\fromhtml1 {\*\htmltag64 <p>}Hi\htmlrtf\par\htmlrtf0{\*\htmltag72 </p>}}");
            Util.edbtoolexecute("edbconv.exe", "\"" + sDir + "m.rtf\" \"" + sDir + "\"");
            Assert.Equal("<p>Hi</p>", File.ReadAllText(sDir + "m.html"));
        }

        [Fact]
        public void FileNamesAndTypes()
        {
            // An existing box.pst forces AssignPSTFileName to the "(1)" name.
            File.WriteAllText(sDir + "box.pst", "");
            string sName = "";
            Util.AssignPSTFileName(sDir, "box", ".pst", ref sName);
            Assert.Equal(sDir + "box(1).pst", sName);
            // With "IPF" asked for, a meeting request maps to the appointment folder class.
            Assert.Equal("IPF.Appointment", Util.GetPSTMailType("IPM.Schedule.Meeting.Request", "IPF"));
            // The class is matched regardless of case and returned in its canonical casing.
            Assert.Equal("IPM.Contact", Util.GetPSTMailType("ipm.contact"));
        }

        [Fact]
        public void CompressedRtfAndDatesAsTheReadersGetThem()
        {
            byte[] bLzfu = Util.StringToByteArray("2d0000002b0000004c5a4675f1c5c7a703000a007263706731323542320af32068656c090020627705b06c647d0a800fa0");
            // GetLzfuData decompresses the compressed-RTF blob to plain RTF text.
            Assert.Equal(@"{\rtf1\ansi\ansicpg1252\pard hello world}", Util.GetLzfuData(bLzfu, "", ""));
            DateTime dt = new DateTime(2024, 3, 4, 10, 30, 0);
            // With false, the input is a FILETIME as a decimal string.
            Assert.Equal(dt.ToString(), Util.ConvertToTime(dt.ToFileTime().ToString(), false));
            // With true, the input is hex of the value's 8 bytes, here a FILETIME in little-endian
            // order.
            Assert.Equal(dt.ToString(), Util.ConvertToTime(Util.FormatBytesHex(BitConverter.GetBytes(dt.ToFileTime())), true));
            // The same hex form also takes an OLE Automation date's double and gives the same
            // local time.
            Assert.Equal(dt.ToString(), Util.ConvertToTime(Util.FormatBytesHex(BitConverter.GetBytes(dt.ToOADate())), true));
            // Unparseable input yields an empty string instead of an exception.
            Assert.Equal("", Util.ConvertToTime("not a date", false));
        }
    }
}
