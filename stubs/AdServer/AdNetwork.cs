// Part of the ad network stand-in (not the real ad network).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace AdServer
{
	/// <summary>
	/// The ad network stand-in: answers the SDK's login, ping, content, tracking and client-error requests,
	/// serves the creatives and counts what it got. Every URL it hands out is on the Host of the request.
	/// </summary>
	public class AdNetwork
	{
		private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
		{
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			PropertyNameCaseInsensitive = true,
			ReadCommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
		};

		private static readonly string[] LoginFields = { "unity", "device_id", "mcc", "mnc", "sdk", "platform", "hostUrl", "ua" };

		private static readonly byte[] Empty = new byte[0];

		private readonly string creativesPath;
		private readonly HashSet<string> sessions = new HashSet<string>();
		private HttpListener listener;
		private int logins;
		private int pings;
		private int contentRequests;
		private int trackingRequests;
		private int userMatchings;
		private int deliveries;
		private int impressions;
		private int clicks;
		private int creativeDownloads;

		/// <summary>
		/// Loads the settings and campaigns; the creatives are taken from the folder "creatives" beside the settings file.
		/// </summary>
		/// <param name="settingsPath">Path of settings.json.</param>
		public AdNetwork(string settingsPath)
		{
			Settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(settingsPath), JsonOptions);
			creativesPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(settingsPath)), "creatives");
		}

		/// <summary>
		/// The settings in use; changes apply to the next request.
		/// </summary>
		public Settings Settings { get; set; }

		/// <summary>
		/// Login requests received.
		/// </summary>
		public int Logins
		{
			get { return Volatile.Read(ref logins); }
		}

		/// <summary>
		/// The form of the last login request received.
		/// </summary>
		public NameValueCollection LastLogin { get; private set; }

		/// <summary>
		/// Ping requests received.
		/// </summary>
		public int Pings
		{
			get { return Volatile.Read(ref pings); }
		}

		/// <summary>
		/// Content requests received (one per POST).
		/// </summary>
		public int ContentRequests
		{
			get { return Volatile.Read(ref contentRequests); }
		}

		/// <summary>
		/// Tracking requests received (one per POST).
		/// </summary>
		public int TrackingRequests
		{
			get { return Volatile.Read(ref trackingRequests); }
		}

		/// <summary>
		/// User-matching URLs fetched.
		/// </summary>
		public int UserMatchings
		{
			get { return Volatile.Read(ref userMatchings); }
		}

		/// <summary>
		/// Delivery URLs fetched.
		/// </summary>
		public int Deliveries
		{
			get { return Volatile.Read(ref deliveries); }
		}

		/// <summary>
		/// Impression URLs fetched.
		/// </summary>
		public int Impressions
		{
			get { return Volatile.Read(ref impressions); }
		}

		/// <summary>
		/// Click URLs fetched.
		/// </summary>
		public int Clicks
		{
			get { return Volatile.Read(ref clicks); }
		}

		/// <summary>
		/// Requests for creatives, found or not.
		/// </summary>
		public int CreativeDownloads
		{
			get { return Volatile.Read(ref creativeDownloads); }
		}

		/// <summary>
		/// The jsonData of each client error report; lock the list to read it while the server runs.
		/// </summary>
		public List<string> ClientErrors { get; } = new List<string>();

		/// <summary>
		/// The JSON of each accepted ad contact; lock the list to read it while the server runs.
		/// </summary>
		public List<string> Contacts { get; } = new List<string>();

		/// <summary>
		/// Listens on http://*:PORT/ and serves requests on background tasks.
		/// </summary>
		/// <param name="port">The port.</param>
		public void Start(int port)
		{
			HttpListener started = new HttpListener();
			started.Prefixes.Add("http://*:" + port + "/");
			started.Start();
			listener = started;
			Thread thread = new Thread(() => Listen(started));
			thread.IsBackground = true;
			thread.Name = "AdServer";
			thread.Start();
		}

		/// <summary>
		/// Stops listening and frees the port.
		/// </summary>
		public void Stop()
		{
			HttpListener stopped = listener;
			listener = null;
			if (stopped != null)
			{
				stopped.Close();
			}
		}

		/// <summary>
		/// Forgets every session, so the next ping, content or tracking request gets errorCode 4.
		/// </summary>
		public void ForgetSessions()
		{
			lock (sessions)
			{
				sessions.Clear();
			}
		}

		private void Listen(HttpListener current)
		{
			while (current.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = current.GetContext();
				}
				catch (Exception)
				{
					continue;
				}
				Task.Run(() => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			int status = 500;
			try
			{
				IPAddress address = request.RemoteEndPoint.Address;
				if (address.IsIPv4MappedToIPv6)
				{
					address = address.MapToIPv4();
				}
				status = IPAddress.IsLoopback(address) ? Route(request, response) : Send(response, 403, null, Empty);
			}
			catch (Exception e)
			{
				Console.WriteLine("AdServer: " + e.Message);
				try
				{
					response.StatusCode = 500;
				}
				catch (Exception)
				{
				}
			}
			finally
			{
				response.Close();
			}
			Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " " + status);
		}

		private int Route(HttpListenerRequest request, HttpListenerResponse response)
		{
			string path = request.Url.AbsolutePath;
			string root = "http://" + (request.Headers["Host"] ?? request.Url.Authority);
			bool post = request.HttpMethod == "POST";
			bool get = request.HttpMethod == "GET";
			if (post && path == "/v0.9/login")
			{
				return Json(response, Login(ReadForm(request), root));
			}
			if (post && path == "/v0.9/ping")
			{
				JsonObject ping = Ping(ReadForm(request));
				return Settings.PingFails ? Send(response, 500, null, Empty) : Json(response, ping);
			}
			if (post && path == "/v0.9/content")
			{
				return Json(response, Content(ReadForm(request), root));
			}
			if (post && path == "/v0.9/tracking")
			{
				return Json(response, Tracking(ReadForm(request)));
			}
			if (post && path == "/v0.9/clienterror")
			{
				return Json(response, ClientError(ReadForm(request)));
			}
			if (get && path.StartsWith("/creatives/"))
			{
				return Creative(response, Uri.UnescapeDataString(path.Substring("/creatives/".Length)));
			}
			if (get && path == "/sdkversion")
			{
				return Json(response, JsonSerializer.SerializeToNode(Settings.SdkVersion, JsonOptions));
			}
			if (get && path.StartsWith("/usermatching/"))
			{
				return Count(response, ref userMatchings);
			}
			if (get && path.StartsWith("/delivery/"))
			{
				return Count(response, ref deliveries);
			}
			if (get && path.StartsWith("/impression/"))
			{
				return Count(response, ref impressions);
			}
			if (get && path.StartsWith("/click/"))
			{
				return Count(response, ref clicks);
			}
			return Send(response, 404, null, Empty);
		}

		private JsonObject Login(NameValueCollection form, string root)
		{
			LastLogin = form;
			Interlocked.Increment(ref logins);
			Settings settings = Settings;
			foreach (string field in LoginFields)
			{
				if (form[field] == null)
				{
					return LoginError(2, "missing field " + field);
				}
			}
			if (settings.LoginErrorCode != 0)
			{
				return LoginError(settings.LoginErrorCode, "login refused");
			}
			string session = Guid.NewGuid().ToString("N");
			lock (sessions)
			{
				sessions.Add(session);
			}
			JsonObject data = JsonSerializer.SerializeToNode(settings.Session, JsonOptions).AsObject();
			data["trackingUrl"] = root + "/v0.9/tracking";
			data["pingUrl"] = root + "/v0.9/ping";
			data["contentRequestUrl"] = root + "/v0.9/content";
			data["clientErrorUrl"] = root + "/v0.9/clienterror";
			data["sessionID"] = session;
			JsonArray userMatching = new JsonArray();
			for (int i = 0; i < settings.UserMatchingCount; i++)
			{
				userMatching.Add(root + "/usermatching/" + i + "?session=" + session);
			}
			return new JsonObject
			{
				["errorCode"] = 0,
				["errorMessage"] = "",
				["data"] = data,
				["userMatching"] = userMatching
			};
		}

		private static JsonObject LoginError(int errorCode, string errorMessage)
		{
			return new JsonObject
			{
				["errorCode"] = errorCode,
				["errorMessage"] = errorMessage,
				["data"] = null,
				["userMatching"] = null
			};
		}

		private JsonObject Ping(NameValueCollection form)
		{
			Interlocked.Increment(ref pings);
			if (!IsSession(form["sessionID"]))
			{
				return new JsonObject { ["errorCode"] = 4, ["errorMessage"] = "invalid session" };
			}
			return new JsonObject { ["errorCode"] = 0, ["errorMessage"] = "" };
		}

		private JsonObject Content(NameValueCollection form, string root)
		{
			Interlocked.Increment(ref contentRequests);
			JsonArray items;
			JsonObject refused = ReadItems(form, out items);
			if (refused != null)
			{
				return refused;
			}
			Settings settings = Settings;
			JsonArray answers = new JsonArray();
			foreach (JsonNode item in items)
			{
				JsonNode spaceId = item["adspaceid"];
				int adSpaceId = spaceId == null ? 0 : spaceId.GetValue<int>();
				Campaign campaign = settings.Campaigns.Find(c => c.AdSpaceId == adSpaceId);
				if (campaign == null)
				{
					answers.Add(new JsonObject
					{
						["instanceId"] = Copy(item["instanceId"]),
						["errorCode"] = 9,
						["errorMessage"] = "currently no content"
					});
					continue;
				}
				answers.Add(new JsonObject
				{
					["type"] = 2,
					["bannerUrl"] = root + "/creatives/" + Uri.EscapeDataString(campaign.File),
					["bannerId"] = campaign.BannerId,
					["clickUrl"] = root + "/click/" + campaign.BannerId + "?viewtime=#viewtime#&exposures=#exposures#",
					["deliveryUrl"] = root + "/delivery/" + campaign.BannerId,
					["impressionUrl"] = root + "/impression/" + campaign.BannerId,
					["category"] = campaign.Category,
					["adFormatId"] = campaign.AdFormatId,
					["cacheable"] = campaign.Cacheable,
					["instanceId"] = Copy(item["instanceId"]),
					["width"] = campaign.Width,
					["height"] = campaign.Height,
					["errorCode"] = 0,
					["errorMessage"] = ""
				});
			}
			return new JsonObject { ["errorCode"] = 0, ["errorMessage"] = "", ["data"] = answers };
		}

		private JsonObject Tracking(NameValueCollection form)
		{
			Interlocked.Increment(ref trackingRequests);
			JsonArray items;
			JsonObject refused = ReadItems(form, out items);
			if (refused != null)
			{
				return refused;
			}
			int errorCode = Settings.TrackingErrorCode;
			JsonArray answers = new JsonArray();
			foreach (JsonNode item in items)
			{
				answers.Add(new JsonObject
				{
					["adSpaceInstanceID"] = Copy(item["adSpaceInstanceID"]),
					["adContactId"] = Copy(item["adContactId"]),
					["errorCode"] = errorCode,
					["errorMessage"] = errorCode == 0 ? "" : "contact refused"
				});
				if (errorCode == 0)
				{
					lock (Contacts)
					{
						Contacts.Add(item.ToJsonString(JsonOptions));
					}
				}
			}
			return new JsonObject { ["errorCode"] = 0, ["errorMessage"] = "", ["data"] = answers };
		}

		private JsonObject ClientError(NameValueCollection form)
		{
			string jsonData = form["jsonData"] ?? "";
			Console.WriteLine("client error: " + jsonData);
			lock (ClientErrors)
			{
				ClientErrors.Add(jsonData);
			}
			return new JsonObject { ["errorCode"] = 0, ["errorMessage"] = "" };
		}

		private JsonObject ReadItems(NameValueCollection form, out JsonArray items)
		{
			items = null;
			if (!IsSession(form["jaltedex_GCID"]))
			{
				return new JsonObject { ["errorCode"] = 4, ["errorMessage"] = "invalid session", ["data"] = new JsonArray() };
			}
			try
			{
				items = JsonNode.Parse(form["jsonData"] ?? "")["data"] as JsonArray;
			}
			catch (Exception)
			{
				items = null;
			}
			if (items == null)
			{
				return new JsonObject { ["errorCode"] = 2, ["errorMessage"] = "bad jsonData", ["data"] = new JsonArray() };
			}
			return null;
		}

		private int Creative(HttpListenerResponse response, string name)
		{
			Interlocked.Increment(ref creativeDownloads);
			string path = Path.Combine(creativesPath, name);
			if (name.Length == 0 || name != Path.GetFileName(name) || !File.Exists(path))
			{
				return Send(response, 404, null, Empty);
			}
			return Send(response, 200, ContentType(Path.GetExtension(name)), File.ReadAllBytes(path));
		}

		private static string ContentType(string extension)
		{
			switch (extension.ToLowerInvariant())
			{
				case ".png":
					return "image/png";
				case ".jpg":
					return "image/jpeg";
				case ".gif":
					return "image/gif";
				case ".ogg":
					return "audio/ogg";
				default:
					return "application/octet-stream";
			}
		}

		private bool IsSession(string session)
		{
			lock (sessions)
			{
				return session != null && sessions.Contains(session);
			}
		}

		private static JsonNode Copy(JsonNode node)
		{
			return node == null ? null : node.DeepClone();
		}

		private static NameValueCollection ReadForm(HttpListenerRequest request)
		{
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				return HttpUtility.ParseQueryString(reader.ReadToEnd());
			}
		}

		private static int Count(HttpListenerResponse response, ref int counter)
		{
			Interlocked.Increment(ref counter);
			return Send(response, 200, null, Empty);
		}

		private static int Json(HttpListenerResponse response, JsonNode answer)
		{
			byte[] body = Encoding.UTF8.GetBytes(answer.ToJsonString(JsonOptions));
			return Send(response, 200, "application/json; charset=utf-8", body);
		}

		private static int Send(HttpListenerResponse response, int status, string contentType, byte[] body)
		{
			response.StatusCode = status;
			if (contentType != null)
			{
				response.ContentType = contentType;
			}
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			return status;
		}
	}
}
