/*
 * Wraps a SOAP console service for the client: each public method on POPAgentConsoleWS packs its
 * arguments into an object array, passes it to the inherited Invoke, and casts the first element
 * of the returned array to an int, string or byte[] result. Every operation takes key first. The
 * others either check for or fetch a session, report an action's status, upload a log, fetch an
 * int and then a byte[] for the same argument set, or save an int status. Next to the proxy, each
 * delegate is paired with an AsyncCompletedEventArgs subclass. Each of those subclasses exposes
 * element zero of a result array through a Result property that throws first if the call failed or
 * was cancelled.
 */
namespace POPClient.POPConsoleWS {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Proxy of the console web service POPAgentConsoleWS.asmx (SOAP document/literal): the synchronous
    /// operations the service calls.
    /// </summary>
    [WebServiceBinding(Name = "POPAgentConsoleWSSoap", Namespace = "http://tempuri.org/")]
    public partial class POPAgentConsoleWS : SoapHttpClientProtocol {

        /// <summary>
        /// The first argument becomes the SOAPAction header. Literal use with Wrapped style sends a
        /// request element named after the operation, holding one child element per parameter. Each
        /// child is named exactly as the parameter here, so renaming key, IDRS, servername or
        /// version changes the XML the service receives.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/WS_CheckAction_V6", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int WS_CheckAction_V6(string key, string IDRS, string servername, string version) {
            // Invoke finds this method by the name string and matches the array to its parameters
            // by position, so values must appear in declared order. A SOAP fault from the service
            // surfaces from this call as a SoapException.
            object[] results = this.Invoke("WS_CheckAction_V6", new object[] { key, IDRS, servername, version });
            // Element zero of the returned array holds the operation's return value, unboxed here
            // to int.
            return ((int)(results[0]));
        }

        /// <summary>
        /// The argument order differs from WS_CheckAction_V6: servername comes before IDRS here. A
        /// caller passing both positionally must swap them between the two calls.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/WS_GetSession_V6", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string WS_GetSession_V6(string key, string servername, string IDRS) {
            // The array follows this method's own signature, so IDRS goes last here rather than
            // second.
            object[] results = this.Invoke("WS_GetSession_V6", new object[] { key, servername, IDRS });
            // Casting a null object to string yields null instead of throwing, so a caller can
            // receive a null session string and must test for it.
            return ((string)(results[0]));
        }

        /// <summary>
        /// status is a string here, while SaveAnsibleUpdateStatus and SaveAnsibleConfigStatus send
        /// an int status; each is written as its declared XML type.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/WS_ResponseAction_V5", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int WS_ResponseAction_V5(string key, string servername, string session, string status, string message) {
            // servername precedes session in this call, whereas WS_UploadLog_V5 and the download
            // operations put session before servername.
            object[] results = this.Invoke("WS_ResponseAction_V5", new object[] { key, servername, session, status, message });
            return ((int)(results[0]));
        }

        /// <summary>
        /// The XmlElement attribute on log makes the serializer write the bytes as base64 text
        /// inside the log element. The payload grows by about a third: a 3,000-byte log goes out as
        /// 4,000 characters.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/WS_UploadLog_V5", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int WS_UploadLog_V5(string key, string session, string servername, string filename, [XmlElement(DataType = "base64Binary")] byte[] log) {
            // filename and log travel as separate sibling elements, so the service receives the
            // name and the content side by side in one request.
            object[] results = this.Invoke("WS_UploadLog_V5", new object[] { key, session, servername, filename, log });
            return ((int)(results[0]));
        }

        /// <summary>
        /// Takes the same four arguments in the same order as WS_DownLoadScript_V5. One argument
        /// set therefore serves both the int request and the byte request for a file.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/WS_DownloadLen_DownInst_V5", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int WS_DownloadLen_DownInst_V5(string key, string session, string servername, string filename) {
            object[] results = this.Invoke("WS_DownloadLen_DownInst_V5", new object[] { key, session, servername, filename });
            // Unboxes element zero; a value that is not a boxed int raises InvalidCastException
            // here.
            return ((int)(results[0]));
        }

        /// <summary>
        /// The return attribute makes the serializer read the response element as base64 text and
        /// decode it into bytes before Invoke hands back the array.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/WS_DownLoadScript_V5", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement(DataType = "base64Binary")]
        public byte[] WS_DownLoadScript_V5(string key, string session, string servername, string filename) {
            object[] results = this.Invoke("WS_DownLoadScript_V5", new object[] { key, session, servername, filename });
            // A reference cast to byte[] lets a null element pass through as null, unlike the int
            // unboxing, so callers check for null before using the bytes.
            return ((byte[])(results[0]));
        }

        /// <summary>
        /// Sends only key, with no session, server name or file name, unlike the script download
        /// pair above.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/WS_DownloadLen_Update_V5", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int WS_DownloadLen_Update_V5(string key) {
            object[] results = this.Invoke("WS_DownloadLen_Update_V5", new object[] { key });
            return ((int)(results[0]));
        }

        /// <summary>
        /// Matches WS_DownloadLen_Update_V5 argument for argument, since both send only key. That
        /// method returns an int, while this one returns the decoded bytes.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/WS_DownLoadUpdate_V5", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement(DataType = "base64Binary")]
        public byte[] WS_DownLoadUpdate_V5(string key) {
            object[] results = this.Invoke("WS_DownLoadUpdate_V5", new object[] { key });
            return ((byte[])(results[0]));
        }

        /// <summary>
        /// Unlike the _V5 downloads, this pair sends no servername, just key, session and filename
        /// in that order.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/AnsibleDownloadPS1Len", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int AnsibleDownloadPS1Len(string key, string session, string filename) {
            object[] results = this.Invoke("AnsibleDownloadPS1Len", new object[] { key, session, filename });
            return ((int)(results[0]));
        }

        /// <summary>
        /// Uses the identical three-argument list as AnsibleDownloadPS1Len, so the same values go
        /// to both; the base64 response is decoded into the returned array.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/AnsibleDownloadPS1GetDocument", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement(DataType = "base64Binary")]
        public byte[] AnsibleDownloadPS1GetDocument(string key, string session, string filename) {
            object[] results = this.Invoke("AnsibleDownloadPS1GetDocument", new object[] { key, session, filename });
            return ((byte[])(results[0]));
        }

        /// <summary>
        /// status is an int and is serialized as xs:int. IDRS comes before servername, the same
        /// order as in WS_CheckAction_V6.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/SaveAnsibleUpdateStatus", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int SaveAnsibleUpdateStatus(string key, string IDRS, string servername, int status) {
            object[] results = this.Invoke("SaveAnsibleUpdateStatus", new object[] { key, IDRS, servername, status });
            return ((int)(results[0]));
        }

        /// <summary>
        /// This has the same shape as SaveAnsibleUpdateStatus and differs only in operation name
        /// and SOAPAction. Calling one in place of the other compiles and sends the status to the
        /// wrong operation.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/SaveAnsibleConfigStatus", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int SaveAnsibleConfigStatus(string key, string IDRS, string servername, int status) {
            object[] results = this.Invoke("SaveAnsibleConfigStatus", new object[] { key, IDRS, servername, status });
            return ((int)(results[0]));
        }
    }

    /// <summary>
    /// Handler shape for completion of WS_POPConsoleIDRS: sender is the raising object, and e
    /// carries the string result and any error.
    /// </summary>
    public delegate void WS_POPConsoleIDRSCompletedEventHandler(object sender, WS_POPConsoleIDRSCompletedEventArgs e);

    public delegate void WS_POPConsoleVersionCompletedEventHandler(object sender, WS_POPConsoleVersionCompletedEventArgs e);

    /// <summary>
    /// The V5 and V6 variants of CheckAction and GetSession each get their own delegate type, so a
    /// handler built for one version cannot be attached where the other is expected.
    /// </summary>
    public delegate void WS_CheckAction_V5CompletedEventHandler(object sender, WS_CheckAction_V5CompletedEventArgs e);

    public delegate void WS_CheckAction_V6CompletedEventHandler(object sender, WS_CheckAction_V6CompletedEventArgs e);

    public delegate void WS_GetSession_V5CompletedEventHandler(object sender, WS_GetSession_V5CompletedEventArgs e);

    public delegate void WS_GetSession_V6CompletedEventHandler(object sender, WS_GetSession_V6CompletedEventArgs e);

    public delegate void WS_ResponseAction_V5CompletedEventHandler(object sender, WS_ResponseAction_V5CompletedEventArgs e);

    public delegate void WS_ResponseActionSnapshot_V5CompletedEventHandler(object sender, WS_ResponseActionSnapshot_V5CompletedEventArgs e);

    /// <summary>
    /// Each delegate fixes which args class its handler receives, and with it whether Result is
    /// typed byte[], int or string.
    /// </summary>
    public delegate void WS_DownLoadScript_V5CompletedEventHandler(object sender, WS_DownLoadScript_V5CompletedEventArgs e);

    public delegate void WS_UploadLog_V5CompletedEventHandler(object sender, WS_UploadLog_V5CompletedEventArgs e);

    public delegate void WS_CheckActionAgent_V5CompletedEventHandler(object sender, WS_CheckActionAgent_V5CompletedEventArgs e);

    public delegate void WS_DownloadLen_DownInst_V5CompletedEventHandler(object sender, WS_DownloadLen_DownInst_V5CompletedEventArgs e);

    public delegate void WS_DownLoadUpdateAgent_V5CompletedEventHandler(object sender, WS_DownLoadUpdateAgent_V5CompletedEventArgs e);

    public delegate void WS_DownloadLen_UpdateAgent_V5CompletedEventHandler(object sender, WS_DownloadLen_UpdateAgent_V5CompletedEventArgs e);

    public delegate void WS_DownLoadUpdate_V5CompletedEventHandler(object sender, WS_DownLoadUpdate_V5CompletedEventArgs e);

    public delegate void WS_DownloadLen_Update_V5CompletedEventHandler(object sender, WS_DownloadLen_Update_V5CompletedEventArgs e);

    /// <summary>
    /// The two Ansible download delegates mirror the _V5 pairs: one delivers an int result, the
    /// other the decoded byte array.
    /// </summary>
    public delegate void AnsibleDownloadPS1GetDocumentCompletedEventHandler(object sender, AnsibleDownloadPS1GetDocumentCompletedEventArgs e);

    public delegate void AnsibleDownloadPS1LenCompletedEventHandler(object sender, AnsibleDownloadPS1LenCompletedEventArgs e);

    /// <summary>
    /// Status-saving completions deliver an int result through args of the same name.
    /// </summary>
    public delegate void SaveAnsibleUpdateStatusCompletedEventHandler(object sender, SaveAnsibleUpdateStatusCompletedEventArgs e);

    public delegate void SaveAnsibleConfigStatusCompletedEventHandler(object sender, SaveAnsibleConfigStatusCompletedEventArgs e);

    public partial class WS_POPConsoleIDRSCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        /// <summary>
        /// Holds the result array from the finished call; only element zero is read by this class.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Internal, so only code in the same assembly builds these. exception, cancelled and
        /// userState go to the base class, which exposes them as Error, Cancelled and UserState.
        /// </summary>
        internal WS_POPConsoleIDRSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                // RaiseExceptionIfNecessary throws a TargetInvocationException wrapping Error when
                // the call failed, and otherwise InvalidOperationException when it was cancelled.
                // Result therefore never reads a failed call's array.
                this.RaiseExceptionIfNecessary();
                // A null element yields a null string rather than an exception.
                return ((string)(this.results[0]));
            }
        }
    }

    public partial class WS_POPConsoleVersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        /// <summary>
        /// Same layout as the other args classes: the array is stored untouched, and Result reads
        /// its first slot.
        /// </summary>
        private object[] results;

        internal WS_POPConsoleVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The error check runs before the cast, so a failed call reports its exception,
                // not a cast or index error.
                return ((string)(this.results[0]));
            }
        }
    }

    public partial class WS_CheckAction_V5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_CheckAction_V5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // An int result unboxes here; reading it on a success whose element is not a boxed
                // int throws InvalidCastException.
                return ((int)(this.results[0]));
            }
        }
    }

    public partial class WS_CheckAction_V6CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_CheckAction_V6CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Carries the int returned by a completed WS_CheckAction_V6, the operation whose
                // synchronous form is on the proxy above.
                return ((int)(this.results[0]));
            }
        }
    }

    public partial class WS_GetSession_V5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_GetSession_V5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The V5 session result, a string that may be null after a successful call.
                return ((string)(this.results[0]));
            }
        }
    }

    public partial class WS_GetSession_V6CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_GetSession_V6CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Like the proxy's WS_GetSession_V6, the string returned can be null, and the
                // caller has to check.
                return ((string)(this.results[0]));
            }
        }
    }

    public partial class WS_ResponseAction_V5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_ResponseAction_V5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The int reply to a status report, readable only after the error and cancellation
                // checks pass.
                return ((int)(this.results[0]));
            }
        }
    }

    public partial class WS_ResponseActionSnapshot_V5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_ResponseActionSnapshot_V5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // A separate args type for the Snapshot variant, whose Result is also read as an
                // int.
                return ((int)(this.results[0]));
            }
        }
    }

    public partial class WS_DownLoadScript_V5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_DownLoadScript_V5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public byte[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Hands back the decoded script bytes as received; a null slot gives null.
                return ((byte[])(this.results[0]));
            }
        }
    }

    public partial class WS_UploadLog_V5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_UploadLog_V5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The int the service returned for an uploaded log.
                return ((int)(this.results[0]));
            }
        }
    }

    public partial class WS_CheckActionAgent_V5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_CheckActionAgent_V5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Reads the int result of an agent-side action check.
                return ((int)(this.results[0]));
            }
        }
    }

    public partial class WS_DownloadLen_DownInst_V5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_DownloadLen_DownInst_V5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The int result from the same four-argument set that WS_DownLoadScript_V5 uses.
                return ((int)(this.results[0]));
            }
        }
    }

    public partial class WS_DownLoadUpdateAgent_V5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_DownLoadUpdateAgent_V5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public byte[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The byte array for the agent update; unlike the int results, a null slot gives
                // null here instead of throwing.
                return ((byte[])(this.results[0]));
            }
        }
    }

    public partial class WS_DownloadLen_UpdateAgent_V5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_DownloadLen_UpdateAgent_V5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The int counterpart of WS_DownLoadUpdateAgent_V5's byte result.
                return ((int)(this.results[0]));
            }
        }
    }

    public partial class WS_DownLoadUpdate_V5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_DownLoadUpdate_V5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public byte[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Bytes from WS_DownLoadUpdate_V5, already base64-decoded by the serializer before
                // this array was built.
                return ((byte[])(this.results[0]));
            }
        }
    }

    public partial class WS_DownloadLen_Update_V5CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal WS_DownloadLen_Update_V5CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The int from WS_DownloadLen_Update_V5, whose request carried only key.
                return ((int)(this.results[0]));
            }
        }
    }

    public partial class AnsibleDownloadPS1GetDocumentCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal AnsibleDownloadPS1GetDocumentCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public byte[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The decoded bytes from AnsibleDownloadPS1GetDocument; callers should check for
                // null before writing them anywhere.
                return ((byte[])(this.results[0]));
            }
        }
    }

    public partial class AnsibleDownloadPS1LenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal AnsibleDownloadPS1LenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The int from AnsibleDownloadPS1Len, which sends the same key, session and
                // filename as the document request.
                return ((int)(this.results[0]));
            }
        }
    }

    public partial class SaveAnsibleUpdateStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal SaveAnsibleUpdateStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The int the service answered after receiving an update status.
                return ((int)(this.results[0]));
            }
        }
    }

    public partial class SaveAnsibleConfigStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal SaveAnsibleConfigStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The int reply to SaveAnsibleConfigStatus. As in every args class here, it is
                // reachable only once RaiseExceptionIfNecessary has passed.
                return ((int)(this.results[0]));
            }
        }
    }
}
