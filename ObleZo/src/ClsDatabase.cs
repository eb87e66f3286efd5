/*
 * Opens an ESE database file read-only through ManagedEsent and later closes it, keeping the
 * session and database handles in public fields between the two calls. dbConnect must run and
 * succeed before dbDisconnect, which uses the dbSessid, dbDbid and dbInstance that dbConnect sets.
 */
namespace ObleZo
{
    using Microsoft.Isam.Esent.Interop;
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;

    public class ClsDatabase
    {
        /// <summary>
        /// Stored as object, so users must cast back to Session or Instance, as dbDisconnect does
        /// for dbInstance.
        /// </summary>
        public object dbSession;
        public JET_SESID dbSessid;
        public object dbInstance;
        public JET_DBID dbDbid;
        public string sAppData;

        /// <summary>
        /// Returns true once the database is attached and opened, even if loading the table and
        /// column names fails. On an error it writes a trace, sends a report with system
        /// information and returns false.
        /// </summary>
        public bool dbConnect(string sEbdPath, int nPageSize, long nFileSize)
        {
            bool result;
            try
            {
                Util.WriteTrace("Debug: Inside dbConnect");
                string sAppData = this.sAppData;
                // Works on a local copy, so the sAppData field itself is left unchanged.
                sAppData = sAppData.Replace(System.IO.Path.DirectorySeparatorChar + "2defbd4a818b221", "");
                if (ClsData.ExtraMessageTest)
                {
                    MessageBox.Show("dbConnect : " + sAppData, "ObleZo");
                }
                if (ClsData.ExtraMessageTest)
                {
                    MessageBox.Show("dbConnect : " + Util.FormatFolderPath(sAppData) + Util.FormatFolderPath("Log"), "ObleZo");
                }
                // DatabasePageSize is a process-wide ESE setting that must be set before Init. It
                // also affects every instance created later in the process.
                SystemParameters.DatabasePageSize = nPageSize;
                // A fresh GUID gives each call a unique instance name, so repeated connects do not
                // clash with an instance that is already running.
                Instance instance = new Instance(Guid.NewGuid().ToString());
                // With recovery off, no log replay happens at Init. Log and temp files go under
                // the app data folder rather than beside the database.
                instance.Parameters.Recovery = false;
                string sFolder = sEbdPath;
                int nIndex = sFolder.LastIndexOf(@"\");
                if (nIndex > 0)
                {
                    sFolder = sFolder.Substring(0, nIndex);
                }
                instance.Parameters.LogFileDirectory = Util.FormatFolderPath(sAppData) + Util.FormatFolderPath("Log");
                instance.Parameters.TempDirectory = sAppData;
                instance.Parameters.EnableIndexChecking = false;
                instance.Init();
                Session session = new Session(instance);
                this.dbSession = session;
                this.dbInstance = instance;
                Util.WriteTrace("Debug: Inside dbConnect after Init");
                try
                {
                    if (ClsData.ExtraMessageTest)
                    {
                        MessageBox.Show("JetAttachDatabase : " + sEbdPath, "ObleZo");
                    }
                    Util.WriteTrace("Debug: Inside dbConnect before AttachDatabase");
                    // The database is attached read-only, so this session writes nothing to the
                    // source file.
                    Api.JetAttachDatabase(session.JetSesid, sEbdPath, AttachDatabaseGrbit.ReadOnly);
                    Util.WriteTrace("Debug: Inside dbConnect before OpenDatabase");
                    Api.JetOpenDatabase(session.JetSesid, sEbdPath, null, out this.dbDbid, OpenDatabaseGrbit.None);
                    // Set only after both calls succeed, so on failure dbSessid keeps its earlier
                    // value.
                    this.dbSessid = session.JetSesid;
                    Util.WriteTrace("Debug: Inside dbConnect after AttachDatabase and OpenDatabase");
                    try
                    {
                        Util.WriteTrace("Debug: Inside dbConnect before  GetAllTableAndColumnNames");
                        ClsData.GetAllTableAndColumnNames(this.dbSessid, this.dbDbid, false);
                    }
                    catch
                    {
                    }
                }
                catch (Exception ex)
                {
                    Util.WriteTrace("Error in Connect : " + ex.ToString());
                    string sSystemInfo = Util.RetrieveSystemInformation("Unknown: Pub : Unknown :", nFileSize.ToString(), "");
                    Util.SendReport("support@mailexport.example", "System Information Error : " + ClsData.sUserName, sSystemInfo + "\n" + ex.ToString(), ClsData.sUserName);
                    return false;
                }
                result = true;
            }
            catch (Exception ex)
            {
                Util.WriteTrace("Error in Connect : " + ex.ToString());
                string sSystemInfo = Util.RetrieveSystemInformation("Unknown: Pub : Unknown :", nFileSize.ToString(), "");
                Util.SendReport("support@mailexport.example", "System Information Error : " + ClsData.sUserName, sSystemInfo + "\n" + ex.ToString(), ClsData.sUserName);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Both paths return true, so the result never signals a failure. The database must be
        /// closed before JetTerm, which shuts down the instance.
        /// </summary>
        public bool dbDisconnect()
        {
            bool result;
            try
            {
                Api.JetCloseDatabase(this.dbSessid, this.dbDbid, CloseDatabaseGrbit.None);
                Api.JetTerm((Instance) this.dbInstance);
                return true;
            }
            catch
            {
                result = true;
            }
            return result;
        }
    }
}
