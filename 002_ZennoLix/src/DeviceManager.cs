using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

// ADAPI 1.0 DeviceManager service, written in the style of the generated proxies beside it
// (SessionSoap.cs, ContentManager.cs): RPC/literal at
// /adapi-1.0/control/urn:britedex-org:serviceId:DeviceManager, SOAPAction
// "urn:schemas-britedex-org:service:DeviceManager:1#<operation>", parameters unqualified.
// Added for the player jobs of PlayerManager (configure, password, upgrade), which the other
// three services do not cover:
//   GetSettings()                    -> <settings><setting><name/><value/></setting>...</settings>
//                                       the player's settings (the LAN mode names: nickname,
//                                       timezone, tzcode, video_format, dhcp, ..., and "version",
//                                       the firmware version);
//   SetSettings(settings)            -> stores the given settings; "admin_passwd" sets the login
//                                       password;
//   Reboot()                         -> the player restarts;
//   Upgrade(resourceURI)             -> installs the firmware package uploaded before through
//                                       ContentManager.CreateObject + PUT (file:///user-data/...),
//                                       then restarts.
// Like ContentManager it runs on the session cookie of Session.Login.

namespace ZennoLix.FenraRia.DeviceControlDriver
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.britedex.org/adapi-1.0")]
    public class SettingInfo
    {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string name;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string value;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DeviceManager", Namespace="http://schemas.britedex.org/adapi-1.0")]
    public class DeviceManager : AMSoapHttpClientProtocol
    {
        
        public DeviceManager()
        {
            this.Url = "http://localhost:80/adapi-1.0/control/urn:britedex-org:serviceId:DeviceManager";
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:DeviceManager:1#GetSettings", RequestNamespace="urn:schemas-britedex-org:service:DeviceManager:1", ResponseNamespace="urn:schemas-britedex-org:service:DeviceManager:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        [return: System.Xml.Serialization.XmlArrayAttribute("settings")]
        [return: System.Xml.Serialization.XmlArrayItemAttribute("setting", Namespace="", IsNullable=false)]
        public SettingInfo[] GetSettings()
        {
            object[] results = this.Invoke("GetSettings", new object[0]);
            return ((SettingInfo[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:DeviceManager:1#SetSettings", RequestNamespace="urn:schemas-britedex-org:service:DeviceManager:1", ResponseNamespace="urn:schemas-britedex-org:service:DeviceManager:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        public void SetSettings([System.Xml.Serialization.XmlArrayItemAttribute("setting", Namespace="", IsNullable=false)] SettingInfo[] settings)
        {
            this.Invoke("SetSettings", new object[] {
                        settings});
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:DeviceManager:1#Reboot", RequestNamespace="urn:schemas-britedex-org:service:DeviceManager:1", ResponseNamespace="urn:schemas-britedex-org:service:DeviceManager:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        public void Reboot()
        {
            this.Invoke("Reboot", new object[0]);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:schemas-britedex-org:service:DeviceManager:1#Upgrade", RequestNamespace="urn:schemas-britedex-org:service:DeviceManager:1", ResponseNamespace="urn:schemas-britedex-org:service:DeviceManager:1", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        public void Upgrade(string resourceURI)
        {
            this.Invoke("Upgrade", new object[] {
                        resourceURI});
        }
    }
}
