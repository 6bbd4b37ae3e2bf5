// Stand-in for the ad service (not the real service): a small HTTP server on loopback that
// answers the SDK's requests from the JSON it receives. It accepts one game id and key, logs the
// game in with the key and IV the SDK sent, answers pings, content requests (from campaign.json),
// tracking and leads, serves the ad images in ads/, and keeps the client-error reports it gets.
// The SDK's form field names are hidden strings, so each form is read generically: its JSON is
// the field that holds JSON, its session is the field that holds a known session id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace AdServer
{
	public sealed class AdService : IAsyncDisposable
	{
		private readonly WebApplication app;
		private readonly int gameId;
		private readonly string gameKey;
		private readonly HashSet<string> sessions = new HashSet<string>();
		private readonly string folder;
		public readonly JsonObject Campaign;
		public readonly List<string> Reports = new List<string>();
		public readonly List<string> Requests = new List<string>();
		public readonly string BaseUrl;

		private AdService(int port, int gameId, string gameKey, string campaignFile)
		{
			this.gameId = gameId;
			this.gameKey = gameKey;
			folder = Path.GetDirectoryName(Path.GetFullPath(campaignFile));
			Campaign = JsonNode.Parse(File.ReadAllText(campaignFile)).AsObject();
			BaseUrl = "http://127.0.0.1:" + port;
			WebApplicationBuilder builder = WebApplication.CreateBuilder();
			builder.Logging.ClearProviders();
			builder.WebHost.UseUrls(BaseUrl);
			app = builder.Build();
			app.Run(Answer);
		}

		public static AdService Start(int port, int gameId, string gameKey, string campaignFile)
		{
			AdService service = new AdService(port, gameId, gameKey, campaignFile);
			service.app.StartAsync().Wait();
			return service;
		}

		/// <summary>Forgets every session: later requests of those sessions get code 4.</summary>
		public void ExpireSessions() { lock (sessions) sessions.Clear(); }

		public ValueTask DisposeAsync() { return app.DisposeAsync(); }

		private async Task Answer(HttpContext ctx)
		{
			string path = ctx.Request.Path.Value;
			lock (Requests) Requests.Add(path);
			Console.WriteLine("ad service: " + ctx.Request.Method + " " + path);
			if (path.StartsWith("/ads/"))
			{
				string file = Path.Combine(folder, "ads", Path.GetFileName(path));
				if (!File.Exists(file)) { ctx.Response.StatusCode = 404; return; }
				await ctx.Response.Body.WriteAsync(File.ReadAllBytes(file));
				return;
			}
			if (path.StartsWith("/match/"))
			{
				await ctx.Response.WriteAsync("ok");
				return;
			}

			JsonNode json = null;
			bool known = false;
			if (ctx.Request.HasFormContentType)
				foreach (var field in await ctx.Request.ReadFormAsync())
				{
					string value = field.Value.ToString();
					lock (sessions) known |= sessions.Contains(value);
					if (value.StartsWith("{")) json = JsonNode.Parse(value);
				}

			JsonObject reply;
			if (path.EndsWith("LoginService.ashx")) reply = Login(json);
			else if (path == "/error") { lock (Reports) Reports.Add(json.ToJsonString()); reply = Code(0); }
			else if (!known) reply = Code(4, "unknown session");
			else if (path == "/ping") reply = Code(0);
			else if (path == "/content") reply = Batch(json, ContentFor);
			else if (path == "/tracking") reply = Batch(json, TrackingFor);
			else if (path == "/lead") reply = Batch(json, LeadFor);
			else { ctx.Response.StatusCode = 404; return; }
			ctx.Response.ContentType = "application/json; charset=utf-8";
			await ctx.Response.WriteAsync(reply.ToJsonString());
		}

		private static JsonObject Code(int code, string message = "")
		{
			return new JsonObject { ["errorCode"] = code, ["errorMessage"] = message };
		}

		private JsonObject Login(JsonNode login)
		{
			if ((int)login["gameId"] != gameId || (string)login["gameKey"] != gameKey) return Code(3, "unknown game");
			string session = Guid.NewGuid().ToString("N");
			lock (sessions) sessions.Add(session);
			JsonObject data = Campaign["settings"].DeepClone().AsObject();
			data["pingUrl"] = BaseUrl + "/ping";
			data["contentRequestUrl"] = BaseUrl + "/content";
			data["trackingUrl"] = BaseUrl + "/tracking";
			data["leadUrl"] = BaseUrl + "/lead";
			data["clientErrorUrl"] = BaseUrl + "/error";
			data["sessionID"] = session;
			using (Aes aes = Aes.Create())
			{
				aes.Key = Convert.FromBase64String((string)login["key"]);
				aes.IV = Convert.FromBase64String((string)login["iv"]);
				byte[] plain = Encoding.UTF8.GetBytes(data.ToJsonString());
				JsonObject reply = Code(0);
				reply["data"] = Convert.ToBase64String(aes.EncryptCbc(plain, aes.IV, PaddingMode.PKCS7));
				reply["userMatching"] = new JsonArray(BaseUrl + "/match/1", BaseUrl + "/match/2");
				return reply;
			}
		}

		/// <summary>One answer for each item of the request's data.</summary>
		private static JsonObject Batch(JsonNode request, Func<JsonNode, JsonObject> answer)
		{
			JsonObject reply = Code(0);
			reply["data"] = new JsonArray(request["data"].AsArray().Select(answer).ToArray<JsonNode>());
			return reply;
		}

		private JsonObject Space(JsonNode item)
		{
			return Campaign["spaces"][(string)item["adSpaceName"]]?.AsObject();
		}

		private JsonObject ContentFor(JsonNode item)
		{
			JsonObject space = Space(item);
			JsonObject answer = space == null ? Code(1, "no ad available") : Code(0);
			answer["adSpaceName"] = (string)item["adSpaceName"];
			if (space != null)
			{
				answer["url"] = BaseUrl + "/ads/" + (string)space["image"];
				answer["takeoverUrl"] = (string)space["landing"];
				answer["adSpaceCategory"] = (int)space["category"];
				answer["cacheable"] = true;
			}
			return answer;
		}

		/// <summary>A space the campaign does not list has shown the none content.</summary>
		private JsonObject TrackingFor(JsonNode item)
		{
			JsonObject space = Space(item);
			int code = space == null ? 19 : (int?)space["trackingError"] ?? 0;
			JsonObject answer = Code(code);
			answer["adSpaceName"] = (string)item["adSpaceName"];
			answer["adContactId"] = (uint)item["adContactId"];
			return answer;
		}

		private JsonObject LeadFor(JsonNode item)
		{
			JsonObject space = Space(item);
			return new JsonObject { ["result"] = space != null && (int)space["category"] == 16 };
		}
	}

	public static class Program
	{
		/// <summary>AdServer PORT GAME_ID GAME_KEY [CAMPAIGN_FILE]</summary>
		public static void Main(string[] args)
		{
			string campaign = args.Length > 3 ? args[3] : Path.Combine(AppContext.BaseDirectory, "campaign.json");
			AdService service = AdService.Start(int.Parse(args[0]), int.Parse(args[1]), args[2], campaign);
			Console.WriteLine("ad service stand-in listening on " + service.BaseUrl);
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}
	}
}
