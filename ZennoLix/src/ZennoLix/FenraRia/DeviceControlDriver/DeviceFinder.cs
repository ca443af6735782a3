/*
 * Identifies a media player from its UPnP description document and builds the matching
 * DeviceControl for it. FindByHost tries two description paths on a host. FindByUPnPDescUri first
 * uses PingDevice to check that the document answers, then reads the UDN, friendly name and model
 * name. It picks the device class from the UDN and fills its Information before calling
 * FetchInformation. Parse failures and unrecognised devices yield null.
 */
using System;
using System.Linq;
using System.Xml;

using ZennoLix.Panda;
using ZennoLix.Device;
using System.Net;

namespace ZennoLix.FenraRia.DeviceControlDriver {
	public class DeviceFinder {
		public static DeviceControl FindByUPnPDescUri(Uri DescUri) {
			if (!PingDevice(DescUri)) {
				return null;
			}
			DeviceType DevType = DeviceType.Unknown;
			string MAC = "";
			string sFriendlyName = "";
			string ModelName = "";
			Guid sUUID = Guid.Empty;
			string hmp_UUID_KEY = "EF8BDBCD-5FD2-457B-02";
			string nmp_UUID_KEY = "EF8BDBCD-5FD2-457B-01";
			string xmp_UUID_KEY = "F1835D9F-BE8F-4054-9E6C"; //"F1835D9F-BE8F-4054-9E6C-643B4E484310"
			try {
				string UDN = "";
				XmlDocument Xml = new XmlDocument();
				// With no resolver, loading the document does not fetch external DTDs or entities.
				Xml.XmlResolver = null;
				Xml.Load(DescUri.OriginalString);
				XmlNamespaceManager xsm = new XmlNamespaceManager(Xml.NameTable);
				xsm.AddNamespace("urn", "urn:schemas-upnp-org:device-1-0");
				UDN = Xml.SelectSingleNode("//urn:device/urn:UDN", xsm).InnerText;
				
				// The UDN is matched against the three keys in this order. A UDN matching none
				// gives Unknown, and no device is built for it.
				if (UDN.ToUpperInvariant().Contains(nmp_UUID_KEY)) {
					DevType = DeviceType.NMP;
				} else if (UDN.ToUpperInvariant().Contains(hmp_UUID_KEY)) {
					DevType = DeviceType.HMP;
				} else if (UDN.ToUpperInvariant().Contains(xmp_UUID_KEY)) {
					DevType = DeviceType.XMP;
				} else {
					DevType = DeviceType.Unknown;
				}
				// The GUID is the text after the first colon. The MAC is built from the last
				// dash-separated group, so a group of "0011AABBCCDD" gives "00:11:AA:BB:CC:DD".
				sUUID = new Guid(UDN.Substring(UDN.IndexOf(':') + 1));
				string uid = UDN.ToUpper().Substring(UDN.LastIndexOf('-') + 1);
				if (uid.Length >= 12) {
					MAC = uid.Substring(0, 2) + ":"
							+ uid.Substring(2, 2) + ":"
							+ uid.Substring(4, 2) + ":"
							+ uid.Substring(6, 2) + ":"
							+ uid.Substring(8, 2) + ":"
							+ uid.Substring(10, 2);
				}
				sFriendlyName = Xml.SelectSingleNode("//urn:device/urn:friendlyName", xsm).InnerText;
				int iBegin = sFriendlyName.IndexOf('(');
				int iEnd = sFriendlyName.IndexOf(')');
				// Text inside the first parentheses replaces the whole name, so "Player (Lobby)"
				// becomes "Lobby"; without a pair the name is kept as it is.
				if (-1 < iBegin && iBegin < iEnd) {
					sFriendlyName = sFriendlyName.Substring(iBegin + 1, iEnd - iBegin - 1);
				}
				ModelName = Xml.SelectSingleNode("//urn:device/urn:modelName", xsm).InnerText;
			} catch {
				// Any parse error, including a missing node, makes the type Unknown, so the method
				// returns null.
				DevType = DeviceType.Unknown;
			}
			DeviceControl device = null;
			if (DevType == DeviceType.XMP) {
				device = new T_XMPDeviceControl();
			} else if (DevType == DeviceType.NMP || DevType == DeviceType.HMP) {
				device = new LanModeAPI();
			}
			if (device != null) {
				device.Information.Host = DescUri.Host;
				device.Information.Port = DescUri.Port.ToString();
				device.Information.Account = "admin";
				device.Information.Password = "";
				device.Information.UUID = sUUID;
				device.Information.MAC = MAC;
				device.Information.FriendlyName = sFriendlyName;
				device.Information.ModelName = ModelName;
				device.Information.Type = DevType;
				device.FetchInformation();
			}
			return device;
		}
		public static DeviceControl FindByHost(string Host, int Port) {
			try {
				DeviceControl result = null;
				// An unreachable host goes through PingDevice's retries for both paths before null
				// is returned.
				result = FindByUPnPDescUri(new Uri("http://" + Host + ":" + Port + "/nmpdesc.xml"));
				if (result == null) {
					result = FindByUPnPDescUri(new Uri("http://" + Host + ":" + Port + "/xmpdesc.xml"));
				}
				return result;
			} catch {
				return null;
			}
		}
		public static bool PingDevice(Uri DescUri) {
			WebRequest request = WebRequest.Create(DescUri);
			// Each of up to three tries waits up to one second, with a two-second pause between
			// tries but none after the last, so an unreachable device is given up after roughly
			// seven seconds.
			request.Timeout = 1000;
			//retry 3 times at most
			for (int retryCount = 0; retryCount < 3; retryCount++) {
				try {
					WebResponse response = request.GetResponse();
					response.Close();
				} catch {
					//some device REST APIs are very slow,
					//so do not sleep within the last loop.
					if (retryCount < 3 - 1)
						System.Threading.Thread.Sleep(2000);
					// A new request is built for the next try instead of reusing the failed one.
					request = WebRequest.Create(DescUri);
					request.Timeout = 1000;
					continue;
				}
				return true;
			}
			return false;
		}
	}
}
