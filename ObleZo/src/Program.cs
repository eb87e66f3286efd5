/*
 * At start-up, on a 64-bit OS whose startesent.dat marker asks for it, this code swaps which esent
 * DLL in the startup folder carries the name esent.dll. It then registers two assembly-resolve
 * handlers that each load one architecture-specific DLL from the install folder. Finally it allows
 * only one instance to run by taking a named mutex, which it holds while the login form runs. The
 * DLL swap happens first, before the handlers are registered and before any form is created.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.IO;
using System.Text;

namespace ObleZo
{
    /// <summary>
    /// Entry class; it also exposes the mutex that is handed to the login form.
    /// </summary>
    static class Program
    {
        // Library file names. The suffix is "64" or "32", depending on process architecture.
        // For the assembly resolve event, they will be appended with `.dll` and that file will be attempted to load from the installation folder.
        private const string ChilkatRootFileName = "chilkat";
        private const string AutomationRootFileName = "System.Management.Automation";

        public static System.Threading.Mutex exemutex;


        /// <summary>
        /// Resolves the chilkat assembly. The file name is chosen by pointer size, so a 64-bit
        /// process (IntPtr.Size 8) looks for chilkat64.dll next to the executable. Any exception,
        /// such as a missing or unreadable file, yields null, so the runtime moves on to the next
        /// handler or fails the load.
        /// </summary>
        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            System.String assemblyPath = String.Empty;
            System.String assemblyFolderPath = String.Empty;
            System.Reflection.Assembly loadedAssembly = null;

            try
            {
                // get install folder path from the running assembly
                assemblyFolderPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                assemblyPath = Path.Combine( assemblyFolderPath, ChilkatRootFileName + $"{(IntPtr.Size == 4 ? "32" : "64")}.dll" );
                // Only a request for the assembly in that file is answered; any other name is left
                // to the next handler.
                if (AssemblyName.GetAssemblyName(assemblyPath).Name != new AssemblyName(args.Name).Name)
                    return null;
                loadedAssembly = Assembly.LoadFrom(assemblyPath);
            }
            catch
            {
                return loadedAssembly;
            }

            return loadedAssembly;
        }

        /// <summary>
        /// Uses the same scheme for System.Management.Automation32.dll or
        /// System.Management.Automation64.dll. It returns null when the file is absent, unreadable
        /// or holds a differently named assembly.
        /// </summary>
        private static System.Reflection.Assembly CurrentDomain_AssemblyResolveSysMgmt(object sender, ResolveEventArgs args)
        {
            String assemblyPath = String.Empty;
            String assemblyFolderPath = String.Empty;
            System.Reflection.Assembly loadedAssembly = null;

            try
            {
                // get install folder path from the running assembly
                assemblyFolderPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                assemblyPath = Path.Combine( assemblyFolderPath, AutomationRootFileName + $"{(IntPtr.Size == 4 ? "32" : "64")}.dll" );
                if (AssemblyName.GetAssemblyName(assemblyPath).Name != new AssemblyName(args.Name).Name)
                    return null;
                loadedAssembly = Assembly.LoadFrom(assemblyPath);

                return loadedAssembly;
            }
            catch
            {
                return loadedAssembly;
            }
        }



        /// <summary>
        /// Punto de entrada principal de la aplicaci칩n.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.SetCompatibleTextRenderingDefault(false);
            bool bMoved = false;

            // Only whether this text contains "64" is used below.
            String systemType = Convert.ToString(Util.getOSArchitecture()).Trim();
            String verEsentInPlace = Util.ReadTxtFile(Util.FormatFolderPath(Application.StartupPath) + "startesent.dat", Encoding.UTF8);




            {   // File startesent.dat indicate Renombrar esent64.dll => esent.dll, esent.dll => esent32.dll

                // Both conditions are substring tests. After a successful swap the marker holds
                // RENDONE, which lacks RENAME, so a completed swap is not repeated on the next
                // start.
                if (systemType.Contains("64") && verEsentInPlace.Contains("RENAME"))
                {
                    // Which spare file exists decides the direction. With esent32.dll present, the
                    // current esent.dll is kept as esent64.dll and esent32.dll takes its name.
                    if (File.Exists(Util.FormatFolderPath(Application.StartupPath) + "esent32.dll"))
                    {
                        bMoved = Util.MoveFile(Util.FormatFolderPath(Application.StartupPath) + "esent.dll",
                                                 Util.FormatFolderPath(Application.StartupPath) + "esent64.dll");

                        // The second move is attempted only after the first reports success.
                        if (bMoved)
                        {
                            bMoved = Util.MoveFile(Util.FormatFolderPath(Application.StartupPath) + "esent32.dll",
                                                     Util.FormatFolderPath(Application.StartupPath) + "esent.dll");
                        }

                        if (bMoved)
                        {
                            // The marker is rewritten only when both moves report success.
                            Util.WriteTxtFile(Util.FormatFolderPath(Application.StartupPath) + "startesent.dat", "RENDONE", Encoding.UTF8);
                        }
                    }
                    else if (File.Exists(Util.FormatFolderPath(Application.StartupPath) + "esent64.dll"))
                    {
                        // This is the opposite direction: the current esent.dll is kept as
                        // esent32.dll and esent64.dll becomes esent.dll.
                        bMoved = Util.MoveFile(Util.FormatFolderPath(Application.StartupPath) + "esent.dll",
                                                 Util.FormatFolderPath(Application.StartupPath) + "esent32.dll");

                        if (bMoved)
                        {
                            bMoved = Util.MoveFile(Util.FormatFolderPath(Application.StartupPath) + "esent64.dll",
                                                     Util.FormatFolderPath(Application.StartupPath) + "esent.dll");
                        }

                        if (bMoved)
                        {
                            Util.WriteTxtFile(Util.FormatFolderPath(Application.StartupPath) + "startesent.dat", "RENDONE", Encoding.UTF8);
                        }
                    }
                }
            }




            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            // Each handler answers only for the assembly in its own file, so the order does not matter.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolveSysMgmt);

            Application.EnableVisualStyles();
            using (exemutex = new System.Threading.Mutex(false, "Global\\ObleZo"))
            {
                // A zero timeout makes this a non-blocking check. If another process already holds
                // the mutex, this instance exits without showing any form. The Global prefix makes
                // the name visible across Windows sessions.
                if (!exemutex.WaitOne(0, false))
                {
                    return;
                }
                // The login form receives the mutex, which stays held until Run returns and the
                // using block disposes it.
                Application.Run(new frmLogin(exemutex));
            }
        }
    }
}
