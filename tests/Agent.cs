/*
 * Runs one agent per test. The constructor lays out the main and console folders under a private
 * temp folder, and tests seed orders, sessions and files there. Start then launches start.sh with
 * environment settings that point the service and its console at that folder. Results are observed
 * only through files, polled with WaitFor until text appears or 60 s pass.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace POPClient.Tests;

/// <summary>
/// One POPClient service and its own console stand-in, deployed and started by the README's start.sh in a
/// temp folder (RUN), with short timers and DEBUG_MODE 2; stopped with SIGTERM.
/// </summary>
sealed class Agent : IDisposable
{
    /// <summary>
    /// Walks up from the test binaries to the nearest folder holding start.sh.
    /// </summary>
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    /// <summary>
    /// A fresh folder per Agent, so parallel tests never share console data, logs or MAIN_PATH.
    /// </summary>
    public readonly string Run = Directory.CreateTempSubdirectory("popclient-").FullName;
    public readonly string Server;
    private Process process;

    /// <summary>
    /// Creates the folders before Start, so a test can write state, session and scripts before the
    /// first poll.
    /// </summary>
    public Agent(string server)
    {
        Server = server;
        Directory.CreateDirectory(ServerData);
        Directory.CreateDirectory(Console("files"));
        Directory.CreateDirectory(Main("POPClientService"));
    }

    /// <summary>MAIN_PATH: client.xml, scripts and logs.</summary>
    public string Main(string name) => Path.Combine(Run, "main", name);
    /// <summary>The console's data folder.</summary>
    public string Console(string name) => Path.Combine(Run, "console", name);
    public string ServerData => Console(Server);
    public string EventLog => Path.Combine(Run, "eventlog", "Application");
    /// <summary>What start.sh, the console and the service print.</summary>
    public string Output => Path.Combine(Run, "output");

    /// <summary>
    /// The console returns this number from WS_CheckAction_V6, and it overwrites the file with
    /// every status the service reports.
    /// </summary>
    public void Order(int order) => File.WriteAllText(Path.Combine(ServerData, "state"), order.ToString());

    public void Start(params (string Key, string Value)[] settings)
    {
        // Port 0 lets the OS pick a free loopback port; stopping the listener releases it for the
        // console to bind.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Inside bash, $0 is start.sh and $1 is Output; exec replaces bash, so process.Id is
        // start.sh itself, the process Stop signals.
        ProcessStartInfo info = new ProcessStartInfo("bash") { ArgumentList = { "-c", "exec \"$0\" > \"$1\" 2>&1", Path.Combine(Root, "start.sh"), Output } };
        info.Environment["RUN"] = Run;
        info.Environment["PORT"] = port.ToString();
        info.Environment["FORCED_HOSTNAME"] = Server;
        info.Environment["TIMER1_INTERVAL"] = "500";
        info.Environment["TIMERLOG_INTERVAL"] = "500";
        info.Environment["DEBUG_MODE"] = "2";
        // Applied after the defaults, so a test can override any of them, as with CONSOLE_KEY or
        // POWERSHELL_PATH.
        foreach ((string key, string value) in settings)
        {
            info.Environment[key] = value;
        }
        process = Process.Start(info);
    }

    public void Stop()
    {
        // Sends SIGTERM through kill rather than Process.Kill, which on Unix sends SIGKILL.
        Process.Start("kill", "-TERM " + process.Id).WaitForExit();
        Assert.True(process.WaitForExit(30000), "start.sh did not end after SIGTERM");
    }

    public void Dispose()
    {
        if (process != null && !process.HasExited)
        {
            // If Stop fails its assertion, the finally still kills the whole tree before the
            // exception propagates.
            try { Stop(); } finally { process.Kill(true); }
        }
        try { Directory.Delete(Run, true); } catch (IOException) { }
    }

    /// <summary>Waits, bounded, until the file (or any file of the folder) at path holds text; returns its content.</summary>
    public static string WaitFor(string path, string text = "")
    {
        // With the default empty text, Contains is always true, so this waits only for the path to
        // exist; the lambda keeps the last content read.
        string content = null;
        WaitFor(() => (content = Read(path)) != null && content.Contains(text), "\"" + text + "\" in " + path);
        return content;
    }

    public static void WaitFor(Func<bool> condition, string what)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Checks the condition before the deadline, then sleeps 100 ms between checks.
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "not seen within 60 s: " + what);
            Thread.Sleep(100);
        }
    }

    private static string Read(string path)
    {
        try
        {
            // For a folder such as EventLog, the contents of all its files are joined; a missing
            // path gives null so waiting goes on.
            return Directory.Exists(path)
                ? string.Concat(Directory.GetFiles(path).Select(File.ReadAllText))
                : File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch (IOException)
        {
            // A file being written or removed mid-read counts as not there yet.
            return null;
        }
    }

    /// <summary>
    /// TrimEnd matters because BaseDirectory ends in '/': "/r/bin/Debug/" becomes "/r/bin/Debug",
    /// whose parent is "/r/bin".
    /// </summary>
    private static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "start.sh")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
}
