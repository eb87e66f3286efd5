using System.Text;

namespace ObleZo
{
    // The backend's answers to ObleZo.exe, whose ClsTcpClient polls INFO\tcpsrvpst and INFO\tcpsrvcount.
    public static class ClsTcpServer
    {
        /// <summary>Writes ClsData.TcpServerMsg: "::PSTNAME::file" to tcpsrvpst, "::TOTAL_MAILS_EXPORTED::n" to tcpsrvcount.</summary>
        public static void SendMsgToClient()
        {
            string sFileName = ClsData.TcpServerMsg.StartsWith("::PSTNAME") ? "tcpsrvpst" : "tcpsrvcount";
            Util.binary_writer_encode(Util.FormatFolderPath(ClsData.MailFolderInfoPath) + sFileName, ClsData.TcpServerMsg, Encoding.UTF8);
        }
    }
}
