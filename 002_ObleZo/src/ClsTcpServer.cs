using System.Text;

namespace ObleZo
{
    // The backend's answers to ObleZo.exe, whose ClsTcpClient polls INFO\tcpsrvpst and INFO\tcpsrvcount.
    public static class ClsTcpServer
    {
        /// <summary>Writes ClsData.TCSServerdMsg: "::PSTNAME::file" to tcpsrvpst, "::TOTAL_MAILS_EXPORTED::n" to tcpsrvcount.</summary>
        public static void SendMsgToClient()
        {
            string sFileName = ClsData.TCSServerdMsg.StartsWith("::PSTNAME") ? "tcpsrvpst" : "tcpsrvcount";
            Util.binary_writer_encode(Util.FormatFolderPath(ClsData.MailFolderInfoPath) + sFileName, ClsData.TCSServerdMsg, Encoding.UTF8);
        }
    }
}
