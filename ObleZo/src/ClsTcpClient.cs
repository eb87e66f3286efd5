/*
 * Keeps two shared values in ClsData refreshed from files in an INFO folder, on a background
 * thread. ConnectTCP starts StartRecieve unless ClsData.RECEIVETHREAD is already true. The loop
 * rereads both files every 20 ms and sets a value to empty when its file is absent. It stops when
 * ClsData.RECEIVETHREADCLOSE is true. No socket is opened here.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Web;

namespace ObleZo
{
    public class ClsTcpClient
    {
        public string sMessage = string.Empty;
        private Thread t;

        public void StartRecieve()
        {
            // The base folder is worked out once, so a later change to ClsData.sAppData is not
            // seen by a running loop.
            string sTemPath = Util.FormatFolderPath(ClsData.sAppData.Replace("2defbd4a818b221", ""));
            while (true)
            {
                // Set again on every pass, so the flag reads true while the loop runs.
                ClsData.RECEIVETHREAD = true;
                try
                {
                    if (File.Exists(Util.FormatFolderPath(sTemPath) + Util.FormatFolderPath("INFO") + "tcpsrvpst"))
                    {
                        ClsData.TcpServerMsgPST = Util.binary_reader_encode(Util.FormatFolderPath(sTemPath) + Util.FormatFolderPath("INFO") + "tcpsrvpst", Encoding.UTF8);
                    }
                    else
                    {
                        ClsData.TcpServerMsgPST = "";
                    }
                    if (File.Exists(Util.FormatFolderPath(sTemPath) + Util.FormatFolderPath("INFO") + "tcpsrvcount"))
                    {
                        ClsData.TcpServerMsgCnt = Util.binary_reader_encode(Util.FormatFolderPath(sTemPath) + Util.FormatFolderPath("INFO") + "tcpsrvcount", Encoding.UTF8);
                    }
                    else
                    {
                        ClsData.TcpServerMsgCnt = "";
                    }
                    // If a read throws, the catch skips this check, and the loop goes on to the
                    // next pass.
                    if (ClsData.RECEIVETHREADCLOSE == true)
                        break;

                }
                catch { }
                Thread.Sleep(20);
            }
            // Cleared only after the loop ends, so a later ConnectTCP can start a new poller.
            ClsData.RECEIVETHREAD = false;

        }




        public bool ConnectTCP()
        {
            try
            {
                // A new poller starts only when none reports itself running; the flag is set here
                // already, so a second call before the thread runs starts no other. true is
                // returned in both cases.
                if (ClsData.RECEIVETHREAD == false)
                {
                    ClsData.RECEIVETHREAD = true;
                    t = new Thread(new ThreadStart(this.StartRecieve));
                    t.Start();
                }
                return true;
            }
            catch
            {
                return false;
            }

        }


    }


}
