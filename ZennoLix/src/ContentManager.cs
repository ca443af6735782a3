using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

#region ======== CMP ========

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
public delegate void RemoveResourceCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
public delegate void LoginCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
public delegate void PlayCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
public delegate void GetStateCompletedEventHandler(object sender, GetStateCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
public delegate void FindObjectCompletedEventHandler(object sender, FindObjectCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
public delegate void CreateObjectCompletedEventHandler(object sender, CreateObjectCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
public delegate void LogoutCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
public delegate void StopCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.britedex.org/adapi-1.0")]
public enum FindFilterType
{
    
    /// <remarks/>
    ID,
    
    /// <remarks/>
    URI,
    
    /// <remarks/>
    PROTOCOL,
    
    /// <remarks/>
    HOST,
    
    /// <remarks/>
    TYPE,
    
    /// <remarks/>
    STATE,
    
    /// <remarks/>
    IS,
    
    /// <remarks/>
    AFTER,
    
    /// <remarks/>
    BEFORE,
    
    /// <remarks/>
    METADATA,
    
    /// <remarks/>
    NOT,
    
    /// <remarks/>
    AND,
    
    /// <remarks/>
    OR,
    
    /// <remarks/>
    CONTINUE,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.britedex.org/adapi-1.0")]
public enum ObjectState
{
    
    /// <remarks/>
    TRANSFER,
    
    /// <remarks/>
    STREAMING,
    
    /// <remarks/>
    CHECKSUM,
    
    /// <remarks/>
    CHECKSUM_ERROR,
    
    /// <remarks/>
    COMPLETE,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.britedex.org/adapi-1.0")]
public enum DigestAlgorithm
{
    
    /// <remarks/>
    NONE,
    
    /// <remarks/>
    MD5,
    
    /// <remarks/>
    SHA1,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.britedex.org/adapi-1.0")]
public enum PlayInstanceState
{
    
    /// <remarks/>
    STOPPED,
    
    /// <remarks/>
    ERROR_STOPPED,
    
    /// <remarks/>
    TRANSITIONING,
    
    /// <remarks/>
    PLAYING,
    
    /// <remarks/>
    PAUSED_PLAYBACK,
}

#endregion


[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.britedex.org/adapi-1.0")]
public class DeviceReport
{
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("player", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public PlayerReport[] player;
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.britedex.org/adapi-1.0")]
public class PlayerReport
{
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ContentDirectoryReport contentDirectory;
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.britedex.org/adapi-1.0")]
public class ContentDirectoryReport
{
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("objectInfo", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ObjectInfo[] objectInfo;
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.britedex.org/adapi-1.0")]
public class ObjectInfo
{
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string id;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string resourceURI;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ulong transferLength;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string lastModified;
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class GetStateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    
    private object[] results;
    
    internal GetStateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }
    
    public DeviceReport report
    {
        get
        {
            this.RaiseExceptionIfNecessary();
            return ((DeviceReport)(this.results[0]));
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class FindObjectCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    
    private object[] results;
    
    internal FindObjectCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }
    
    public DeviceReport Result
    {
        get
        {
            this.RaiseExceptionIfNecessary();
            return ((DeviceReport)(this.results[0]));
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class CreateObjectCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    
    private object[] results;
    
    internal CreateObjectCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState)
    {
        this.results = results;
    }
    
    public string uploadURI
    {
        get
        {
            this.RaiseExceptionIfNecessary();
            return ((string)(this.results[0]));
        }
    }
}

namespace ZennoLix.FenraRia.DeviceControlDriver
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.britedex.org/adapi-1.0")]
    public class ObjectFilter
    {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public FindFilterType type;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string value;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ContentManager", Namespace="http://schemas.britedex.org/adapi-1.0")]
    public class ContentManager : AMSoapHttpClientProtocol
    {
        
        public ContentManager()
        {
            this.Url = "http://localhost:80/adapi-1.0/control/urn:britedex-org:serviceId:ContentManager";
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:ContentManager:1#FindObject", RequestNamespace="urn:schemas-britedex-org:service:ContentManager:1", ResponseNamespace="urn:schemas-britedex-org:service:ContentManager:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        [return: System.Xml.Serialization.XmlElementAttribute("report")]
        public DeviceReport FindObject([System.Xml.Serialization.XmlArrayItemAttribute("filter", Namespace="", IsNullable=false)] ObjectFilter[] filter, int maxCount, [System.Xml.Serialization.XmlArrayItemAttribute("filter", Namespace="", IsNullable=false)] out ObjectFilter[] continueFilter)
        {
            object[] results = this.Invoke("FindObject", new object[] {
                        filter,
                        maxCount});
            continueFilter = ((ObjectFilter[])(results[1]));
            return ((DeviceReport)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:ContentManager:1#CreateObject", RequestNamespace="urn:schemas-britedex-org:service:ContentManager:1", ResponseNamespace="urn:schemas-britedex-org:service:ContentManager:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        public void CreateObject(string resourceURI, string contentType, ulong transferLength, System.DateTime lastModified, string digest, string metadata, DigestAlgorithm digestAlgorithm, ulong pullPacketSize, string multicastAddress, out string uploadURI)
        {
            object[] results = this.Invoke("CreateObject", new object[] {
                        resourceURI,
                        contentType,
                        transferLength,
                        lastModified,
                        digest,
                        metadata,
                        digestAlgorithm,
                        pullPacketSize,
                        multicastAddress});
            uploadURI = ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:ContentManager:1#RemoveResource", RequestNamespace="urn:schemas-britedex-org:service:ContentManager:1", ResponseNamespace="urn:schemas-britedex-org:service:ContentManager:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        public void RemoveResource(string resourceURI)
        {
            this.Invoke("RemoveResource", new object[] {
                        resourceURI});
        }
    }
}
