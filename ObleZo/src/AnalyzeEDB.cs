/*
 * Holds a stop flag that StopRequest sets from its argument, alongside an empty constructor and a
 * private parameterless delegate type named progressStart.
 */
using Microsoft.Exchange.WebServices.Data;
using System.Windows.Forms;


namespace ObleZo
{
    public class AnalyzeEDB
    {
        #region VARIABLES
        bool STOPTHELOOP;
        #endregion
        #region CODE
        public AnalyzeEDB()
        {
        }
        public void StopRequest(bool bStop)
        {
            STOPTHELOOP = bStop;
        }
        #region DELEGATES
        private delegate void progressStart();
        #endregion
        #endregion
    }
}
