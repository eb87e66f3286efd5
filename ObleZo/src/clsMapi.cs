using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ObleZo;
using System.Collections;


namespace ObleZo
{
    /// <summary>
    /// Entry point for loading one folder's message summaries, either into the message grid or into
    /// an export.
    /// </summary>
    public class ClsMapi
    {
        public static bool TRD_SAVE_PST_COMPLETE = false;

        //<Summary>
        //GetFolderSummaryNoRedmp
        //</Summary>
        internal static void GetFolderSummaryNoRedmp(ref ClsDatabase objClsdb, string TableName, string sSelectedFldID, string bVersion, bool bWritePst, ref string objPstFolder, long RecordCountVal, ref string sPstFileName, string sBodyTableName, string sAttachmentTable, string sMbNum, string sFolderPath, ref FrmProgress progressDialog, ref frmLoadMailProgress LoadProgressDialog, ref DataGridView objLstViewMail, ref ImageList objImageList, string sFldType, string sCloseClientFile, String sSocketFldData)
        {
            try
            {
                Hashtable hashMsg = new Hashtable();
                string[] sProps = Util.GetFoldersSummary(bVersion);
                List<Func<Microsoft.Isam.Esent.Interop.JET_SESID, Microsoft.Isam.Esent.Interop.JET_TABLEID, string>> columnNames = new List<Func<Microsoft.Isam.Esent.Interop.JET_SESID, Microsoft.Isam.Esent.Interop.JET_TABLEID, string>>();
                Microsoft.Isam.Esent.Interop.JET_SESID sesid = objClsdb.dbSessid;
                object objInd = null;
                // The table is cleared only when loading the view; an export run leaves its
                // contents as they are.
                if (bWritePst == false)
                    Util.ClearESOBLEZOTable();

                Hashtable colnHash = new Hashtable();
                // SetColumnNames fills columnNames, objInd and colnHash through ref, and colnHash
                // is then handed on to the reader.
                ClsData.SetColumnNames(sesid, objClsdb.dbDbid, TableName, sProps, ref columnNames, ref objInd, ref colnHash, false);
                // When none of the summary properties resolve to a column, nothing is read and the
                // method returns without a message.
                if (columnNames.Count > 0)
                {
                    ClsData.GetFoldersViewNoRedemption(ref objClsdb, TableName, sSelectedFldID, columnNames, bVersion, bWritePst, ref objPstFolder, RecordCountVal, ref sPstFileName, sBodyTableName, sAttachmentTable, sMbNum, sFolderPath, ref colnHash, progressDialog, LoadProgressDialog, objLstViewMail, objImageList, sFldType, sCloseClientFile, sSocketFldData);
                }
            }
            catch (Exception ex)
            {
                // Any failure is traced and swallowed, so the caller gets no signal and keeps
                // whatever was done before it.
                Util.WriteTrace("Error GetFolderSummaryNoRedmp: " + ex.ToString());
            }
        }

    }
    public class IconReader
    {
        public enum IconSize
        {
            Large,
            Small
        }
        public enum FolderType
        {
            Open,
            Closed
        }

        // Summary:
        //     Method to get the icon assosiated with a file name.
        //
        // Parameters:
        //   name:
        //     The file name to get the icon for.
        //
        //   size:
        //     The size of the icon to retrieve.
        //
        //   linkOverlay:
        //     true to overlay the link icon, false to return the normal icon
        //
        // Returns:
        //     System.Drawing.Icon object.
        public static Icon GetFileIcon(string name, IconSize size, bool linkOverlay)
        {
            Shell32.SHFILEINFO shfi = default(Shell32.SHFILEINFO);
            // SHGFI_USEFILEATTRIBUTES makes the shell go by the attributes passed in rather than
            // the disk, so the name need not exist.
            uint flags = (uint)(Shell32.SHGFI.SHGFI_ICON | Shell32.SHGFI.SHGFI_USEFILEATTRIBUTES);
            if (linkOverlay)
                flags += (uint)Shell32.SHGFI.SHGFI_LINKOVERLAY;
            /* Check the size specified for return. */
            if (IconSize.Small == size)
                flags += (uint)Shell32.SHGFI.SHGFI_SMALLICON; /* include the small icon flag */
            else
                flags = flags; /* include the large icon flag */

            Shell32.SHGetFileInfo(name, Shell32.FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);
            // The clone has to come before DestroyIcon below, because an Icon from FromHandle only
            // wraps the handle and would point at a destroyed icon.
            Icon icon = (Icon)Icon.FromHandle(shfi.hIcon).Clone(); /* Get a copy that doesn't use the original handle */
            // The shell hands ownership of hIcon to the caller, so it must be destroyed once
            // cloned; skipping this leaks one icon handle per call.
            User32.DestroyIcon(shfi.hIcon); /* Cleanup */
            return icon;
        }

        // Summary:
        //     Used to access system folder icons.
        //
        // Parameters:
        //   size:
        //     Specify large or small icons.
        //
        //   folderType:
        //     Specify open or closed FolderType.
        //
        // Returns:
        //     System.Drawing.Icon object.
        public static Icon GetFolderIcon(IconSize size, FolderType folderType)
        {
            uint flags = (uint)(Shell32.SHGFI.SHGFI_ICON | Shell32.SHGFI.SHGFI_USEFILEATTRIBUTES);

            if (FolderType.Open == folderType)
                flags += (uint)Shell32.SHGFI.SHGFI_OPENICON;
            if (IconSize.Small == size)
                flags += (uint)Shell32.SHGFI.SHGFI_SMALLICON; /* add the small icon flag */
            else
                flags = flags; /* add the large icon flag */

            /* Get the folder icon */
            Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();

            // A null path with FILE_ATTRIBUTE_DIRECTORY and SHGFI_USEFILEATTRIBUTES yields the
            // generic folder icon, not that of any real folder.
            Shell32.SHGetFileInfo(null, Shell32.FILE_ATTRIBUTE_DIRECTORY, ref shfi, (uint)Marshal.SizeOf(shfi), flags);
            Icon.FromHandle(shfi.hIcon); /* Load the icon from an HICON handle */

            Icon icon = (Icon)Icon.FromHandle(shfi.hIcon).Clone(); /* Get a copy that doesn't use the original handle */
            User32.DestroyIcon(shfi.hIcon); /* Cleanup */
            return icon;
        }
    }
    public class User32
    {
        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon); /* Release resources */
    }
}
