// Stand-in for the engine's web requests (real HTTP; WWW_BASE_URL, when set, sends every request to
// that base with the same path and query), PlayerPrefs (kept in a file under the user's home),
// SystemInfo and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly Dictionary<string, string> fields = new Dictionary<string, string>();

		public void AddField(string fieldName, string value)
		{
			fields[fieldName] = value;
		}
	}

	public class WWW
	{
		private static readonly HttpClient msClient = new HttpClient();
		private readonly Task mRequest;

		public string text { get; private set; } = string.Empty;
		public string error { get; private set; }
		public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();

		internal bool isDone
		{
			get { return mRequest.IsCompleted; }
		}

		public WWW(string url, WWWForm form = null)
		{
			mRequest = Send(url, form);
		}

		private async Task Send(string url, WWWForm form)
		{
			try
			{
				Uri uri = new Uri(url);
				string baseUrl = Environment.GetEnvironmentVariable("WWW_BASE_URL");
				if (!string.IsNullOrEmpty(baseUrl))
				{
					uri = new Uri(baseUrl.TrimEnd('/') + uri.PathAndQuery);
				}
				using (HttpResponseMessage response = form == null ? await msClient.GetAsync(uri) : await msClient.PostAsync(uri, new FormUrlEncodedContent(form.fields)))
				{
					text = await response.Content.ReadAsStringAsync();
					string status = (int)response.StatusCode + " " + response.ReasonPhrase;
					responseHeaders["STATUS"] = "HTTP/" + response.Version + " " + status;
					error = response.IsSuccessStatusCode ? null : status;
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}
	}

	public static class PlayerPrefs
	{
		private static readonly string msPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config/unity3d/Valnorix LLC/FBXTool/prefs.json");
		private static Dictionary<string, string> msPrefs;

		private static Dictionary<string, string> prefs
		{
			get
			{
				if (msPrefs == null)
				{
					msPrefs = File.Exists(msPath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(msPath)) : new Dictionary<string, string>();
				}
				return msPrefs;
			}
		}

		public static bool HasKey(string key)
		{
			return prefs.ContainsKey(key);
		}

		public static string GetString(string key)
		{
			string value;
			return prefs.TryGetValue(key, out value) ? value : string.Empty;
		}

		public static void SetString(string key, string value)
		{
			prefs[key] = value;
			// Each set writes the file at once, while Unity holds changes in memory until
			// PlayerPrefs.Save or quit.
			Directory.CreateDirectory(Path.GetDirectoryName(msPath));
			File.WriteAllText(msPath, JsonConvert.SerializeObject(prefs));
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get { return File.ReadAllText("/etc/machine-id").Trim(); }
		}
	}

	public static class JsonUtility
	{
		public static T FromJson<T>(string json)
		{
			// Newtonsoft also fills properties and dictionaries, which Unity's JsonUtility skips,
			// as it reads only serializable fields.
			return JsonConvert.DeserializeObject<T>(json);
		}
	}
}
