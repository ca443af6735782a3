using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

[WebServiceBindingAttribute(Name = "AMSoapHttpClientProtocol", Namespace="http://schemas.britedex.org/adapi-1.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class AMSoapHttpClientProtocol: SoapHttpClientProtocol
{
    protected override
            System.Net.WebRequest GetWebRequest(Uri uri)
    {
        System.Net.HttpWebRequest req = 
            (System.Net.HttpWebRequest) base.GetWebRequest(uri);

        req.Proxy = null;
        req.KeepAlive = false;
        req.ProtocolVersion = System.Net.HttpVersion.Version10;
        
        return req;
    }
    public bool IsCustomSoapHttpClientProtocol()
    {
        return true;
    }
}
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="Session", Namespace="http://schemas.britedex.org/adapi-1.0")]
public partial class Session : AMSoapHttpClientProtocol {
    
    private System.Threading.SendOrPostCallback LoginOperationCompleted;
    
    private System.Threading.SendOrPostCallback LogoutOperationCompleted;
    
    /// <remarks/>
    public Session() {
        this.Url = "http://localhost:80/adapi-1.0/control/urn:britedex-org:serviceId:Session";
    }
    
    /// <remarks/>
    public event LoginCompletedEventHandler LoginCompleted;
    
    /// <remarks/>
    public event LogoutCompletedEventHandler LogoutCompleted;

    /// <remarks/>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:Session:1#Login", RequestNamespace="urn:schemas-britedex-org:service:Session:1", ResponseNamespace="urn:schemas-britedex-org:service:Session:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
    public void Login() {
        this.Invoke("Login", new object[0]);
    }
    
    /// <remarks/>
    public System.IAsyncResult BeginLogin(System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("Login", new object[0], callback, asyncState);
    }
    
    /// <remarks/>
    public void EndLogin(System.IAsyncResult asyncResult) {
        this.EndInvoke(asyncResult);
    }
    
    /// <remarks/>
    public void LoginAsync() {
        this.LoginAsync(null);
    }
    
    /// <remarks/>
    public void LoginAsync(object userState) {
        if ((this.LoginOperationCompleted == null)) {
            this.LoginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoginOperationCompleted);
        }
        this.InvokeAsync("Login", new object[0], this.LoginOperationCompleted, userState);
    }
    
    private void OnLoginOperationCompleted(object arg) {
        if ((this.LoginCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.LoginCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:Session:1#Logout", RequestNamespace="urn:schemas-britedex-org:service:Session:1", ResponseNamespace="urn:schemas-britedex-org:service:Session:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
    public void Logout() {
        this.Invoke("Logout", new object[0]);
    }
    
    /// <remarks/>
    public System.IAsyncResult BeginLogout(System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("Logout", new object[0], callback, asyncState);
    }
    
    /// <remarks/>
    public void EndLogout(System.IAsyncResult asyncResult) {
        this.EndInvoke(asyncResult);
    }
    
    /// <remarks/>
    public void LogoutAsync() {
        this.LogoutAsync(null);
    }
    
    /// <remarks/>
    public void LogoutAsync(object userState) {
        if ((this.LogoutOperationCompleted == null)) {
            this.LogoutOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLogoutOperationCompleted);
        }
        this.InvokeAsync("Logout", new object[0], this.LogoutOperationCompleted, userState);
    }
    
    private void OnLogoutOperationCompleted(object arg) {
        if ((this.LogoutCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.LogoutCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
    public new void CancelAsync(object userState) {
        base.CancelAsync(userState);
    }
}
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="MediaControl", Namespace="http://schemas.britedex.org/adapi-1.0")]
public partial class MediaControl : AMSoapHttpClientProtocol {
    
    private System.Threading.SendOrPostCallback PlayOperationCompleted;
    
    private System.Threading.SendOrPostCallback StopOperationCompleted;
    
    private System.Threading.SendOrPostCallback GetStateOperationCompleted;
    
    /// <remarks/>
    public MediaControl() {
        this.Url = "http://localhost:80/adapi-1.0/control/urn:britedex-org:serviceId:MediaControl";
    }
    
    /// <remarks/>
    public event PlayCompletedEventHandler PlayCompleted;
    
    /// <remarks/>
    public event StopCompletedEventHandler StopCompleted;
    
    /// <remarks/>
    public event GetStateCompletedEventHandler GetStateCompleted;
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:MediaControl:1#Play", RequestNamespace="urn:schemas-britedex-org:service:MediaControl:1", ResponseNamespace="urn:schemas-britedex-org:service:MediaControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
    public void Play(string instanceID, string currentURI, string currentURIMetaData) {
        this.Invoke("Play", new object[] {
                    instanceID,
                    currentURI,
                    currentURIMetaData});
    }
    
    /// <remarks/>
    public System.IAsyncResult BeginPlay(string instanceID, string currentURI, string currentURIMetaData, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("Play", new object[] {
                    instanceID,
                    currentURI,
                    currentURIMetaData}, callback, asyncState);
    }
    
    /// <remarks/>
    public void EndPlay(System.IAsyncResult asyncResult) {
        this.EndInvoke(asyncResult);
    }
    
    /// <remarks/>
    public void PlayAsync(string instanceID, string currentURI, string currentURIMetaData) {
        this.PlayAsync(instanceID, currentURI, currentURIMetaData, null);
    }
    
    /// <remarks/>
    public void PlayAsync(string instanceID, string currentURI, string currentURIMetaData, object userState) {
        if ((this.PlayOperationCompleted == null)) {
            this.PlayOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPlayOperationCompleted);
        }
        this.InvokeAsync("Play", new object[] {
                    instanceID,
                    currentURI,
                    currentURIMetaData}, this.PlayOperationCompleted, userState);
    }
    
    private void OnPlayOperationCompleted(object arg) {
        if ((this.PlayCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.PlayCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:MediaControl:1#Stop", RequestNamespace="urn:schemas-britedex-org:service:MediaControl:1", ResponseNamespace="urn:schemas-britedex-org:service:MediaControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
    public void Stop(string instanceID) {
        this.Invoke("Stop", new object[] {
                    instanceID});
    }
    
    /// <remarks/>
    public System.IAsyncResult BeginStop(string instanceID, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("Stop", new object[] {
                    instanceID}, callback, asyncState);
    }
    
    /// <remarks/>
    public void EndStop(System.IAsyncResult asyncResult) {
        this.EndInvoke(asyncResult);
    }
    
    /// <remarks/>
    public void StopAsync(string instanceID) {
        this.StopAsync(instanceID, null);
    }
    
    /// <remarks/>
    public void StopAsync(string instanceID, object userState) {
        if ((this.StopOperationCompleted == null)) {
            this.StopOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStopOperationCompleted);
        }
        this.InvokeAsync("Stop", new object[] {
                    instanceID}, this.StopOperationCompleted, userState);
    }
    
    private void OnStopOperationCompleted(object arg) {
        if ((this.StopCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.StopCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:MediaControl:1#GetState", RequestNamespace="urn:schemas-britedex-org:service:MediaControl:1", ResponseNamespace="urn:schemas-britedex-org:service:MediaControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
    public void GetState(string instanceID, out DeviceReport report) {
        object[] results = this.Invoke("GetState", new object[] {
                    instanceID});
        report = ((DeviceReport)(results[0]));
    }
    
    /// <remarks/>
    public System.IAsyncResult BeginGetState(string instanceID, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("GetState", new object[] {
                    instanceID}, callback, asyncState);
    }
    
    /// <remarks/>
    public void EndGetState(System.IAsyncResult asyncResult, out DeviceReport report) {
        object[] results = this.EndInvoke(asyncResult);
        report = ((DeviceReport)(results[0]));
    }
    
    /// <remarks/>
    public void GetStateAsync(string instanceID) {
        this.GetStateAsync(instanceID, null);
    }
    
    /// <remarks/>
    public void GetStateAsync(string instanceID, object userState) {
        if ((this.GetStateOperationCompleted == null)) {
            this.GetStateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetStateOperationCompleted);
        }
        this.InvokeAsync("GetState", new object[] {
                    instanceID}, this.GetStateOperationCompleted, userState);
    }
    
    private void OnGetStateOperationCompleted(object arg) {
        if ((this.GetStateCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.GetStateCompleted(this, new GetStateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
    public new void CancelAsync(object userState) {
        base.CancelAsync(userState);
    }
}
