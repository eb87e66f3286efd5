using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ObleZo
{
    static class Program
    {
        /// <summary>
        /// ObleZoPST.exe: takes ObleZo.exe's commands, the files TCPSEQ\[name][1, 2, ...] where the
        /// name is in tcpseqname, in order. "::DEMOVER::" and "::SPLITPSTSIZE::" set the trial flag
        /// and split size; every other command, and an empty one while none waits, goes to
        /// EnumerateAndWriteToPST. It ends after the "...::END" command, or after a Save As command, which it
        /// answers with INFO\[name].server.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string sFolder = Util.FormatFolderPath(Util.GetAppDataPath(Application.StartupPath).Replace("2defbd4a818b221", ""));
            string sSeqName = "";
            long nIndex = 0;
            while (true)
            {
                string sName = Util.binary_reader_encode(sFolder + "tcpseqname", Encoding.UTF8);
                if (sName != sSeqName)
                {
                    sSeqName = sName;
                    nIndex = 0;
                }
                string sFile = sFolder + Util.FormatFolderPath("TCPSEQ") + sSeqName + (nIndex + 1);
                string sMsg = sSeqName != "" ? Util.binary_reader_encode(sFile, Encoding.UTF8) : "";
                if (sMsg != "")
                {
                    nIndex++;
                    Util.DeleteFile(sFile);
                }

                if (sMsg.StartsWith("::DEMOVER::"))
                    ClsData.b100MailsAllowed = sMsg.Contains("True");
                else if (sMsg.StartsWith("::SPLITPSTSIZE::"))
                    int.TryParse(sMsg.Substring("::SPLITPSTSIZE::".Length), out ClsData.nPstSplitSize);
                else if (sMsg.StartsWith("::SAVEAS::"))
                {
                    // "::SAVEAS::[file]::mail::[message class]::[EML]::[type]" (frmMainEDB.SaveAsFromEml)
                    string[] arrSave = sMsg.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
                    System.Collections.Hashtable HashConCalTask = new System.Collections.Hashtable();
                    if (arrSave[5] == "MSG")
                        ClsData.CreateMSGStore(arrSave[1], arrSave[2], arrSave[3], arrSave[4], ref HashConCalTask, arrSave[5]);
                    else
                        ClsData.CreateMhtEmlFromRedemption(arrSave[1], arrSave[2], arrSave[3], arrSave[4], ref HashConCalTask, arrSave[5]);
                    Util.WriteTxtFile(sFolder + Util.FormatFolderPath("INFO") + sSeqName + ".server", "");
                    break;
                }
                else
                {
                    ClsData.EnumerateAndWriteToPST(sMsg);
                    if (sMsg.EndsWith("::END"))
                        break;
                }
                Thread.Sleep(sMsg == "" ? 50 : 1);
            }
        }
    }
}
