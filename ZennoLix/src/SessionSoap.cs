using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System;
using System.ComponentModel;
using System.Net;

[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name = "AMSoapHttpClientProtocol", Namespace = "http://schemas.britedex.org/adapi-1.0")]
public class AMSoapHttpClientProtocol : System.Web.Services.Protocols.SoapHttpClientProtocol
{
    protected override WebRequest GetWebRequest(Uri uri)
    {
        var webRequest = (System.Net.HttpWebRequest)base.GetWebRequest(uri);

        webRequest.Proxy = null;        // Workaround for using Microsoft Fiddler as HTTP proxy server.
        webRequest.KeepAlive = false;   // Workaround for device SOAP server.
        webRequest.ProtocolVersion = System.Net.HttpVersion.Version10; // Workaround for Device SOAP server.
        return webRequest;
    }
    public bool IsCustomSoapHttpClientProtocol()
    {
        return true;
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="Session", Namespace="http://schemas.britedex.org/adapi-1.0")]
public class Session : AMSoapHttpClientProtocol
{
    
    private System.Threading.SendOrPostCallback LoginOperationCompleted;
    
    private System.Threading.SendOrPostCallback LogoutOperationCompleted;
    
    public Session()
    {
        this.Url = "http://localhost:80/adapi-1.0/control/urn:britedex-org:serviceId:Session";
    }
    
    public event LoginCompletedEventHandler LoginCompleted;
    
    public event LogoutCompletedEventHandler LogoutCompleted;
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:Session:1#Login", RequestNamespace="urn:schemas-britedex-org:service:Session:1", ResponseNamespace="urn:schemas-britedex-org:service:Session:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
    public void Login()
    {
        this.Invoke("Login", new object[0]);
    }
    
    public System.IAsyncResult BeginLogin(System.AsyncCallback callback, object asyncState)
    {
        return this.BeginInvoke("Login", new object[0], callback, asyncState);
    }
    
    public void EndLogin(System.IAsyncResult asyncResult)
    {
        this.EndInvoke(asyncResult);
    }
    
    public void LoginAsync()
    {
        this.LoginAsync(null);
    }
    
    public void LoginAsync(object userState)
    {
        if ((this.LoginOperationCompleted == null))
        {
            this.LoginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoginOperationCompleted);
        }
        this.InvokeAsync("Login", new object[0], this.LoginOperationCompleted, userState);
    }
    
    private void OnLoginOperationCompleted(object arg)
    {
        if ((this.LoginCompleted != null))
        {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.LoginCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:Session:1#Logout", RequestNamespace="urn:schemas-britedex-org:service:Session:1", ResponseNamespace="urn:schemas-britedex-org:service:Session:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
    public void Logout()
    {
        this.Invoke("Logout", new object[0]);
    }
    
    public System.IAsyncResult BeginLogout(System.AsyncCallback callback, object asyncState)
    {
        return this.BeginInvoke("Logout", new object[0], callback, asyncState);
    }
    
    public void EndLogout(System.IAsyncResult asyncResult)
    {
        this.EndInvoke(asyncResult);
    }
    
    public void LogoutAsync()
    {
        this.LogoutAsync(null);
    }
    
    public void LogoutAsync(object userState)
    {
        if ((this.LogoutOperationCompleted == null))
        {
            this.LogoutOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLogoutOperationCompleted);
        }
        this.InvokeAsync("Logout", new object[0], this.LogoutOperationCompleted, userState);
    }
    
    private void OnLogoutOperationCompleted(object arg)
    {
        if ((this.LogoutCompleted != null))
        {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.LogoutCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    public new void CancelAsync(object userState)
    {
        base.CancelAsync(userState);
    }
}
