namespace POPClient.POPConsoleWS {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Each delegate here handles the Completed event of the matching Async call on the web service
    /// proxy. The event is raised through the synchronization context captured when the call
    /// started, so a call begun on the Windows Forms UI thread completes on that thread.
    /// </summary>
    public delegate void WS_POPConsoleIDRSCompletedEventHandler(object sender, WS_POPConsoleIDRSCompletedEventArgs e);

    public delegate void WS_POPConsoleVersionCompletedEventHandler(object sender, WS_POPConsoleVersionCompletedEventArgs e);

    /// <summary>
    /// The V5 and V6 variants are separate operations with their own handlers and argument types;
    /// one handler cannot be attached to the other's event.
    /// </summary>
    public delegate void WS_CheckAction_V5CompletedEventHandler(object sender, WS_CheckAction_V5CompletedEventArgs e);

    public delegate void WS_CheckAction_V6CompletedEventHandler(object sender, WS_CheckAction_V6CompletedEventArgs e);

    public delegate void WS_GetSession_V5CompletedEventHandler(object sender, WS_GetSession_V5CompletedEventArgs e);

    public delegate void WS_GetSession_V6CompletedEventHandler(object sender, WS_GetSession_V6CompletedEventArgs e);

    public delegate void WS_ResponseAction_V5CompletedEventHandler(object sender, WS_ResponseAction_V5CompletedEventArgs e);

    public delegate void WS_ResponseActionSnapshot_V5CompletedEventHandler(object sender, WS_ResponseActionSnapshot_V5CompletedEventArgs e);

    public delegate void WS_DownLoadScript_V5CompletedEventHandler(object sender, WS_DownLoadScript_V5CompletedEventArgs e);

    public delegate void WS_UploadLog_V5CompletedEventHandler(object sender, WS_UploadLog_V5CompletedEventArgs e);

    public delegate void WS_CheckActionAgent_V5CompletedEventHandler(object sender, WS_CheckActionAgent_V5CompletedEventArgs e);

    public delegate void WS_DownloadLen_DownInst_V5CompletedEventHandler(object sender, WS_DownloadLen_DownInst_V5CompletedEventArgs e);

    public delegate void WS_DownLoadUpdateAgent_V5CompletedEventHandler(object sender, WS_DownLoadUpdateAgent_V5CompletedEventArgs e);

    public delegate void WS_DownloadLen_UpdateAgent_V5CompletedEventHandler(object sender, WS_DownloadLen_UpdateAgent_V5CompletedEventArgs e);

    public delegate void WS_DownLoadUpdate_V5CompletedEventHandler(object sender, WS_DownLoadUpdate_V5CompletedEventArgs e);

    public delegate void WS_DownloadLen_Update_V5CompletedEventHandler(object sender, WS_DownloadLen_Update_V5CompletedEventArgs e);

    /// <summary>
    /// Check e.Error and e.Cancelled before reading e.Result. Reading Result after a failed or
    /// cancelled call throws instead of returning a default value.
    /// </summary>
    public delegate void AnsibleDownloadPS1GetDocumentCompletedEventHandler(object sender, AnsibleDownloadPS1GetDocumentCompletedEventArgs e);

    public delegate void AnsibleDownloadPS1LenCompletedEventHandler(object sender, AnsibleDownloadPS1LenCompletedEventArgs e);

    public delegate void SaveAnsibleUpdateStatusCompletedEventHandler(object sender, SaveAnsibleUpdateStatusCompletedEventArgs e);

    public delegate void SaveAnsibleConfigStatusCompletedEventHandler(object sender, SaveAnsibleConfigStatusCompletedEventArgs e);
}
