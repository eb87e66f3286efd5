/*
 * Static state for frmMainEDB: an operation guard, PST save permissions, a running item total, the
 * current PST file name and one shared ClsData instance. Because the fields are static, every
 * instance shares them and they last for the life of the process.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Web;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CloumnSort;

namespace ObleZo
{
    public partial class frmMainEDB : Form
    {
        #region Declaration 

        public static long TotalPSTitems = 0;

        public static bool OPER_START = false;

        public static bool bAllowPSTSave = true;

        public static bool bOSTAllowPSTSave = true;

        public static bool bOutlookAllowPSTSave = true;
        
        public static string sPSTFileName = "";

         #endregion

        #region Reference to filter and find option

        private static ClsData objClsdata = new ClsData();
        private static string sFileName = string.Empty;

        #endregion

    }
}
