// Stand-in for the two servers that the code names, on 127.0.0.1 at the port given as its argument:
// - the license service: activate and check-license always refuse, with status 200 and a code that
//   is not "ok"; no key works;
// - the packs/users service: users, packs and animations from data.json beside it. Sign in gives a
//   new auth token, and the other requests answer by token. Every error is HTTP 500 with a compact
//   {"errors":[{"code":..,"error_code":"..","message":".."}]} body.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

public static class ApiServer
{
	private class RequestError : Exception
	{
		public readonly int code;
		public readonly string errorCode;

		public RequestError(int code, string errorCode, string message) : base(message)
		{
			this.code = code;
			this.errorCode = errorCode;
		}
	}

	private static readonly JsonNode msData = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
	private static readonly Dictionary<string, JsonNode> msTokens = new Dictionary<string, JsonNode>();

	public static void Main(string[] args)
	{
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
		listener.Start();
		Console.WriteLine("Listening on http://127.0.0.1:" + args[0]);
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			NameValueCollection fields = HttpUtility.ParseQueryString(context.Request.Url.Query);
			fields.Add(HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd()));
			string body;
			try
			{
				body = answer(context.Request.Url.AbsolutePath, fields).ToJsonString();
			}
			catch (RequestError e)
			{
				context.Response.StatusCode = 500;
				body = new JsonObject { ["errors"] = new JsonArray(new JsonObject { ["code"] = e.code, ["error_code"] = e.errorCode, ["message"] = e.Message }) }.ToJsonString();
			}
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
			context.Response.Close();
		}
	}

	private static JsonNode answer(string path, NameValueCollection fields)
	{
		string token = fields["auth_token"] ?? string.Empty;
		switch (path)
		{
			case "/in/softsale/api/activate":
			case "/in/softsale/api/check-license":
				return new JsonObject { ["code"] = "invalid_key", ["message"] = "No license matches the key '" + fields["key"] + "'." };
			case "/api/sign_in":
				return signIn(fields["login"], fields["password"]);
			case "/api/packs":
				return packs(user(token), fields["include"] == "animations");
			case "/api/packs/decrement_renders":
				return new JsonObject { ["data"] = packJson(decrement(user(token), fields["id"])) };
			case "/api/users/update":
				return userJson(user(token), token, fields["include"] ?? string.Empty);
			case "/api/users/show":
				return userJson(user(token), token, string.Empty);
			case "/api/sign_out":
				JsonNode signedOut = user(token);
				msTokens.Remove(token);
				return userJson(signedOut, string.Empty, string.Empty);
			default:
				throw new RequestError(404, "not_found", "No request " + path + ".");
		}
	}

	private static IEnumerable<JsonNode> all(string kind, JsonNode ids = null)
	{
		return msData[kind].AsArray().Where(item => ids == null || ids.AsArray().Any(id => (int)id == (int)item["id"]));
	}

	private static JsonNode user(string token)
	{
		JsonNode found;
		if (!msTokens.TryGetValue(token, out found))
		{
			throw new RequestError(401, "invalid_token", "The auth token is not valid.");
		}
		return found;
	}

	private static JsonNode signIn(string login, string password)
	{
		JsonNode found = all("users").FirstOrDefault(u => (string)u["login"] == login && (string)u["password"] == password);
		if (found == null)
		{
			throw new RequestError(401, "invalid_credentials", "Wrong login or password.");
		}
		string token = Guid.NewGuid().ToString("N");
		msTokens[token] = found;
		return userJson(found, token, string.Empty);
	}

	// include "packs" adds the user's packs.
	private static JsonNode userJson(JsonNode user, string token, string include)
	{
		JsonObject data = new JsonObject
		{
			["id"] = user["id"].ToString(),
			["type"] = "users",
			["attributes"] = new JsonObject { ["name"] = (string)user["name"], ["login"] = (string)user["login"], ["email"] = (string)user["email"], ["auth_token"] = token }
		};
		if (include.Split(',').Contains("packs"))
		{
			data["included"] = new JsonArray(all("packs", user["packs"]).Select(packJson).ToArray());
		}
		return new JsonObject { ["data"] = data };
	}

	private static JsonNode packs(JsonNode user, bool includeAnimations)
	{
		JsonNode[] userPacks = all("packs", user["packs"]).ToArray();
		IEnumerable<JsonNode> animations = all("animations").Where(a => includeAnimations && userPacks.Any(p => p["animations"].AsArray().Any(id => (int)id == (int)a["id"])));
		return new JsonObject { ["data"] = new JsonArray(userPacks.Select(packJson).ToArray()), ["included"] = new JsonArray(animations.Select(animationJson).ToArray()) };
	}

	private static JsonNode decrement(JsonNode user, string id)
	{
		JsonNode pack = all("packs", user["packs"]).FirstOrDefault(p => p["id"].ToString() == id);
		if (pack == null)
		{
			throw new RequestError(404, "pack_not_found", "The user has no pack " + id + ".");
		}
		if ((int)pack["renders_left"] <= 0)
		{
			throw new RequestError(422, "no_renders_left", "The pack " + id + " has no renders left.");
		}
		pack["renders_left"] = (int)pack["renders_left"] - 1;
		return pack;
	}

	private static JsonNode packJson(JsonNode pack)
	{
		return new JsonObject
		{
			["id"] = pack["id"].ToString(),
			["type"] = "packs",
			["attributes"] = new JsonObject { ["pack_id"] = (int)pack["id"], ["pack_name"] = (string)pack["name"], ["type"] = (string)pack["type"], ["renders_left"] = (int)pack["renders_left"] },
			["relationships"] = new JsonObject { ["animations"] = new JsonObject { ["data"] = new JsonArray(pack["animations"].AsArray().Select(id => (JsonNode)new JsonObject { ["id"] = id.ToString(), ["type"] = "animations" }).ToArray()) } }
		};
	}

	// Each animation has three bundles, at addresses made from its id, of the animation's bundle version.
	private static JsonNode animationJson(JsonNode animation)
	{
		JsonObject attributes = new JsonObject { ["animation_id"] = (int)animation["id"], ["animation_name"] = (string)animation["name"] };
		foreach (string bundle in new[] { "anim", "ui", "settings" })
		{
			attributes[bundle + "_bundle_url"] = "/bundles/" + animation["id"] + "/" + bundle;
			attributes[bundle + "_bundle_version"] = (string)animation["bundle_version"];
		}
		return new JsonObject { ["id"] = animation["id"].ToString(), ["type"] = "animations", ["attributes"] = attributes };
	}
}
