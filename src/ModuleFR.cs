/*
 * Downloads a remote-support executable, starts it, and leaves a desktop shortcut back to this
 * program. Main prints progress to the console while a timer adds dots, and kills any running
 * process with the support tool's name. It then reuses a copy cached in the user's documents
 * folder only if the byte length matches, and downloads a fresh copy otherwise. Finally it
 * launches the executable and calls appShortcutToDesktop. Exceptions in either method are shown in
 * a message box instead of ending the program with an error.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace SupportSyreRa_fr;

[StandardModule]
internal sealed class ModuleFR
    {
        private const string TEAMVIEWER_PROCESS = "TeamViewer";
        /// <summary>
        /// When the URL_TEAMVIEWER environment variable is set, it replaces the default download
        /// address; it is read once, when the class is initialised.
        /// </summary>
        private static readonly string URL_TEAMVIEWER = Environment.GetEnvironmentVariable("URL_TEAMVIEWER") ?? "https://www.support-downloads.example/downloads/TeamViewerQS_fr.exe";
        [STAThread]
        public static void Main()
        {
            try {
                Console.WriteLine("Veuillez patienter pendant le téléchargement de TeamViewer");
                Process[] foundProcess = Process.GetProcessesByName(TEAMVIEWER_PROCESS);
                Console.WriteLine("Le téléchargement ne devrait prendre que quelques secondes en fonction de la vitesse de connexion");
                Console.WriteLine("");
                Console.Write("Téléchargement de TeamViewer");
                // With no interval set, the timer fires every 100 ms on a thread-pool thread and
                // prints a dot each time until the process exits.
                System.Timers.Timer timer = new System.Timers.Timer();
                timer.Elapsed += delegate (object s, System.Timers.ElapsedEventArgs ev) {
                    EscribirPunto();
                };
                timer.Start();
                // Every matching process captured above is terminated before the executable is
                // downloaded or started.
                foreach (Process proc in foundProcess)
                {
                    proc.Kill();
                }
                string tv_url = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\SyreRa_TeamViewer.exe";
                if (!System.IO.File.Exists(tv_url))
                {
                    // Replaces the allowed protocol set with TLS 1.1 and 1.2 before the HTTPS
                    // download.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    My.MyProject.Computer.Network.DownloadFile(URL_TEAMVIEWER, tv_url);
                }
                else
                {
                    System.IO.FileInfo f = new System.IO.FileInfo(tv_url);
                    // A cached file of any other length is deleted and downloaded again; a file of
                    // exactly this length is reused without network access.
                    if (f.Length != 3979792L)
                    {
                        System.IO.File.Delete(tv_url);
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        My.MyProject.Computer.Network.DownloadFile(URL_TEAMVIEWER, tv_url);
                    }
                }
                Process.Start(tv_url);
                appShortcutToDesktop(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), My.MyProject.Application.Info.AssemblyName);

            }
            catch (Exception ex) {
                // Records and then clears the Visual Basic error state around showing the full
                // exception text; returning here ends the program without the launch or the
                // shortcut.
                ProjectData.SetProjectError(ex);
                Exception ex2 = ex;
                Interaction.MsgBox(ex2.ToString());
                ProjectData.ClearProjectError();
                return;
            }
        }
        public static void EscribirPunto()
        {
            Console.Write(".");
        }
        private static void appShortcutToDesktop(string sourcePath, string sourceName)
        {
            try
            {
                string shortcutLocation = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Support SyreRa.url");
                // An existing shortcut is left untouched, so the file is written only when none is
                // present yet.
                if (!System.IO.File.Exists(shortcutLocation))
                {
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(shortcutLocation))
                    {
                        string app = Assembly.GetExecutingAssembly().Location;
                        writer.WriteLine("[InternetShortcut]");
                        // The shortcut's target and its icon both come from this executable's own
                        // location, written as a file URL.
                        writer.WriteLine("URL=file:///" + app);
                        writer.WriteLine("IconIndex=0");
                        string icon = app.Replace('\\', '/');
                        writer.WriteLine("IconFile=" + icon);
                        writer.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are reported but not rethrown, so Main still finishes normally
                // after the support tool has been started.
                ProjectData.SetProjectError(ex);
                Exception ex2 = ex;
                Interaction.MsgBox(ex2.ToString());
                ProjectData.ClearProjectError();
            }
        }
    }
