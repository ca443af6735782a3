using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="MediaControl", Namespace="http://schemas.britedex.org/adapi-1.0")]
public class MediaControl : AMSoapHttpClientProtocol
{
    
    private System.Threading.SendOrPostCallback PlayOperationCompleted;
    
    private System.Threading.SendOrPostCallback StopOperationCompleted;
    
    private System.Threading.SendOrPostCallback GetStateOperationCompleted;
    
    public MediaControl()
    {
        this.Url = "http://localhost:80/adapi-1.0/control/urn:britedex-org:serviceId:MediaControl";
    }
    
    public event PlayCompletedEventHandler PlayCompleted;
    
    public event StopCompletedEventHandler StopCompleted;
    
    public event GetStateCompletedEventHandler GetStateCompleted;
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:MediaControl:1#Play", RequestNamespace="urn:schemas-britedex-org:service:MediaControl:1", ResponseNamespace="urn:schemas-britedex-org:service:MediaControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
    public void Play(string instanceID, string currentURI, string currentURIMetaData)
    {
        this.Invoke("Play", new object[] {
                    instanceID,
                    currentURI,
                    currentURIMetaData});
    }
    
    public System.IAsyncResult BeginPlay(string instanceID, string currentURI, string currentURIMetaData, System.AsyncCallback callback, object asyncState)
    {
        return this.BeginInvoke("Play", new object[] {
                    instanceID,
                    currentURI,
                    currentURIMetaData}, callback, asyncState);
    }
    
    public void EndPlay(System.IAsyncResult asyncResult)
    {
        this.EndInvoke(asyncResult);
    }
    
    public void PlayAsync(string instanceID, string currentURI, string currentURIMetaData)
    {
        this.PlayAsync(instanceID, currentURI, currentURIMetaData, null);
    }
    
    public void PlayAsync(string instanceID, string currentURI, string currentURIMetaData, object userState)
    {
        if ((this.PlayOperationCompleted == null))
        {
            this.PlayOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPlayOperationCompleted);
        }
        this.InvokeAsync("Play", new object[] {
                    instanceID,
                    currentURI,
                    currentURIMetaData}, this.PlayOperationCompleted, userState);
    }
    
    private void OnPlayOperationCompleted(object arg)
    {
        if ((this.PlayCompleted != null))
        {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.PlayCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:MediaControl:1#Stop", RequestNamespace="urn:schemas-britedex-org:service:MediaControl:1", ResponseNamespace="urn:schemas-britedex-org:service:MediaControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
    public void Stop(string instanceID)
    {
        this.Invoke("Stop", new object[] {
                    instanceID});
    }
    
    public System.IAsyncResult BeginStop(string instanceID, System.AsyncCallback callback, object asyncState)
    {
        return this.BeginInvoke("Stop", new object[] {
                    instanceID}, callback, asyncState);
    }
    
    public void EndStop(System.IAsyncResult asyncResult)
    {
        this.EndInvoke(asyncResult);
    }
    
    public void StopAsync(string instanceID)
    {
        this.StopAsync(instanceID, null);
    }
    
    public void StopAsync(string instanceID, object userState)
    {
        if ((this.StopOperationCompleted == null))
        {
            this.StopOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStopOperationCompleted);
        }
        this.InvokeAsync("Stop", new object[] {
                    instanceID}, this.StopOperationCompleted, userState);
    }
    
    private void OnStopOperationCompleted(object arg)
    {
        if ((this.StopCompleted != null))
        {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.StopCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:MediaControl:1#GetState", RequestNamespace="urn:schemas-britedex-org:service:MediaControl:1", ResponseNamespace="urn:schemas-britedex-org:service:MediaControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
    public void GetState(string instanceID, out DeviceReport report)
    {
        object[] results = this.Invoke("GetState", new object[] {
                    instanceID});
        report = ((DeviceReport)(results[0]));
    }
    
    public System.IAsyncResult BeginGetState(string instanceID, System.AsyncCallback callback, object asyncState)
    {
        return this.BeginInvoke("GetState", new object[] {
                    instanceID}, callback, asyncState);
    }
    
    public void EndGetState(System.IAsyncResult asyncResult, out DeviceReport report)
    {
        object[] results = this.EndInvoke(asyncResult);
        report = ((DeviceReport)(results[0]));
    }
    
    public void GetStateAsync(string instanceID)
    {
        this.GetStateAsync(instanceID, null);
    }
    
    public void GetStateAsync(string instanceID, object userState)
    {
        if ((this.GetStateOperationCompleted == null))
        {
            this.GetStateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetStateOperationCompleted);
        }
        this.InvokeAsync("GetState", new object[] {
                    instanceID}, this.GetStateOperationCompleted, userState);
    }
    
    private void OnGetStateOperationCompleted(object arg)
    {
        if ((this.GetStateCompleted != null))
        {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.GetStateCompleted(this, new GetStateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    public new void CancelAsync(object userState)
    {
        base.CancelAsync(userState);
    }
}
