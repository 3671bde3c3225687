/*
 * Runs as a Windows service agent that polls a remote console web service on a timer and carries
 * out the numeric action code it gets back: clearing or refreshing a session, fetching and
 * launching per-host PowerShell scripts, restarting the machine, staging a self-update, or
 * deleting its own configuration. A second timer scans MAIN_PATH for the HTML log files those
 * scripts write, uploads them, and reports a status code once a log shows a finished, failed or
 * stale run. State that must survive service restarts and reboots is kept in client.xml under
 * MAIN_PATH: the session id, the current log name and a restart flag. GetXMLField, SaveXMLField
 * and SaveSession are the only methods here that read or write that file, and all three are
 * synchronized on the instance. Every setting comes from appSettings, and DEBUG_MODE "2" turns on
 * verbose Information entries in the Application event log throughout.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Configuration;

namespace POPClient
{
    /// <summary>
    /// Service host whose work is driven entirely by the two System.Timers timers created in
    /// OnStart; each elapsed handler runs on a thread-pool thread, which is why the client.xml
    /// accessors are marked Synchronized.
    /// </summary>
    public class POPClientService : ServiceBase
    {
        /// <summary>
        /// Sent on every WS_CheckAction_V6 call, so the console always receives the agent version
        /// together with the host name and IDRS.
        /// </summary>
        string CurrentVersion = "V6.2.4";

        /// <summary>
        /// Drives the polling loop in timerChk_Elapsed; the handler stops it on entry and starts it
        /// again on exit, so two checks never run at once.
        /// </summary>
        private System.Timers.Timer timerChk = null;
        /// <summary>
        /// Drives the log scan in timerLog_Elapsed; it is also started again by DownLoad and
        /// Install after they launch a script, because the scan stops it whenever it has finished
        /// handling a log.
        /// </summary>
        private System.Timers.Timer timerLog = null;

        /// <summary>
        /// Cached once in OnStart from the IDRS field of client.xml and then passed to the web
        /// service and written into new session nodes; it stays "" when client.xml is missing or
        /// unreadable, because GetXMLField returns "" on any error.
        /// </summary>
        private string CurrentIDRS = "";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Every diagnostic in this class goes here; the constructor binds it to the
        /// POPClientService source in the Application log.
        /// </summary>
        private System.Diagnostics.EventLog eventLog1;

        public POPClientService()
        {
            InitializeComponent();

            // Creating the source needs administrative rights, which the service account normally
            // has; the first run registers it and later runs skip this branch.
            if (!EventLog.SourceExists("POPClientService"))
            {
                //An event log source should not be created and immediately used.
                //There is a latency time to enable the source, it should be created
                //prior to executing the application that uses the source.
                EventLog.CreateEventSource("POPClientService", "Application");
            }
            // Bound before anything else writes, so every later WriteEntry call goes to
            // Application under this source.
            eventLog1.Source = "POPClientService";
            eventLog1.Log = "Application";

            // DEBUG_MODE "1" only prompts for a debugger at construction; the verbose event-log
            // tracing elsewhere is keyed on "2" instead.
            if(ConfigurationManager.AppSettings["DEBUG_MODE"] == "1")
                Debugger.Launch();
        }

        private string GetPOPConsoleWSPath()
        {
            return ConfigurationManager.AppSettings["PATH_POPCONSOLEWS_PROTOCOL"] + "://" + ConfigurationManager.AppSettings["PATH_POPCONSOLEWS"] + ConfigurationManager.AppSettings["PATH_POPCONSOLEWS_PATH"];
        }

        protected override void OnStart(string[] args)
        {
            // Update the service state to Start Pending.
            eventLog1.WriteEntry("Starting service");
            // Read before the timers start because timerChk_Elapsed sends CurrentIDRS on its first
            // call and SaveSession writes it into a newly created session node.
            CurrentIDRS = GetXMLField("IDRS");
            // The start-pending report with a 100000 ms wait hint tells the service control
            // manager to allow up to 100 seconds before treating the start as hung.
            ServiceStatus serviceStatus = new ServiceStatus();
            serviceStatus.dwCurrentState = ServiceState.SERVICE_START_PENDING;
            serviceStatus.dwWaitHint = 100000;
            SetServiceStatus(ServiceHandle, ref serviceStatus);

            // Set up the check timer with the configured interval.
            timerChk = new System.Timers.Timer(double.Parse(ConfigurationManager.AppSettings["TIMER1_INTERVAL"]));
            // Both intervals are taken as milliseconds; double.Parse throws on a missing or
            // non-numeric setting, which makes OnStart fail before the RUNNING status is sent.
            timerChk.AutoReset = true;
            timerChk.Elapsed += new System.Timers.ElapsedEventHandler(timerChk_Elapsed);
            timerChk.Start();

            // The log scanner starts with the service, not only after a script launch, so logs
            // left from before a restart are still picked up.
            timerLog = new System.Timers.Timer(double.Parse(ConfigurationManager.AppSettings["TIMERLOG_INTERVAL"]));
            timerLog.AutoReset = true;
            timerLog.Elapsed += new System.Timers.ElapsedEventHandler(timerLog_Elapsed);
            timerLog.Start();

            // Update the service state to Running.
            serviceStatus.dwCurrentState = ServiceState.SERVICE_RUNNING;
            // Reuses the same status structure, changing only the state, so the running report
            // carries the same handle and hint values.
            SetServiceStatus(ServiceHandle, ref serviceStatus);
        }

        protected override void OnStop()
        {
            eventLog1.WriteEntry("Stopping service");
            // Stops and disposes both timers; a handler already running on another thread is not
            // waited for.
            timerChk.Stop();
            timerChk.Dispose();
            timerLog.Stop();
            timerLog.Dispose();
        }

        /// <summary>
        /// Returns FORCED_HOSTNAME in upper case when it is set and non-empty, otherwise the DNS
        /// host name as is; a missing key makes ToString throw on null, and the catch falls back to
        /// the DNS name as well.
        /// </summary>
        string GetComputerName()
        {
            try
            {
                // With FORCED_HOSTNAME "srv01" every web-service call, script file name and log
                // name uses "SRV01"; without it the name keeps whatever case the DNS host name
                // has.
                if (ConfigurationManager.AppSettings["FORCED_HOSTNAME"].ToString() != "")
                {
                    return ConfigurationManager.AppSettings["FORCED_HOSTNAME"].ToString().ToUpper();
                }
                else
                {
                    return System.Net.Dns.GetHostName();
                }
            }
            catch (Exception)
            {
                return System.Net.Dns.GetHostName();
            }
        }

        /// <summary>
        /// One polling step: asks the console for an action code and dispatches on it, checking the
        /// code against several separate ifs rather than one switch. Codes 90 and 5 each end with
        /// one branch, while 6, 1 and 2 fall through to the final check that runs CheckRestart for
        /// every code except 5.
        /// </summary>
        private void timerChk_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped first so that a slow web call or script launch cannot let the next AutoReset
            // tick enter this handler in parallel; it is started again at the bottom.
            timerChk.Stop();

            // Advanced as the handler passes each branch, so the error entry written by the outer
            // catch shows how far the step got, for example stage 2 when DownloadNewVersion
            // rethrows.
            int intStage = 0;

            try
            {
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"timerChk_Elapsed - connecting to : " + GetPOPConsoleWSPath(), EventLogEntryType.Information);
                }

                POPClient.POPConsoleWS.POPAgentConsoleWS ws = new POPClient.POPConsoleWS.POPAgentConsoleWS();
                ws.Url = GetPOPConsoleWSPath();

                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"timerChk_Elapsed - ServerName: " + GetComputerName() , EventLogEntryType.Information);
                }

                // The returned int is the action code the rest of this method switches on; any
                // exception here skips all actions and is logged with stage 0.
                int WS_Result = ws.WS_CheckAction_V6(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), CurrentIDRS, GetComputerName() , CurrentVersion);
                intStage = 1;
                // Negative codes are only logged; they still fall through to the later checks, so
                // CheckRestart still runs for them.
                if (WS_Result < 0)
                {
                    eventLog1.WriteEntry(@"Error: WS_CheckAction_V6 returned " + WS_Result.ToString(), EventLogEntryType.Error);
                }
                intStage = 11;

                // Code 0 clears the current session id in client.xml, which lets a later
                // RefreshCurrentSession store a fresh one.
                if (WS_Result == 0)
                {
                    SaveSession("");
                }
                intStage = 2;
                // Code 90 stops both timers and deletes the two .config files under
                // MAIN_PATH\POPClientService; the return skips the timerChk.Start at the end, so
                // polling stays off until the service is started again.
                if (WS_Result == 90)
                {
                    //Self destroy
                    try
                    {
                        intStage = 3;
                        eventLog1.WriteEntry(@"Warning: WS_CheckAction_V6 returned autodestroy action: POPClient timers disabled " + WS_Result.ToString(), EventLogEntryType.Warning);
                        timerChk.Stop();
                        timerLog.Stop();
                        // MAIN_PATH is expected to end with a backslash here, since the relative
                        // folder name is appended directly.
                        System.IO.File.Delete(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + @"POPClientService\POPClient.exe.config");
                        System.IO.File.Delete(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + @"POPClientService\POPClientUpdater.exe.config");
                    }
                    catch (Exception)
                    {
                    }
                    // Any failure while deleting is swallowed and the method still returns, so the
                    // timers stay stopped either way.
                    return;
                }

                // Code 99 stages a self-update; DownloadNewVersion logs and rethrows on failure,
                // so the outer catch skips every later action for this tick.
                if (WS_Result == 99)
                {
                    //Download new version
                    DownloadNewVersion();
                }
                intStage = 4;
                // Code 6 refreshes the session, runs the PowerShell and remoting preparation, and
                // then advances the component-cleanup state machine below, which only calls
                // CheckPreReq once cleanup has finished, failed or timed out.
                if (WS_Result == 6)
                {
                    intStage = 5;
                    // RefreshCurrentSession has no catch of its own, so a web-service error here
                    // jumps to the outer handler and skips the rest of this branch.
                    RefreshCurrentSession();


                    // AnsibleUpdatePowershell catches its own exceptions, so the cleanup state
                    // machine always runs after it.
                    AnsibleUpdatePowershell();

                    try
                    {
                        if(ConfigurationManager.AppSettings["DEBUG_MODE"] == "2")
                        {
                            eventLog1.WriteEntry(@"Timer Check -  Log: ResetBase disk", EventLogEntryType.Information);
                        }
                        // State 0 means no cleanup is running: it moves to 1, records the start
                        // time and launches CompactSXS, and the state 1 check below runs in this
                        // same tick.
                        if (CompactSXSStatus == 0)
                        {
                            if (ConfigurationManager.AppSettings["DEBUG_MODE"] == "2")
                            {
                                eventLog1.WriteEntry(@"Timer Check -  Log: Start ResetBase disk", EventLogEntryType.Information);
                            }
                            CompactSXSStatus = 1;
                            DataTimeoutSXS = DateTime.Now;
                            CompactSXS();
                        }
                        // State 1 lasts across ticks; each code 6 poll looks once for the DISM
                        // log, and the state only moves on when the log holds a result or four
                        // hours have passed since DataTimeoutSXS.
                        if (CompactSXSStatus == 1)
                        {
                            if (ConfigurationManager.AppSettings["DEBUG_MODE"] == "2")
                            {
                                eventLog1.WriteEntry(@"Timer Check -  Log: Run ResetBase disk", EventLogEntryType.Information);
                            }
                            // Example: cleanup started at 08:00 with no conclusive log; the first
                            // poll after 12:00 moves the state to 2 and logs a timeout warning.
                            if (DateTime.Now > DataTimeoutSXS.AddHours(4))
                            {
                                if (ConfigurationManager.AppSettings["DEBUG_MODE"] == "2")
                                {
                                    eventLog1.WriteEntry(@"Timer Check -  Log: Timeout ResetBase disk", EventLogEntryType.Information);
                                }
                                CompactSXSStatus = 2;
                                eventLog1.WriteEntry(@"Reset base timeout", EventLogEntryType.Warning);
                            }
                            else
                            {
                                // Same path string that CompactSXS builds, so this reads the file
                                // the cleanup script redirects its output into.
                                string CompactSXSLogPath = ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + @"CompressSXS.log";
                                if (ConfigurationManager.AppSettings["DEBUG_MODE"] == "2")
                                {
                                    eventLog1.WriteEntry(@"Timer Check -  Log: " + CompactSXSLogPath + " ResetBase disk", EventLogEntryType.Information);
                                }
                                // A missing log just means the cleanup has not written yet; the
                                // state stays 1 and the next code 6 poll checks again.
                                if (!File.Exists(CompactSXSLogPath))
                                {
                                    if (ConfigurationManager.AppSettings["DEBUG_MODE"] == "2")
                                    {
                                        eventLog1.WriteEntry(@"Timer Check-  File non trovato ResetBase disk", EventLogEntryType.Information);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        if (ConfigurationManager.AppSettings["DEBUG_MODE"] == "2")
                                        {
                                            eventLog1.WriteEntry(@"Timer Check -  File trovato!!! ResetBase disk", EventLogEntryType.Information);
                                        }
                                        // Any read error, for example while DISM still holds the
                                        // file, is swallowed below and the state stays 1 for the
                                        // next poll.
                                        string text = System.IO.File.ReadAllText(CompactSXSLogPath);
                                        // "successfully" and "Error" are both searched, and either
                                        // one moves the state to 2 and deletes the log so the next
                                        // cleanup starts from a missing file.
                                        if (text.IndexOf("successfully") != -1)
                                        {
                                            CompactSXSStatus = 2;
                                            System.IO.File.Delete(CompactSXSLogPath);
                                            eventLog1.WriteEntry(@"Reset base completed", EventLogEntryType.Information);
                                        }
                                        if (text.IndexOf("Error") != -1)
                                        {
                                            CompactSXSStatus = 2;
                                            System.IO.File.Delete(CompactSXSLogPath);
                                            eventLog1.WriteEntry(@"Reset base Error", EventLogEntryType.Error);
                                        }
                                        
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        // State 2 is reached through success, error or timeout; it goes back to 0
                        // and only then runs the prerequisite check, so CheckPreReq follows every
                        // finished cleanup exactly once.
                        if (CompactSXSStatus == 2)
                        {
                            if (ConfigurationManager.AppSettings["DEBUG_MODE"] == "2")
                            {
                                eventLog1.WriteEntry(@"Timer Check -  Log: Stop ResetBase disk", EventLogEntryType.Information);
                            }
                            CompactSXSStatus = 0;
                            CheckPreReq();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the state machine resets it to 0 and still runs
                        // CheckPreReq, so the console receives a prerequisite result even when
                        // cleanup handling fails.
                        eventLog1.WriteEntry(@"Error: CompactSXS in error " + ex.Message , EventLogEntryType.Error);
                        CompactSXSStatus = 0;
                        CheckPreReq();
                    }
                }
                // Code 1 stores a session if none is set yet, then launches the per-host download
                // script through DownLoad.
                if (WS_Result == 1)
                {
                    intStage = 6;
                    RefreshCurrentSession();
                    DownLoad();
                }
                // Code 2 does the same for the per-host install script through Install.
                if (WS_Result == 2)
                {
                    intStage = 7;
                    RefreshCurrentSession();
                    Install();
                }
                // The else pairs only with this test, so CheckRestart runs for every code except
                // 5, including 0, 1, 2, 6 and 99.
                if (WS_Result == 5)
                {
                    intStage = 8;
                    RefreshCurrentSession();
                    // RestartServer sets the restart flag before issuing the reboot; CheckRestart
                    // on a later poll reports completion.
                    RestartServer();
                }
                else
                {
                    intStage = 9;
                    // Runs on almost every poll; it does nothing unless the restart flag in
                    // client.xml is "1".
                    CheckRestart();
                }
            }
            catch (Exception ex)
            {
                // Errors never escape the timer thread: they are logged with the stage number and
                // the timer is still started again below.
                eventLog1.WriteEntry(@"timerChk_Elapsed - Error:" + ex.Message + @" " + intStage.ToString() , EventLogEntryType.Error);
            }

            // Reached after success and after a caught exception, but not after the code 90
            // return.
            timerChk.Start();
        }

        /// <summary>
        /// Scans every *.html file under MAIN_PATH, uploads each one, and handles at most one log
        /// per tick that shows a result or has gone stale. Handling such a log means uploading it
        /// again, reporting a status code, deleting it and returning without starting the timer
        /// again, so the next scan waits for DownLoad or Install to start the timer.
        /// </summary>
        private void timerLog_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped at entry so a long upload loop cannot overlap the next tick; only the
            // fall-through path at the end starts it again.
            timerLog.Stop();
            if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
            {
                eventLog1.WriteEntry("timerLog_Elapsed - inizio check", EventLogEntryType.Information);
            }

            try
            {
                POPClient.POPConsoleWS.POPAgentConsoleWS ws = new POPClient.POPConsoleWS.POPAgentConsoleWS();
                ws.Url = GetPOPConsoleWSPath();
                //Recupero lista file
                string path = ConfigurationManager.AppSettings["MAIN_PATH"];
                // Drops the last character of MAIN_PATH, its trailing backslash, so "C:\POP\" is
                // searched as "C:\POP", and AllDirectories includes every subfolder.
                string[] logFiles = System.IO.Directory.GetFiles(path.Substring(0,path.Length-1), "*.html", System.IO.SearchOption.AllDirectories);
                for (int i = 0; i <= logFiles.Length - 1; i++)
                {
                    string CurrentLogpath = logFiles[i];
                    if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                    {
                        eventLog1.WriteEntry("timerLog_Elapsed - Preso in carico file : " + CurrentLogpath, EventLogEntryType.Information);
                    }

                    // Takes everything after the last backslash, for example
                    // "C:\POP\SRV1_Download_Script.html" gives "SRV1_Download_Script.html".
                    string CurrentLogfilename = logFiles[i].Substring(CurrentLogpath.LastIndexOf('\\') + 1, CurrentLogpath.Length - CurrentLogpath.LastIndexOf('\\') - 1);
                    byte[] LogToWrite = System.IO.File.ReadAllBytes(CurrentLogpath);
                    // Every log is uploaded on every tick while it exists, so the console can
                    // follow a running script; unfinished logs are not removed here.
                    ws.WS_UploadLog_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), this.GetXMLField("current"), GetComputerName(), CurrentLogfilename, LogToWrite);
                    LogToWrite = null;

                    string text = System.IO.File.ReadAllText(CurrentLogpath);
                    // A download counts as finished only when both the end marker and the download
                    // success line are present; it is reported as status 3.
                    if (text.IndexOf("#### END PROCEDURE ####") != -1 && text.IndexOf("#### RESULT: Download completed successfully ####") != -1)
                    {
                        if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                        {
                            eventLog1.WriteEntry("timerLog_Elapsed - Rilevata fine attività file: " + CurrentLogfilename, EventLogEntryType.Information);
                        }
                        //Send log to popweb
                        byte[] LogToWrite2 = System.IO.File.ReadAllBytes(CurrentLogpath);
                        ws.WS_UploadLog_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), this.GetXMLField("current"), GetComputerName(), CurrentLogfilename, LogToWrite2);
                        LogToWrite2 = null;
                        //Send end to popweb
                        ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"3", @"");
                        //Delete current log
                        System.IO.File.Delete(CurrentLogpath);
                        return;
                    }
                    else
                    {
                        if (text.IndexOf("#### END PROCEDURE ####") != -1)
                        {
                            // An install counts as finished when the end marker appears with
                            // either the success line or the already-installed text, and it is
                            // reported as status 4.
                            if (text.IndexOf("#### RESULT: Installation completed successfully ####") != -1 || text.IndexOf("All patches are already installed") != -1)
                            {
                                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                                {
                                    eventLog1.WriteEntry("timerLog_Elapsed - Rilevata fine attività file: " + CurrentLogfilename, EventLogEntryType.Information);
                                }
                                byte[] LogToWrite2 = System.IO.File.ReadAllBytes(CurrentLogpath);
                                ws.WS_UploadLog_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), this.GetXMLField("current"), GetComputerName(), CurrentLogfilename, LogToWrite2);
                                LogToWrite2 = null;
                                //Send end to popweb
                                ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"4", @"");
                                //Delete current log
                                System.IO.File.Delete(CurrentLogpath);
                                return;
                            }
                        }
                    }

                    // Download failures need the end marker, a failure line and "_download" in the
                    // lower-cased full path; they are reported as 32 with a short message.
                    if (text.IndexOf("#### END PROCEDURE ####") != -1)
                    {
                        if (text.IndexOf("#### RESULT: Download failed ####") != -1 || text.IndexOf("RILEVATO ERRORE DURANTE ESECUZIONE") != -1)
                        {
                            // The path test keeps the shared error phrase from turning an install
                            // log into a download failure.
                            if (CurrentLogpath.ToLower().IndexOf("_download") != -1)
                            {
                                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                                {
                                    eventLog1.WriteEntry("timerLog_Elapsed - Rilevato errore nel log: " + CurrentLogpath, EventLogEntryType.Warning);
                                }
                                //Send log to popweb
                                byte[] LogToWrite2 = System.IO.File.ReadAllBytes(CurrentLogpath);
                                ws.WS_UploadLog_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), this.GetXMLField("current"), GetComputerName(), CurrentLogfilename, LogToWrite2);
                                LogToWrite2 = null;
                                //Send end to popweb
                                ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"32", @"Rilevato errore nel log");
                                //Delete current log
                                System.IO.File.Delete(CurrentLogpath);
                                return;
                            }
                        }
                    }

                    // Install failures follow the same pattern with "_install" in the path and are
                    // reported as 42.
                    if (text.IndexOf("#### END PROCEDURE ####") != -1)
                    {
                        if (text.IndexOf("#### RESULT: Installation failed ####") != -1 || text.IndexOf("RILEVATO ERRORE DURANTE ESECUZIONE") != -1)
                        {
                            if (CurrentLogpath.ToLower().IndexOf("_install") != -1)
                            {
                                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                                {
                                    eventLog1.WriteEntry("timerLog_Elapsed - Rilevato errore nel log: " + CurrentLogpath, EventLogEntryType.Warning);
                                }
                                //Send log to popweb
                                byte[] LogToWrite2 = System.IO.File.ReadAllBytes(CurrentLogpath);
                                ws.WS_UploadLog_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), this.GetXMLField("current"), GetComputerName(), CurrentLogfilename, LogToWrite2);
                                LogToWrite2 = null;
                                //Send end to popweb
                                ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"42", @"Rilevato errore nel log");
                                //Delete current log
                                System.IO.File.Delete(CurrentLogpath);
                                return;
                            }
                        }
                    }

                    // Reached for logs with no result yet; a log whose last write time is more
                    // than 12 hours old is treated as abandoned.
                    DateTime LastWrite = System.IO.File.GetLastWriteTime(CurrentLogpath);
                    if ((DateTime.Now - LastWrite).TotalHours > 12)
                    {
                        if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                        {
                            eventLog1.WriteEntry("timerLog_Elapsed - TIMEOUT reading file: " + CurrentLogfilename, EventLogEntryType.Warning);
                        }
                        // The "download" name test picks 32 versus 42; any stale log whose name
                        // lacks it, including unrelated HTML files under MAIN_PATH, is reported as
                        // 42.
                        if (CurrentLogfilename.ToLower().IndexOf("download") != -1)
                        {
                            ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"32", @"Log non aggiornato da oltre 2 ore senza essere completato");
                        }
                        else
                        {
                            ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"42", @"Log non aggiornato da oltre 2 ore senza essere completato");
                        }
                        // Deleted before returning, so the stale log is reported only once.
                        System.IO.File.Delete(CurrentLogpath);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // A read, upload or delete failure ends the whole scan for this tick; the files
                // not yet visited wait for the next one.
                eventLog1.WriteEntry(@"timerLog_Elapsed - Error: " + ex.Message, EventLogEntryType.Error);
            }
            if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
            {
                eventLog1.WriteEntry("timerLog_Elapsed - fine check", EventLogEntryType.Information);
            }
            // Restarted only when no log was handled, that is after a full pass or after an
            // exception.
            timerLog.Start();
        }

        /// <summary>
        /// Asks the console for a session id and stores it only when the reply is not one of the
        /// error strings "-1", "-9" or "-4" and client.xml has no current session yet, so an
        /// existing session is never replaced here.
        /// </summary>
        private void RefreshCurrentSession()
        {
            POPClient.POPConsoleWS.POPAgentConsoleWS ws = new POPClient.POPConsoleWS.POPAgentConsoleWS();
            ws.Url = GetPOPConsoleWSPath();
            string session = ws.WS_GetSession_V6(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName() , CurrentIDRS);
            // The current field is cleared only by SaveSession("") on code 0, so a session stays
            // in place until the console sends that code.
            if (session != "-1" && session != "-9" && session != "-4" && GetXMLField("current") == "")
            {
                SaveSession(session);
            }
        }

        /// <summary>
        /// Synchronized locks on the service instance, the same lock as GetXMLField and
        /// SaveXMLField, so the two timer threads cannot interleave client.xml reads and writes;
        /// the lock is re-entrant, which lets GetXMLField call this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SaveSession(string session)
        {

            string path = ConfigurationManager.AppSettings["MAIN_PATH"];
            // Creates a file holding only an empty item root when client.xml is missing, so the
            // load below always has a document element.
            if(!File.Exists(path + @"\client.xml"))
            {
                using (StreamWriter sw = File.CreateText(path + @"\client.xml"))
                {
                    sw.WriteLine(@"<?xml version=""1.0""?>");
                    sw.WriteLine(@"<item>");
                    sw.WriteLine(@"</item>");
                    sw.Close();
                    sw.Dispose();
                }
            }

            // A file that exists but is completely empty gets the same skeleton appended;
            // whitespace-only content does not match here and is handled by GetXMLField instead.
            if(File.ReadAllText(path + @"\client.xml") == "")
            {
                using (StreamWriter sw = File.AppendText(path + @"\client.xml"))
                {
                    sw.WriteLine(@"<?xml version=""1.0""?>");
                    sw.WriteLine(@"<item>");
                    sw.WriteLine(@"</item>");
                    sw.Close();
                    sw.Dispose();
                }
            }

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(path + @"\client.xml");

            System.Xml.XmlNodeList nList;
            //Edit current element
            nList = doc.DocumentElement.SelectNodes(@"//session[name='sessione']");
            // First use builds the full node with IDRS from CurrentIDRS, the given session, an
            // empty log and restart "0", which are the fields the other methods later read and
            // overwrite.
            if (nList.Count == 0)
            {
                System.Xml.XmlNode node = doc.CreateNode(System.Xml.XmlNodeType.Element, "session", null);
                node.AppendChild(doc.CreateElement("name"));
                node.LastChild.InnerText = @"sessione";
                node.AppendChild(doc.CreateElement("IDRS"));
                node.LastChild.InnerText = CurrentIDRS;
                node.AppendChild(doc.CreateElement("current"));
                node.LastChild.InnerText = session;
                node.AppendChild(doc.CreateElement("log"));
                node.LastChild.InnerText = @"";
                node.AppendChild(doc.CreateElement("restart"));
                node.LastChild.InnerText = @"0";

                doc.DocumentElement.AppendChild(node);
            }
            else
            {
                // When nodes already exist only current is updated; IDRS, log and restart keep
                // their stored values.
                foreach (System.Xml.XmlNode node in nList) {
                    node.SelectNodes(@"current").Item(0).InnerText = session;
                }
            }


            // The whole document is rewritten on each call.
            doc.Save(path + @"\client.xml");
            doc = null;
        }

        /// <summary>
        /// Reports to the console whether this host can run the scripts: status 7 with a reason
        /// when PowerShell or the PSWindowsUpdate module folder is missing or the script copy
        /// fails, and 8 when CopyScript succeeds.
        /// </summary>
        private void CheckPreReq()
        {
            try
            {
                POPClient.POPConsoleWS.POPAgentConsoleWS ws = new POPClient.POPConsoleWS.POPAgentConsoleWS();
                ws.Url = GetPOPConsoleWSPath();
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"CheckPreReq: verifiche pre-requisiti inziate", EventLogEntryType.Information);
                }

                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"CheckPreReq: verifica powershell", EventLogEntryType.Information);
                }
                // The check stops at the first missing prerequisite and returns, so only one 7
                // reason is sent per call.
                if (!System.IO.File.Exists(@ConfigurationManager.AppSettings["POWERSHELL_PATH"].ToString()))
                {
                    ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"7", @"Powershell not found");
                    return;
                }

                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"CheckPreReq: verifica PSWindowsUpdate", EventLogEntryType.Information);
                }
                // The module folder is derived from POWERSHELL_PATH, for example
                // "C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe" gives
                // "...\v1.0\Modules\PSWindowsUpdate"; a path that does not contain
                // "powershell.exe" exactly is left unchanged and checked as a directory.
                if (!System.IO.Directory.Exists(@ConfigurationManager.AppSettings["POWERSHELL_PATH"].ToString().Replace("powershell.exe","Modules\\PSWindowsUpdate")))
                {
                    ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"7", @"PSWindowsUpdate not found");
                    return;
                }
                //Copia degli script nella directory di lavoro
                if (CopyScript())
                {
                    // The result of CopyScript alone chooses between 8 and 7 here.
                    ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"8", @"");
                }
                else
                {
                    ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"7", @"Errore nella copia degli script");
                }
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"CheckPreReq: verifiche pre-requisiti completate", EventLogEntryType.Information);
                }
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry(@"CheckPreReq:" + ex.Message , EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Replaces the per-host download and install scripts in MAIN_PATH with the console's
        /// current copies, asking first for each file's length and then for its bytes. It returns
        /// true when both steps complete, even if the console reports a length of 0 and no file is
        /// written.
        /// </summary>
        private bool CopyScript()
        {
            try
            {
                POPClient.POPConsoleWS.POPAgentConsoleWS ws = new POPClient.POPConsoleWS.POPAgentConsoleWS();
                ws.Url = GetPOPConsoleWSPath();
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"CopyScript: recupero script da server iniziato", EventLogEntryType.Information);
                }
                //Script di download
                string DownloadFile = GetComputerName() + @"_Download_Script.ps1";
                //Se Esiste lo cancello
                if (System.IO.File.Exists(@ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile))
                {
                    // The old script is deleted before asking the console, so a failed or empty
                    // fetch leaves no stale copy behind.
                    System.IO.File.Delete(@ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile);
                }
                //Recupero ultima versione script di download dal service
                int scriptfilelenDown = ws.WS_DownloadLen_DownInst_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), GetComputerName(), DownloadFile);
                if (scriptfilelenDown > 0)
                {
                    byte[] shareDocument = new byte[scriptfilelenDown];
                    using (FileStream writeStream = new FileStream(@ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile, FileMode.Create, FileAccess.ReadWrite))
                    {
                        shareDocument = ws.WS_DownLoadScript_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), GetComputerName(), DownloadFile);
                        // With a reported length of 2048, exactly 2048 bytes of the returned array
                        // are written to a new file named after the host.
                        writeStream.Write(shareDocument, 0, scriptfilelenDown);
                        // cleanup stream
                        writeStream.Close();
                        writeStream.Dispose();
                    }
                }
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"CopyScript: recupero script di DOWNLOAD completato", EventLogEntryType.Information);
                }
                //scrtipt di install recupero
                string InstallFile = GetComputerName() + @"_Install_Script.ps1";
                //Se Esiste lo cancello
                if (System.IO.File.Exists(@ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + InstallFile))
                {
                    System.IO.File.Delete(@ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + InstallFile);
                }
                //Recupero ultima versione script di install dal service
                int scriptfilelenInstall = ws.WS_DownloadLen_DownInst_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), GetComputerName(), InstallFile);
                if (scriptfilelenInstall > 0)
                {
                    byte[] shareDocument = new byte[scriptfilelenInstall];
                    using (FileStream writeStream = new FileStream(@ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + InstallFile, FileMode.Create, FileAccess.ReadWrite))
                    {
                        shareDocument = ws.WS_DownLoadScript_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), GetComputerName(), InstallFile);
                        writeStream.Write(shareDocument, 0, scriptfilelenInstall); 
                        // cleanup stream
                        writeStream.Close();
                    }
                }
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"CopyScript: recupero script di INSTALL completato", EventLogEntryType.Information);
                }
                ws.Dispose();
                // Reached only when both fetches completed without an exception.
                return true;
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry(@"CopyScript:" + ex.Message, EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Tells the console the restart is starting (status 51), marks restart "1" in client.xml
        /// and launches a forced reboot. CheckRestart on a later poll, after the reboot, reports
        /// completion.
        /// </summary>
        private void RestartServer()
        {
            try
            {
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"RestartServer: restart lanciato", EventLogEntryType.Information);
                }
                POPClient.POPConsoleWS.POPAgentConsoleWS ws = new POPClient.POPConsoleWS.POPAgentConsoleWS();
                ws.Url = GetPOPConsoleWSPath();
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"RestartServer: Invio stato 51 a POPConsole", EventLogEntryType.Information);
                }
                // Sent before the reboot command so the console knows a restart was requested even
                // if the machine goes down immediately.
                int retres = ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"51", @"");
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"RestartServer: Stato 51 inviato", EventLogEntryType.Information);
                }
                // The flag is written before the shutdown command is launched, so it is already on
                // disk when the machine reboots.
                SaveXMLField("restart", @"1");
                // run_CmdLine hands this string to PowerShell as its argument list, which runs it
                // as a command; /r restarts and /f closes applications without prompting.
                run_CmdLine(@"shutdown /r /f");
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"RestartServer: comando lanciato", EventLogEntryType.Information);
                }
                ws.Dispose();
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("RestartServer - Error: " + ex.Message , EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Starts the per-host download script without waiting for it: prepares a fresh HTML log,
        /// launches PowerShell on HOST_Download_Script.ps1, starts the log scanner and reports
        /// status 31. Progress and the final result then reach the console only through
        /// timerLog_Elapsed reading that log.
        /// </summary>
        private void DownLoad()
        {
            string logpath = GetComputerName() + @"_Download_Script.html";
            POPClient.POPConsoleWS.POPAgentConsoleWS ws;
            ws = new POPClient.POPConsoleWS.POPAgentConsoleWS();
            try
            {
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"Comando:DOWNLOAD - creazione file di log: " + logpath, EventLogEntryType.Information);
                }
                // Stores the log name in client.xml so it is recorded under the session node.
                SaveXMLField("log", logpath);

                ws.Url = GetPOPConsoleWSPath();
                // An existing log is deleted and recreated so timerLog_Elapsed never sees the end
                // marker of a previous run.
                if (System.IO.File.Exists(ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + logpath) == true)
                {
                    System.IO.File.Delete(ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + logpath);
                }
                FileStream fs = System.IO.File.Create(ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + logpath);
                fs.Close();
                fs.Dispose();
                // The placeholder lines give the log content before the script writes anything,
                // and the new file resets its last write time so the 12-hour stale check starts
                // from now.
                StreamWriter w = new StreamWriter(ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + logpath);
                w.WriteLine("Creato batch per script di download<br>");
                w.WriteLine("In attesa di esecuzione...<br>");
                w.WriteLine("<hr>");
                w.Close();
                w.Dispose(); 
                
                // For MAIN_PATH "C:\POP\" and host "SRV1" the arguments end with "-file
                // C:\\POP\\SRV1_Download_Script.ps1 SRV1 C:\\POP\\SRV1_Download_Script.html",
                // passing the host name and the log path to the script as positional arguments.
                string MyCommand = "-noninteractive -executionpolicy bypass -file " + ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + GetComputerName() + @"_Download_Script.ps1 " + GetComputerName() + @" " + ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + logpath;
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"Comando:DOWNLOAD - lancio comando: " + MyCommand, EventLogEntryType.Information);
                }
                eventLog1.WriteEntry(@"Comando:DOWNLOAD - command: " + MyCommand, EventLogEntryType.Information);

                // Returns as soon as the process is started; the script's exit is never waited for
                // or checked here.
                run_CmdLine(MyCommand);
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"Comando:DOWNLOAD - inizializzato TimerLog", EventLogEntryType.Information);
                }
                // Restarts the scanner in case an earlier handled log left it stopped, so this
                // run's log will be watched.
                timerLog.Start();

                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"Comando:DOWNLOAD - invio stato 31 a POPConsole", EventLogEntryType.Information);
                }
                // Status 31 follows the launch; on any exception above, the catch sends 32
                // instead.
                ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"31", @"");
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"Comando:DOWNLOAD - invio stato 31 completato", EventLogEntryType.Information);
                }
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("Comando:DOWNLOAD - server: " + GetComputerName() + @" - logpath: " + logpath + @" - Error: " + ex.Message , EventLogEntryType.Error);
                // The failure report is sent outside any try, so if the web call itself throws
                // here, the exception reaches timerChk_Elapsed and is logged with stage 6.
                ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"32", @"");
            }
        }

        /// <summary>
        /// Same flow as DownLoad for the install script, using HOST_Install_Script.ps1 and
        /// HOST_Install_Script.html, with status 41 after launch and 42 on failure.
        /// </summary>
        private void Install()
        {
            string logpath = GetComputerName() + @"_Install_Script.html";
            POPClient.POPConsoleWS.POPAgentConsoleWS ws;
            ws = new POPClient.POPConsoleWS.POPAgentConsoleWS();
            try
            {
                // The log name is saved before the old log is removed, the reverse of DownLoad,
                // but both leave the name in client.xml even if a later step fails.
                SaveXMLField("log", logpath);
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"Comando:INSTALL - creazione file di log: " + logpath, EventLogEntryType.Information);
                }


                ws.Url = GetPOPConsoleWSPath();
                if (System.IO.File.Exists(ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + logpath) == true)
                {
                    System.IO.File.Delete(ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + logpath);
                }
                FileStream fs = System.IO.File.Create(ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + logpath);
                fs.Close();
                fs.Dispose();
                StreamWriter w = new StreamWriter(ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + logpath);
                w.WriteLine("Creato batch per script di installazione<br>");
                w.WriteLine("In attesa di esecuzione...<br>");
                w.WriteLine("<hr>");
                w.Close();
                w.Dispose(); 


                // Arguments follow the same pattern as DownLoad: script path, host name, then the
                // log path the script writes to and timerLog_Elapsed reads.
                string MyCommand = "-noninteractive -executionpolicy bypass -file " + ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + GetComputerName() + @"_Install_Script.ps1 " + GetComputerName() + @" " + ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + logpath;
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"Comando:INSTALL - lancio comando: " + MyCommand, EventLogEntryType.Information);
                }

                eventLog1.WriteEntry(@"Comando:INSTALL - command: " + MyCommand , EventLogEntryType.Information);

                run_CmdLine(MyCommand);
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"Comando:INSTALL - inizializzato TimerLog", EventLogEntryType.Information);
                }
                // Restarts the scanner so the install log is picked up even if an earlier handled
                // log left the timer stopped.
                timerLog.Start();

                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"Comando:INSTALL - invio stato 41 a POPConsole", EventLogEntryType.Information);
                }
                ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"41", @"");
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"Comando:INSTALL - invio stato 41 completato", EventLogEntryType.Information);
                }
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("Comando:INSTALL - server: " + GetComputerName() + @" - logpath: " + logpath + @" - Error: " + ex.Message , EventLogEntryType.Error);
                ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"42", @"");
            }
        }

        /// <summary>
        /// Completes a restart started by RestartServer: when client.xml has restart "1" it reports
        /// 52, clears the flag and runs the remoting configuration script. On a normal poll with
        /// the flag at "0" it does nothing.
        /// </summary>
        private void CheckRestart()
        {
            try
            {
                // Runs on every poll except code 5, so the first poll after the service comes back
                // up from the reboot sees the flag.
                if (GetXMLField("restart") == "1")
                {
                    POPClient.POPConsoleWS.POPAgentConsoleWS ws = new POPClient.POPConsoleWS.POPAgentConsoleWS();
                    ws.Url = GetPOPConsoleWSPath();
                    if(ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                    {
                        eventLog1.WriteEntry(@"CheckRestart: rilevato riavvio completato, invio a Console il nuovo stato 52", EventLogEntryType.Information);
                    }
                    int retres = ws.WS_ResponseAction_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetComputerName(), GetXMLField("current"), @"52", @"");
                    // Cleared before AnsibleConfigureRemoting runs, so an error in that step is
                    // logged by the catch but does not cause 52 to be sent again.
                    SaveXMLField("restart", @"0");
                    if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                    {
                        eventLog1.WriteEntry(@"CheckRestart: operazione completata, flag restart riportato a 0", EventLogEntryType.Information);
                    }
                    // Runs the ConfigureRemotingForAnsible.ps1 that AnsibleUpdatePowershell stored
                    // in MAIN_PATH on a code 6 poll.
                    AnsibleConfigureRemoting();
                }
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry(@"CheckRestart:" + ex.Message, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Launches POWERSHELL_PATH with the given string as its arguments and returns "0" once the
        /// process has started, or "-1" after logging the error; it never waits for the process or
        /// reads its output, and every caller in this class ignores the result.
        /// </summary>
        private string run_CmdLine(string input)
        {
            if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
            {
                eventLog1.WriteEntry("run_CmdLine call", EventLogEntryType.Information);
            }
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                // Every command in this class goes through PowerShell, including the shutdown in
                // RestartServer.
                startInfo.FileName = ConfigurationManager.AppSettings["POWERSHELL_PATH"];
                startInfo.Arguments = input;
                if (ConfigurationManager.AppSettings["DEBUG_MODE"] == "2")
                {
                    eventLog1.WriteEntry("run_CmdLine info: executing command psexec", EventLogEntryType.Information);
                }
                // The Process object is not kept, so the script's exit code is not observed here.
                Process.Start(startInfo);
                if (ConfigurationManager.AppSettings["DEBUG_MODE"] == "2")
                {
                    eventLog1.WriteEntry("run_CmdLine info: command executed", EventLogEntryType.Information);
                }
                return "0";
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("run_CmdLine error: " + ex.Message , EventLogEntryType.Error);
                return "-1";
            }
        }

        /// <summary>
        /// Stages a self-update by writing the console's update package to POPclient.tmp, then
        /// copying it to POPclient.new and deleting the temp file, so POPclient.new only appears
        /// once fully written. While POPclient.new exists, calls do nothing, and on failure the
        /// error is logged and rethrown to timerChk_Elapsed.
        /// </summary>
        protected void DownloadNewVersion()
        {
            try
            {
                POPClient.POPConsoleWS.POPAgentConsoleWS ws;

                ws = new POPClient.POPConsoleWS.POPAgentConsoleWS();
                ws.Url = GetPOPConsoleWSPath();

                eventLog1.WriteEntry("DownnloadNewVersion: " + GetComputerName() + " - Avviato Download nuova versione POPClient", EventLogEntryType.Information);
                //File di aggiornamento
                string UpdateTmpFile = @"POPclient.tmp";
                // Both names are relative to MAIN_PATH, which must end with a backslash for the
                // concatenation to land inside it.
                string UpdateNewFile = @"POPclient.new";

                //Continuare solo se non esiste newfile
                if (!System.IO.File.Exists(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + UpdateNewFile))
                {
                    //Se Esiste lo cancello
                    if (System.IO.File.Exists(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + UpdateTmpFile))
                    {
                        System.IO.File.Delete(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + UpdateTmpFile);
                    }
                    //Recupero ultima versione dal service
                    int updatelen = ws.WS_DownloadLen_Update_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString());
                    // A reported length of 0 or less skips the download, leaving neither the temp
                    // nor the new file.
                    if (updatelen > 0)
                    {
                        byte[] shareDocument = new byte[updatelen];
                    
                        using (FileStream writeStream = new FileStream(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + UpdateTmpFile, FileMode.Create, FileAccess.ReadWrite))
                        {
                            shareDocument = ws.WS_DownLoadUpdate_V5(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString());
                            // Writes exactly updatelen bytes; a shorter returned array throws, and
                            // the rethrow below aborts the rest of the polling step.
                            writeStream.Write(shareDocument, 0, updatelen);
                            // cleanup stream
                            writeStream.Close();
                            writeStream.Dispose();
                        }
                        //Copia da tmp a new
                        System.IO.File.Copy(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + UpdateTmpFile, ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + UpdateNewFile);
                        // The temp file is removed only after the copy succeeds; if the copy
                        // throws, POPclient.tmp stays and is deleted at the start of the next
                        // attempt.
                        System.IO.File.Delete(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + UpdateTmpFile);
                    }
                }
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("DownnloadNewVersion: " + GetComputerName() + " - Error: " + ex.Message, EventLogEntryType.Error);
                // Rethrown so timerChk_Elapsed skips its later actions for this tick and logs
                // stage 2.
                throw;
            }
        }

        /// <summary>
        /// Funzione per la scrittura di campi nel xml di profilo
        /// </summary>
        /// <param name="campi"></param>
        /// <param name="valori"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveXMLField(string campi, string valori)
        {
            // Splits campi and valori on commas and pairs them by position, setting the first
            // child with each field name inside every session node; for example "log,restart" with
            // "x.html,1" sets log to "x.html" and restart to "1". Values cannot contain commas,
            // and any failure is logged without saving, so a partial change never reaches the
            // file.
            try
            {
                string path = ConfigurationManager.AppSettings["MAIN_PATH"];
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(path + @"\client.xml");

                System.Xml.XmlNodeList nList;
                //Edit current element
                nList = doc.DocumentElement.SelectNodes(@"//session[name='sessione']");
                // With no session node the document is saved unchanged, so fields are never
                // created here; only SaveSession creates the node.
                if (nList.Count > 0)
                {
                    foreach (System.Xml.XmlNode node in nList) {
                        string[] arrCampi = campi.Split(',');
                        string[] arrValori = valori.Split(',');
                        for (int i = 0; i < arrCampi.Length; i++)
                        {
                            // Fewer values than fields throws an index error and a field name with
                            // no matching child gives a null Item(0); both land in the catch
                            // before Save runs.
                            node.SelectNodes(arrCampi[i]).Item(0).InnerText = arrValori[i];
                        }
                    }                
                }

                doc.Save(path + @"\client.xml");
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("SaveXMLField: - Error: " + ex.Message , EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Funzione lettura campo nel xml di profilo in multi campo e multi valore
        /// </summary>
        /// <param name="campi"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string GetXMLField(string campi)
        {
            // Returns the requested fields of the session node joined by commas, for example
            // "current,restart" yielding "abc" and "0" gives "abc,0". On any error, including a
            // missing client.xml, it logs and returns "", which callers treat as an empty session.
            try
            {
                string path = ConfigurationManager.AppSettings["MAIN_PATH"];

                // A file holding only whitespace is deleted and rebuilt through SaveSession("")
                // before loading, which creates a fresh node with empty current and restart "0".
                if(System.IO.File.ReadAllText(path + @"\client.xml").Trim() == "")
                {
                    System.IO.File.Delete(path + @"\client.xml");
                    SaveSession("");
                }
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(path + @"\client.xml");
                System.Xml.XmlElement root = doc.DocumentElement;
                //Get current element
                System.Xml.XmlNodeList nList;
                string retVal = "";
                nList = root.SelectNodes(@"//session[name='sessione']");
                if (nList.Count > 0)
                {
                    foreach (System.Xml.XmlNode node in nList) {
                        string[] arrCampi = campi.Split(',');
                        for (int i = 0; i < arrCampi.Length; i++)
                        {
                            // Each value gets a trailing comma: for "current,restart" the string
                            // grows "abc," then "abc,0,", and the last comma is removed below;
                            // with several session nodes, their values are all concatenated in
                            // document order.
                            retVal = retVal + node.SelectNodes(arrCampi[i]).Item(0).InnerText + @",";
                        }
                    }
                }
                if (retVal.Length > 0)
                {
                    // Strips only the final separator; a result of "" stays "" and is returned as
                    // is.
                    retVal = retVal.Substring(0, retVal.Length - 1);
                }

                return retVal;
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("GetXMLField: - Error: " + ex.Message , EventLogEntryType.Error);
                return "";
            }
        }

        /// <summary>
        /// Maps the platform and version numbers reported by Environment.OSVersion to a short
        /// label; AnsibleUpdatePowershell compares these exact strings to choose which offline
        /// packages to fetch, and any unmatched combination returns "Unknown".
        /// </summary>
        public string GetOSVersion()
        {
            PlatformID id = Environment.OSVersion.Platform;

            switch (id)
            {
                case PlatformID.Win32S:
                    return "Win 3.1";
                case PlatformID.Win32Windows:
                    // For the Win32Windows platform only minor versions 0, 10 and 90 have labels;
                    // any other minor breaks out to "Unknown".
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 0:
                            return "Win95";
                        case 10:
                            return "Win98";
                        case 90:
                            return "WinME";
                    }
                    break;
                case PlatformID.Win32NT:
                    // Example: major 6 with minor 3 returns "Win2012ServerR2", while major 6 with
                    // minor 4 falls through to "Unknown".
                    switch (Environment.OSVersion.Version.Major)
                    {
                        case 3:
                            return "NT 3.51";
                        case 4:
                            return "NT 4.0";
                        case 5:
                            switch (Environment.OSVersion.Version.Minor)
                            {
                                case 0:
                                    return "Win2000";
                                case 1:
                                    return "WinXP";
                                case 2:
                                    return "Win2003";
                            }
                            break;
                        case 6:
                            switch (Environment.OSVersion.Version.Minor)
                            {
                                case 0:
                                    return "Win2008Server";
                                case 1:
                                    return "Win2008ServerR2";
                                case 2:
                                    return "Win2012Server";
                                case 3:
                                    return "Win2012ServerR2";
                            }
                            break;
                        case 10:
                            // Every version with major 10 gets the same label, whatever its minor
                            // or build.
                            return "Windows 10";
                    }
                    break;
                case PlatformID.WinCE:
                    return "Win CE";
            }
            return "Unknown";
        }

        /// <summary>
        /// Fetches ConfigureRemotingForAnsible.ps1 on every call, then, if the PowerShell 3 engine
        /// registry value is missing or empty, fetches Upgrade-PowerShell.ps1 and runs it. When
        /// download.microsoft.com cannot be pinged it also fetches offline packages chosen by OS
        /// and architecture and passes -localdownload 1. Errors are logged and not rethrown.
        /// </summary>
        private void AnsibleUpdatePowershell()
        {
            try
            {
                POPClient.POPConsoleWS.POPAgentConsoleWS ws = new POPClient.POPConsoleWS.POPAgentConsoleWS();
                ws.Url = GetPOPConsoleWSPath();
                //Script di configurazione remoting
                string DownloadFile = @"ConfigureRemotingForAnsible.ps1";
                //Se Esiste lo cancello
                if (System.IO.File.Exists(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile))
                {
                    System.IO.File.Delete(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile);
                }
                //Recupero ultima versione script dal service
                int scriptfilelenDown = ws.AnsibleDownloadPS1Len(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), DownloadFile);
                // Same length-then-content pattern as CopyScript: a length of 0 or less leaves the
                // file deleted, and a returned array shorter than the length throws into the catch
                // below.
                if (scriptfilelenDown > 0)
                {
                    byte[] shareDocument = new byte[scriptfilelenDown];

                    using (FileStream writeStream = new FileStream(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile, FileMode.Create, FileAccess.ReadWrite))
                    {
                        shareDocument = ws.AnsibleDownloadPS1GetDocument(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), DownloadFile);
                        writeStream.Write(shareDocument, 0, scriptfilelenDown);
                        // cleanup stream
                        writeStream.Close();
                        writeStream.Dispose();
                    }
                }
                if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                {
                    eventLog1.WriteEntry(@"CopyScript: recupero script di ConfigureRemotingForAnsible.ps1 completato", EventLogEntryType.Information);
                }

                //Verifica se installato powershell 3
                bool ps3build = false;
                try
                {
                    // Registry.GetValue returns null when the key is missing, so ToString throws
                    // and the catch below sets ps3build; an empty value sets it directly, and any
                    // non-empty version string leaves it false.
                    if (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\PowerShell\\3\\PowerShellEngine", "PowerShellVersion", null).ToString() == "")
                    {
                        ps3build = true;
                    }
                }
                catch (Exception)
                {
                    ps3build = true;
                }
                // While the engine value stays missing, each code 6 poll downloads and launches
                // the upgrade again and reports status 1 through SaveAnsibleUpdateStatus.
                if (ps3build)
                {
                    if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                    {
                        eventLog1.WriteEntry(@"AnsibleUpdatePowerschell: Effettuo download script", EventLogEntryType.Information);
                    }

                    // Reuses DownloadFile and scriptfilelenDown for each later fetch, so their
                    // values always refer to the most recent file.
                    DownloadFile = @"Upgrade-PowerShell.ps1";
                    //Se Esiste lo cancello
                    if (System.IO.File.Exists(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile))
                    {
                        System.IO.File.Delete(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile);
                    }
                    //Recupero ultima versione script dal service
                    scriptfilelenDown = ws.AnsibleDownloadPS1Len(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), DownloadFile);
                    if (scriptfilelenDown > 0)
                    {
                        byte[] shareDocument = new byte[scriptfilelenDown];

                        using (FileStream writeStream = new FileStream(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile, FileMode.Create, FileAccess.ReadWrite))
                        {
                            shareDocument = ws.AnsibleDownloadPS1GetDocument(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), DownloadFile);
                            writeStream.Write(shareDocument, 0, scriptfilelenDown);
                            // cleanup stream
                            writeStream.Close();
                            writeStream.Dispose();
                        }
                    }
                    if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                    {
                        eventLog1.WriteEntry(@"CopyScript: recupero script di Upgrade-PowerShell.ps1 completato", EventLogEntryType.Information);
                    }

                    //Ping
                    bool PingIsAvailable = false;
                    try
                    {
                        System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                        ping.Send("download.microsoft.com");
                        // Any Send that returns without throwing counts as reachable, whatever the
                        // reply status; only an exception leaves PingIsAvailable false.
                        PingIsAvailable = true;
                    }
                    catch (Exception)
                    {
                        eventLog1.WriteEntry(@"AnsibleUpdatePowerschell: unable to ping download.microsoft.com" , EventLogEntryType.Warning);
                    }
                    string strAsk = @"";
                    // The offline branch stores everything the upgrade script needs in MAIN_PATH,
                    // the framework installer always and an OS-specific package for the matched
                    // server labels.
                    if (!PingIsAvailable)
                    {
                        //Architettura
                        string architecture = "x64";
                        // Architecture is inferred from the presence of "C:\Program Files (x86)":
                        // x64 if it exists, x86 otherwise, and the same test is repeated in the
                        // online branch.
                        if (!System.IO.Directory.Exists("C:\\Program Files (x86)"))
                        {
                            architecture = "x86";
                        }
                        // The label must match GetOSVersion's strings exactly for one of the
                        // OS-specific package branches below to run.
                        string OSVer = GetOSVersion();
                        //Scarico All-OS che serve
                        DownloadFile = @"NDP452-KB2901907-x86-x64-AllOS-ENU.exe";
                        if (System.IO.File.Exists(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile))
                        {
                            System.IO.File.Delete(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile);
                        }
                        scriptfilelenDown = ws.AnsibleDownloadPS1Len(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), DownloadFile);
                        if (scriptfilelenDown > 0)
                        {
                            byte[] shareDocument = new byte[scriptfilelenDown];

                            using (FileStream writeStream = new FileStream(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile, FileMode.Create, FileAccess.ReadWrite))
                            {
                                shareDocument = ws.AnsibleDownloadPS1GetDocument(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), DownloadFile);
                                writeStream.Write(shareDocument, 0, scriptfilelenDown);
                                // cleanup stream
                                writeStream.Close();
                                writeStream.Dispose();
                            }
                        }
                        if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                        {
                            eventLog1.WriteEntry(@"CopyScript: recupero script di NDP452-KB2901907-x86-x64-AllOS-ENU.exe completato", EventLogEntryType.Information);
                        }

                        //Verifica eventuali hotfix
                        if (OSVer == "Win2008Server" || OSVer == "Win2008ServerR2")
                        {
                            // Both 2008 labels share one choice made only by architecture, picking
                            // one of two zip package names.
                            if (architecture == "x64")
                            {
                                 // http://www.catalog.update.microsoft.com/v7/site/Search.aspx?q=Win7AndW2K8R2-KB3191566-x64
                                 DownloadFile = @"Win7AndW2K8R2-KB3191566-x64.zip";

                            }
                            else
                            {
                                //http://www.catalog.update.microsoft.com/v7/site/Search.aspx?q=Win7-KB3191566-x86
                                DownloadFile = @"Win7-KB3191566-x86.zip";
                            }
                            //Se Esiste lo cancello
                            if (System.IO.File.Exists(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile))
                            {
                                System.IO.File.Delete(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile);
                            }
                            scriptfilelenDown = ws.AnsibleDownloadPS1Len(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), DownloadFile);
                            if (scriptfilelenDown > 0)
                            {
                                byte[] shareDocument = new byte[scriptfilelenDown];

                                using (FileStream writeStream = new FileStream(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile, FileMode.Create, FileAccess.ReadWrite))
                                {
                                    shareDocument = ws.AnsibleDownloadPS1GetDocument(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), DownloadFile);
                                    writeStream.Write(shareDocument, 0, scriptfilelenDown);
                                    // cleanup stream
                                    writeStream.Close();
                                    writeStream.Dispose();
                                }
                            }
                            if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                            {
                                eventLog1.WriteEntry("CopyScript: recupero script di " + DownloadFile + " completato", EventLogEntryType.Information);
                            }

                            

                        }
                        if (OSVer == "Win2012Server")
                        {
                            //https://www.microsoft.com/en-us/download/details.aspx?id=42327

                            //Se Esiste lo cancello
                            DownloadFile = @"W2K12-KB3191565-x64.msu";
                            // Only the x64 package name is used for "Win2012Server"; architecture
                            // does not affect this branch.
                            if (System.IO.File.Exists(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile))
                            {
                                System.IO.File.Delete(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile);
                            }
                            scriptfilelenDown = ws.AnsibleDownloadPS1Len(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), DownloadFile);
                            if (scriptfilelenDown > 0)
                            {
                                byte[] shareDocument = new byte[scriptfilelenDown];

                                using (FileStream writeStream = new FileStream(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile, FileMode.Create, FileAccess.ReadWrite))
                                {
                                    shareDocument = ws.AnsibleDownloadPS1GetDocument(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), DownloadFile);
                                    writeStream.Write(shareDocument, 0, scriptfilelenDown);
                                    // cleanup stream
                                    writeStream.Close();
                                    writeStream.Dispose();
                                }
                            }
                            if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                            {
                                eventLog1.WriteEntry("CopyScript: recupero script di " + DownloadFile + " completato", EventLogEntryType.Information);
                            }

                        }
                        if (OSVer == "Win2012ServerR2")
                        {
                            //https://www.microsoft.com/en-us/download/details.aspx?id=42335
                            //Se Esiste lo cancello
                            DownloadFile = @"Win8.1AndW2K12R2-KB3191564-x64.msu";
                            // Same fetch pattern for "Win2012ServerR2"; other labels, including
                            // "Unknown", fetch only the framework installer before the script
                            // runs.
                            if (System.IO.File.Exists(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile))
                            {
                                System.IO.File.Delete(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile);
                            }
                            scriptfilelenDown = ws.AnsibleDownloadPS1Len(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), DownloadFile);
                            if (scriptfilelenDown > 0)
                            {
                                byte[] shareDocument = new byte[scriptfilelenDown];

                                using (FileStream writeStream = new FileStream(ConfigurationManager.AppSettings["MAIN_PATH"].ToString() + DownloadFile, FileMode.Create, FileAccess.ReadWrite))
                                {
                                    shareDocument = ws.AnsibleDownloadPS1GetDocument(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), GetXMLField("current"), DownloadFile);
                                    writeStream.Write(shareDocument, 0, scriptfilelenDown);
                                    // cleanup stream
                                    writeStream.Close();
                                    writeStream.Dispose();
                                }
                            }
                            if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                            {
                                eventLog1.WriteEntry("CopyScript: recupero script di " + DownloadFile + " completato", EventLogEntryType.Information);
                            }
                        }
                        //Fine verifiche
                        strAsk = "-noninteractive -executionpolicy bypass -file " + ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + @"Upgrade-PowerShell.ps1 -localdownload 1 -architecture " + architecture;
                    }
                    else
                    {
                        //Architettura
                        string architecture = "x64";
                        // With a reachable download host the upgrade script gets only
                        // -architecture and no -localdownload switch.
                        if (!System.IO.Directory.Exists("C:\\Program Files (x86)"))
                        {
                            architecture = "x86";
                        }
                        strAsk = "-noninteractive -executionpolicy bypass -file " + ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + @"Upgrade-PowerShell.ps1 -architecture " + architecture;
                    }
                    
                    if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
                    {
                        eventLog1.WriteEntry("Comando:Upgrade-PowerShell - lancio comando: " + strAsk, EventLogEntryType.Information);
                    }
                    // Launches without waiting, then reports status 1 at once; the report reflects
                    // the launch, not the script's outcome.
                    run_CmdLine(strAsk);
                    ws.SaveAnsibleUpdateStatus(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), CurrentIDRS , GetComputerName(), 1);
                }
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry(@"AnsibleUpdatePowerschell:" + ex.Message , EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Launches the remoting configuration script from MAIN_PATH and reports status 1 through
        /// SaveAnsibleConfigStatus right after the launch; it has no catch, so errors go to
        /// CheckRestart's handler.
        /// </summary>
        private void AnsibleConfigureRemoting()
        {
            string strAsk = "-noninteractive -executionpolicy bypass -file " + ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + @"ConfigureRemotingForAnsible.ps1";
            if (ConfigurationManager.AppSettings["DEBUG_MODE"].ToString() == "2")
            {
                eventLog1.WriteEntry("Comando:ConfigureRemotingForAnsible - lancio comando: " + strAsk, EventLogEntryType.Information);
            }
            POPClient.POPConsoleWS.POPAgentConsoleWS ws = new POPClient.POPConsoleWS.POPAgentConsoleWS();
            ws.Url = GetPOPConsoleWSPath();
            // The status is sent whether or not run_CmdLine managed to start PowerShell, since its
            // return value is not checked.
            run_CmdLine(strAsk);
            ws.SaveAnsibleConfigStatus(ConfigurationManager.AppSettings["KEY_VALUE_ACK"].ToString(), CurrentIDRS , GetComputerName(), 1);
        }

        /// <summary>
        /// Starts a component store cleanup in the background and leaves its progress to the state
        /// machine in timerChk_Elapsed, which reads the log this script writes.
        /// </summary>
        private void CompactSXS()
        {
            string CompactSXSPath = ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + @"WinSXSCompression.ps1";
            string CompactSXSLogPath = ConfigurationManager.AppSettings["MAIN_PATH"].ToString().Replace(@"\", @"\\") + @"CompressSXS.log";
            // The script file is written only when absent, so an existing WinSXSCompression.ps1 is
            // run as it is.
            if (!File.Exists(CompactSXSPath))
            {
                using (StreamWriter sw = File.CreateText(CompactSXSPath))
                {
                    // DISM's output is redirected into CompressSXS.log, where timerChk_Elapsed
                    // looks for "successfully" or "Error"; SysNative lets a 32-bit process reach
                    // the 64-bit system folder.
                    sw.WriteLine(@"C:\Windows\SysNative\dism.exe /online /Cleanup-Image /StartComponentCleanup /ResetBase > " + CompactSXSLogPath);
                }
            }
            // The old log is deleted before launching so a previous run's result cannot end the
            // new state 1 at once.
            if (File.Exists(CompactSXSLogPath))
            {
                System.IO.File.Delete(CompactSXSLogPath);
            }
            string com = "-noninteractive -executionpolicy bypass -file " + CompactSXSPath;
            // Runs without waiting; the state stays 1 until the log shows a result or four hours
            // pass.
            run_CmdLine(com);

        }

        /// <summary>
        /// Standard component disposal; the timers created in OnStart are disposed in OnStop, not
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the component container and the event log object that the constructor then
        /// configures.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.eventLog1 = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            this.ServiceName = "Service1";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();
        }

        /// <summary>
        /// Cleanup state kept only in memory: 0 idle, 1 running, 2 finished or timed out. A service
        /// restart resets it to 0, so a cleanup still running is not watched any more.
        /// </summary>
        public int CompactSXSStatus = 0;
        /// <summary>
        /// Start time of the current cleanup, set when the state moves from 0 to 1 and compared
        /// against a four-hour limit.
        /// </summary>
        public DateTime DataTimeoutSXS = System.DateTime.Now;
        /// <summary>
        /// Native advapi32 call used by OnStart to report pending and running states with the wait
        /// hint; SetLastError lets a failure code be read after a false return.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);
    }
}
