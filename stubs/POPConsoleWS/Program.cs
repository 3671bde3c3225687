// Stand-in for the operator's console web service POPAgentConsoleWS.asmx, which commands many servers
// and can't be had here. SoapCore serves the operations POPClient calls; the state is plain files under
// the data folder (--data DIR), so an operator drives it by writing files and reads what the service sent:
//   DIR/SERVER/state      the server's code: the order WS_CheckAction_V6 returns, then the status reported
//   DIR/SERVER/responses  "session status message" for each WS_ResponseAction_V5
//   DIR/SERVER/session    the session WS_GetSession_V6 hands out ("-4" when missing)
//   DIR/SERVER/logs/NAME  the logs uploaded; DIR/SERVER/ansible-update, ansible-config the Ansible statuses
//   DIR/files/NAME        the scripts and files served; DIR/update the agent package
// Calls with another key than --key KEY answer -1. Address: --urls, e.g. http://127.0.0.1:8080
using System.ServiceModel;
using SoapCore;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning).AddFilter("SoapCore", LogLevel.Warning);
builder.Services.AddSoapCore();
builder.Services.AddSingleton(new POPAgentConsoleWS(builder.Configuration["data"] ?? "data", builder.Configuration["key"] ?? ""));
WebApplication app = builder.Build();
((IApplicationBuilder)app).UseSoapEndpoint<POPAgentConsoleWS>("/POPAgentConsoleWS.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
app.Run();

[ServiceContract(Namespace = "http://tempuri.org/")]
public class POPAgentConsoleWS
{
    private readonly string data;
    private readonly string key;
    private readonly object gate = new object();

    public POPAgentConsoleWS(string data, string key)
    {
        this.data = Path.GetFullPath(data);
        this.key = key;
    }

    [OperationContract(Action = "http://tempuri.org/WS_CheckAction_V6")]
    public int WS_CheckAction_V6(string key, string IDRS, string servername, string version)
    {
        if (key != this.key) return -1;
        string state = Path.Combine(Server(servername), "state");
        return File.Exists(state) ? int.Parse(File.ReadAllText(state).Trim()) : 0;
    }

    [OperationContract(Action = "http://tempuri.org/WS_GetSession_V6")]
    public string WS_GetSession_V6(string key, string servername, string IDRS)
    {
        if (key != this.key) return "-1";
        string session = Path.Combine(Server(servername), "session");
        return File.Exists(session) ? File.ReadAllText(session).Trim() : "-4";
    }

    [OperationContract(Action = "http://tempuri.org/WS_ResponseAction_V5")]
    public int WS_ResponseAction_V5(string key, string servername, string session, string status, string message)
    {
        if (key != this.key) return -1;
        lock (gate)
        {
            File.WriteAllText(Path.Combine(Server(servername), "state"), status);
            File.AppendAllText(Path.Combine(Server(servername), "responses"), session + " " + status + " " + message + "\n");
        }
        return 0;
    }

    [OperationContract(Action = "http://tempuri.org/WS_UploadLog_V5")]
    public int WS_UploadLog_V5(string key, string session, string servername, string filename, byte[] log)
    {
        if (key != this.key) return -1;
        string logs = Directory.CreateDirectory(Path.Combine(Server(servername), "logs")).FullName;
        File.WriteAllBytes(Path.Combine(logs, Name(filename)), log ?? new byte[0]);
        return 0;
    }

    [OperationContract(Action = "http://tempuri.org/WS_DownloadLen_DownInst_V5")]
    public int WS_DownloadLen_DownInst_V5(string key, string session, string servername, string filename)
    {
        return key != this.key ? -1 : Read(Path.Combine(data, "files", Name(filename))).Length;
    }

    [OperationContract(Action = "http://tempuri.org/WS_DownLoadScript_V5")]
    public byte[] WS_DownLoadScript_V5(string key, string session, string servername, string filename)
    {
        return key != this.key ? new byte[0] : Read(Path.Combine(data, "files", Name(filename)));
    }

    [OperationContract(Action = "http://tempuri.org/WS_DownloadLen_Update_V5")]
    public int WS_DownloadLen_Update_V5(string key)
    {
        return key != this.key ? -1 : Read(Path.Combine(data, "update")).Length;
    }

    [OperationContract(Action = "http://tempuri.org/WS_DownLoadUpdate_V5")]
    public byte[] WS_DownLoadUpdate_V5(string key)
    {
        return key != this.key ? new byte[0] : Read(Path.Combine(data, "update"));
    }

    [OperationContract(Action = "http://tempuri.org/AnsibleDownloadPS1Len")]
    public int AnsibleDownloadPS1Len(string key, string session, string filename)
    {
        return WS_DownloadLen_DownInst_V5(key, session, null, filename);
    }

    [OperationContract(Action = "http://tempuri.org/AnsibleDownloadPS1GetDocument")]
    public byte[] AnsibleDownloadPS1GetDocument(string key, string session, string filename)
    {
        return WS_DownLoadScript_V5(key, session, null, filename);
    }

    [OperationContract(Action = "http://tempuri.org/SaveAnsibleUpdateStatus")]
    public int SaveAnsibleUpdateStatus(string key, string IDRS, string servername, int status)
    {
        if (key != this.key) return -1;
        File.WriteAllText(Path.Combine(Server(servername), "ansible-update"), status.ToString());
        return 0;
    }

    [OperationContract(Action = "http://tempuri.org/SaveAnsibleConfigStatus")]
    public int SaveAnsibleConfigStatus(string key, string IDRS, string servername, int status)
    {
        if (key != this.key) return -1;
        File.WriteAllText(Path.Combine(Server(servername), "ansible-config"), status.ToString());
        return 0;
    }

    private string Server(string servername)
    {
        return Directory.CreateDirectory(Path.Combine(data, Name(servername))).FullName;
    }

    // The last part of a name sent with either separator: the service sends whole paths.
    private static string Name(string name)
    {
        return Path.GetFileName((name ?? "").Replace('\\', '/'));
    }

    private static byte[] Read(string path)
    {
        return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
    }
}
