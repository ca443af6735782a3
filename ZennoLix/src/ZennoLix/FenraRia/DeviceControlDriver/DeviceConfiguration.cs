/*
 * Holds device settings as name-value text pairs. They are keyed either by a GeneralConfigNames
 * member's name or by any custom string, and can be turned into a query string or a separate
 * dictionary copy.
 */
using System.Collections.Generic;
using System.Web;

namespace ZennoLix.FenraRia.DeviceControlDriver {
	public class DeviceConfiguration {
		Dictionary<string, string> m_Config = new Dictionary<string, string>();
		public void Clear() {
			m_Config.Clear();
		}
		public void Set(GeneralConfigNames name, string value) {
			this.SetCustom(name.ToString(), value);
		}
		public void SetCustom(string name, string value) {
			if (m_Config.ContainsKey(name)) {
				m_Config[name] = value;
			} else {
				m_Config.Add(name, value);
			}
		}
		public string Get(GeneralConfigNames name) {
			return this.GetCustom(name.ToString());
		}
		public string GetCustom(string name) {
			if (m_Config.ContainsKey(name))
				return m_Config[name];
			// A name that was never set reads as an empty string instead of failing.
			return "";
		}
		public string ToQueryString() {
			string query = "";
			foreach (var pair in m_Config) {
				if (query.Length > 0) {
					query += "&";
				}
				// Pairs are joined in dictionary enumeration order, with names and values inserted
				// as they are, for example "a=1&b=2".
				query += pair.Key + "=" + pair.Value;
			}
			return query;
		}
		public Dictionary<string, string> ToDictionary() {
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach (var pair in m_Config) {
				result.Add(pair.Key, pair.Value);
			}
			return result;
		}
	}
}
