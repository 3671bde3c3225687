/*
 * Each test builds its own Agent under a distinct server name and seeds the console's per-server
 * files or MAIN_PATH before Start. It then waits for what the service leaves behind: event-log
 * text, lines in the console's responses file, uploaded logs, or files in MAIN_PATH. A responses
 * line reads "session status message", so tests match a session and status followed by a space.
 * Orders are written before Start, so the first poll already sees them.
 */
using Xunit;

namespace POPClient.Tests;

/// <summary>The jobs of the service, each driven end to end through start.sh, the console stand-in and pwsh.</summary>
public class JobTests
{
    /// <summary>
    /// The message expected with status 32 when a log has gone stale without an end marker.
    /// </summary>
    private const string Timeout = "Log non aggiornato da oltre 2 ore senza essere completato";

    [Fact]
    public void Start_runs_both_timers_and_stop_is_logged()
    {
        using Agent agent = new Agent("START01");
        // Waits for the start message and one run of each timer, then requires the stop message
        // after SIGTERM.
        agent.Start();
        Agent.WaitFor(agent.EventLog, "Starting service");
        Agent.WaitFor(agent.EventLog, "timerChk_Elapsed - connecting to : http://127.0.0.1:");
        Agent.WaitFor(agent.EventLog, "timerLog_Elapsed - inizio check");
        agent.Stop();
        Agent.WaitFor(agent.EventLog, "Stopping service");
    }

    [Fact]
    public void Poll_with_order_0_creates_client_xml()
    {
        using Agent agent = new Agent("POLL01");
        agent.Start();
        // With no state file, the console answers 0, and the service writes client.xml.
        string xml = Agent.WaitFor(agent.Main("client.xml"), "<restart>0</restart>");
        Assert.Contains("<name>sessione</name>", xml);
    }

    [Fact]
    public void Poll_with_a_wrong_key_logs_the_console_error()
    {
        using Agent agent = new Agent("POLL02");
        // The overridden key no longer matches the console's, so the console answers -1 and the
        // service logs that value.
        agent.Start(("CONSOLE_KEY", "another-key"));
        Agent.WaitFor(agent.EventLog, "Error: WS_CheckAction_V6 returned -1");
    }

    [Fact]
    public void Order_6_prepares_the_server_and_reports_8()
    {
        using Agent agent = new Agent("PREP01");
        // The console serves every file under files/, while session supplies the session that
        // prefixes each report, here S6.
        File.WriteAllText(Path.Combine(agent.ServerData, "session"), "S6");
        // The upgrade script writes next to itself, so upgraded.txt lands in MAIN_PATH; only the
        // "x" prefix of the architecture argument is checked.
        File.WriteAllText(agent.Console("files/Upgrade-PowerShell.ps1"), "param($localdownload, $architecture)\n\"upgrade $architecture\" | Set-Content (Join-Path $PSScriptRoot upgraded.txt)");
        File.WriteAllText(agent.Console("files/ConfigureRemotingForAnsible.ps1"), "# remoting");
        File.WriteAllText(agent.Console("files/PREP01_Download_Script.ps1"), "# download");
        File.WriteAllText(agent.Console("files/PREP01_Install_Script.ps1"), "# install");
        agent.Order(6);
        agent.Start();

        // Status 8 is the success report for order 6, and ansible-update is saved as 1 alongside
        // it.
        Agent.WaitFor(Path.Combine(agent.ServerData, "responses"), "S6 8 ");
        Assert.Equal("1", File.ReadAllText(Path.Combine(agent.ServerData, "ansible-update")));
        Agent.WaitFor(agent.Main("upgraded.txt"), "upgrade x");
        Assert.Equal("# remoting", File.ReadAllText(agent.Main("ConfigureRemotingForAnsible.ps1")));
        // The generated WinSXSCompression.ps1 must redirect dism output to CompressSXS.log inside
        // MAIN_PATH.
        Assert.Contains(@"C:\Windows\SysNative\dism.exe /online /Cleanup-Image /StartComponentCleanup /ResetBase > " + agent.Main("CompressSXS.log"), File.ReadAllText(agent.Main("WinSXSCompression.ps1")));
        Agent.WaitFor(agent.EventLog, "Reset base completed");
        // The server's own download and install scripts are fetched into MAIN_PATH under their
        // served names.
        Assert.Equal("# download", File.ReadAllText(agent.Main("PREP01_Download_Script.ps1")));
        Assert.Equal("# install", File.ReadAllText(agent.Main("PREP01_Install_Script.ps1")));
    }

    [Fact]
    public void Order_6_without_PSWindowsUpdate_reports_7()
    {
        using Agent agent = new Agent("PREP02");
        // A folder holding only a link to the stub powershell.exe, passed as POWERSHELL_PATH; with
        // it the service must report 7 with "PSWindowsUpdate not found".
        string powershell = Path.Combine(agent.Run, "bare", "powershell.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(powershell));
        File.CreateSymbolicLink(powershell, Path.Combine(Agent.Root, "stubs/windows/Windows/System32/WindowsPowerShell/v1.0/powershell.exe"));
        File.WriteAllText(Path.Combine(agent.ServerData, "session"), "S7");
        agent.Order(6);
        agent.Start(("POWERSHELL_PATH", powershell));
        Agent.WaitFor(Path.Combine(agent.ServerData, "responses"), "S7 7 PSWindowsUpdate not found");
    }

    [Theory]
    [InlineData(1, "_Download_Script", "31")]
    [InlineData(2, "_Install_Script", "41")]
    public void Orders_1_and_2_run_the_script_on_its_log(int order, string script, string status)
    {
        using Agent agent = new Agent("PATCH0" + order);
        File.WriteAllText(Path.Combine(agent.ServerData, "session"), "S" + order);
        // Placed straight in MAIN_PATH. The script takes the server name and log path and appends
        // to the log without replacing it.
        File.WriteAllText(agent.Main(agent.Server + script + ".ps1"), "param($server, $log)\n\"<p>running on $server</p>\" | Out-File -Append $log");
        agent.Order(order);
        agent.Start();

        // Order 1 is reported as 31 and order 2 as 41, for example "S1 31 ".
        Agent.WaitFor(Path.Combine(agent.ServerData, "responses"), "S" + order + " " + status + " ");
        // client.xml records the log name as server, script suffix and .html.
        Assert.Contains("<log>" + agent.Server + script + ".html</log>", File.ReadAllText(agent.Main("client.xml")));
        string log = Agent.WaitFor(agent.Main(agent.Server + script + ".html"), "<p>running on " + agent.Server + "</p>");
        // This line is not written by the script, so it must already be in the log when the script
        // appends.
        Assert.Contains("In attesa di esecuzione...", log);
        // The log is also uploaded to the console under the server's logs folder.
        Agent.WaitFor(Path.Combine(agent.ServerData, "logs", agent.Server + script + ".html"), "running on");
    }

    [Theory]
    [InlineData("_Download_Script.html", "#### RESULT: Download completed successfully ####", 0, "3 ")]
    [InlineData("_Download_Script.html", "#### RESULT: Download failed ####", 0, "32 Rilevato errore nel log")]
    [InlineData("_Install_Script.html", "All patches are already installed", 0, "4 ")]
    [InlineData("_Download_Script.html", "still downloading", 30, "32 " + Timeout)]
    public void Log_watch_reports_the_end_uploads_and_deletes_the_log(string name, string line, int hoursOld, string report)
    {
        using Agent agent = new Agent("LOG01");
        string log = agent.Main(agent.Server + name);
        // Only the fresh cases get the END PROCEDURE marker. The 30-hour case lacks it and is
        // backdated, so it must time out with 32 and the Timeout message, while success, failure
        // and "already installed" lines give 3, 32 and 4.
        File.WriteAllText(log, "<p>patches</p>\n" + (hoursOld == 0 ? "#### END PROCEDURE ####\n" : "") + line + "\n");
        File.SetLastWriteTime(log, DateTime.Now.AddHours(-hoursOld));
        agent.Start();

        // The leading space skips whatever session starts the line, and the trailing newline stops
        // "3 " from matching a longer message.
        Agent.WaitFor(Path.Combine(agent.ServerData, "responses"), " " + report + "\n");
        Agent.WaitFor(Path.Combine(agent.ServerData, "logs", agent.Server + name), line);
        // After reporting and uploading, the service deletes the log from MAIN_PATH.
        Agent.WaitFor(() => !File.Exists(log), "log deleted");
    }

    [Fact]
    public void Order_5_restarts_and_the_next_poll_reports_52()
    {
        using Agent agent = new Agent("BOOT01");
        File.WriteAllText(Path.Combine(agent.ServerData, "session"), "S5");
        File.WriteAllText(agent.Main("ConfigureRemotingForAnsible.ps1"), "'configured' | Set-Content (Join-Path $PSScriptRoot remoting.txt)");
        agent.Order(5);
        agent.Start();

        // The console stores each reported status as the next order, so 51 is reported before the
        // restart and the poll after it reports 52.
        string responses = Agent.WaitFor(Path.Combine(agent.ServerData, "responses"), "S5 52 ");
        Assert.StartsWith("S5 51 \n", responses);
        // The reboot is not performed: the shutdown command only leaves this line in Output.
        Agent.WaitFor(agent.Output, "asked to run \"shutdown /r /f\"");
        Agent.WaitFor(agent.Main("remoting.txt"), "configured");
        // After the restart, the remoting script runs, ansible-config is saved as 1, and
        // client.xml's restart flag is back to 0.
        Assert.Equal("1", File.ReadAllText(Path.Combine(agent.ServerData, "ansible-config")));
        Assert.Contains("<restart>0</restart>", File.ReadAllText(agent.Main("client.xml")));
    }

    [Fact]
    public void Order_99_downloads_the_new_version()
    {
        using Agent agent = new Agent("UPD01");
        byte[] package = { 77, 90, 0, 1, 255 };
        File.WriteAllBytes(agent.Console("update"), package);
        agent.Order(99);
        agent.Start();

        // Both conditions are required so the bytes are compared only once POPclient.tmp is gone.
        Agent.WaitFor(() => File.Exists(agent.Main("POPclient.new")) && !File.Exists(agent.Main("POPclient.tmp")), "POPclient.new");
        Assert.Equal(package, File.ReadAllBytes(agent.Main("POPclient.new")));
    }

    [Fact]
    public void Order_90_removes_the_configs_and_stops_polling()
    {
        using Agent agent = new Agent("DEL01");
        // The updater config is added here; the test also expects POPClient.exe.config to be
        // removed.
        File.WriteAllText(agent.Main("POPClientService/POPClientUpdater.exe.config"), "<configuration />");
        agent.Order(90);
        agent.Start();

        Agent.WaitFor(agent.EventLog, "autodestroy action");
        Agent.WaitFor(() => !File.Exists(agent.Main("POPClientService/POPClient.exe.config")) && !File.Exists(agent.Main("POPClientService/POPClientUpdater.exe.config")), "configs deleted");
        // Counts event-log files mentioning a poll, then requires that count to stay the same over
        // 2 s after autodestroy.
        int polls = Directory.GetFiles(agent.EventLog).Count(f => File.ReadAllText(f).Contains("timerChk_Elapsed - connecting"));
        Thread.Sleep(2000);
        Assert.Equal(polls, Directory.GetFiles(agent.EventLog).Count(f => File.ReadAllText(f).Contains("timerChk_Elapsed - connecting")));
    }
}
