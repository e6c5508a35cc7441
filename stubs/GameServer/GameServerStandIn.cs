// Stand-in for the game's server: answers the calls the client's WebAPI makes (login,
// uploadMissionResult, lotteryLuckyChance, sendReviewIntention) on 127.0.0.1 from a JSON state.
// The state has one section per call, named like the call, and the server keeps in it what the
// calls change (the user's cats, the best score per stage and music under "bestScores").
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// The game server on http://127.0.0.1:{Port}/. Each call is a POST of a JSON object; the answer is
	/// JSON, or {"ErrorCode":"..."} when the call's section holds one (Server_Error on a failure).
	/// </summary>
	public class GameServerStandIn
	{
		static readonly string[] Endpoints = { "login", "uploadMissionResult", "lotteryLuckyChance", "sendReviewIntention" };

		/// <summary>The login fields an upload answer carries when its own section does not hold them.</summary>
		static readonly string[] UploadStateFields = { "TutorialStep", "IsShowReviewPopup", "UserBaites", "PlayableMission", "Gift", "StageInfo", "CampaignInfo" };

		readonly JObject state;
		readonly object gate = new object();
		HttpListener listener;

		/// <summary>
		/// A server answering from the state file (read once; never written); port 0 picks a free port.
		/// </summary>
		public GameServerStandIn(string stateFilePath, int port)
			: this(load(stateFilePath), port)
		{
		}

		/// <summary>
		/// A server answering from (and changing) the given state; port 0 picks a free port.
		/// </summary>
		public GameServerStandIn(JObject state, int port)
		{
			this.state = state;
			this.Port = port == 0 ? freePort() : port;
		}

		public int Port { get; private set; }

		public void start()
		{
			this.listener = new HttpListener();
			this.listener.Prefixes.Add("http://127.0.0.1:" + this.Port + "/");
			this.listener.Start();
			new Thread(this.serve) { IsBackground = true }.Start();
		}

		public void stop()
		{
			if (this.listener == null) { return; }
			this.listener.Close();
			this.listener = null;
		}

		void serve()
		{
			var listener = this.listener;
			while (listener.IsListening) {
				// A request still open when the server stops fails here, not in the process.
				try { this.handle(listener.GetContext()); } catch (Exception) { }
			}
		}

		void handle(HttpListenerContext context)
		{
			JObject answer;
			var status = 200;
			try {
				string text;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) { text = reader.ReadToEnd(); }
				var request = text.Trim().Length == 0 ? new JObject() : JObject.Parse(text);
				lock (this.gate) { answer = this.answer(context.Request.Url.AbsolutePath.Trim('/'), request); }
				if (answer == null) {
					status = 404;
					answer = new JObject { ["ErrorCode"] = "Server_Error" };
				}
			} catch (Exception) {
				status = 500;
				answer = new JObject { ["ErrorCode"] = "Server_Error" };
			}
			var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		JObject answer(string endpoint, JObject request)
		{
			var section = Endpoints.Contains(endpoint) ? this.state[endpoint] as JObject : null;
			if (section == null) { return null; }
			if (section["ErrorCode"] != null) { return (JObject)section.DeepClone(); }
			switch (endpoint) {
				case "login": return this.login(section, request);
				case "uploadMissionResult": return this.uploadMissionResult(section, request);
				default: return (JObject)section.DeepClone();
			}
		}

		/// <summary>
		/// The login section with the server time and the session id (the one sent, else a new one).
		/// </summary>
		JObject login(JObject section, JObject request)
		{
			var answer = (JObject)section.DeepClone();
			var sessionId = (string)request["SessionId"];
			answer["SessionId"] = string.IsNullOrEmpty(sessionId) ? Guid.NewGuid().ToString("N") : sessionId;
			answer["ServerTime"] = DateTime.Now;
			return answer;
		}

		/// <summary>
		/// Adds the caught cats (and the lucky-chance cats when LuckyChance is set) to the login's
		/// UserCats, flags a high score against the best kept for the stage and music, and answers the
		/// section's fields plus the user's state from the login section.
		/// </summary>
		JObject uploadMissionResult(JObject section, JObject request)
		{
			var login = (JObject)this.state["login"];
			var cats = login["UserCats"] as JArray;
			if (cats == null) { login["UserCats"] = cats = new JArray(); }

			var catIds = request["CatIds"] as JArray ?? new JArray();
			var catCounts = request["CatCounts"] as JArray ?? new JArray();
			for (var i = 0; i < catIds.Count; i++) {
				addCat(cats, (string)catIds[i], (int)catCounts[i]);
			}
			var luckyCats = (bool?)request["LuckyChance"] == true ? section["LuckyChanceCat"] as JArray ?? new JArray() : new JArray();
			foreach (var cat in luckyCats) {
				addCat(cats, (string)cat["Id"], (int)cat["Count"]);
			}

			var bestScores = this.state["bestScores"] as JObject;
			if (bestScores == null) { this.state["bestScores"] = bestScores = new JObject(); }
			var key = (string)request["StageId"] + "/" + (string)request["MusicId"];
			var score = (long?)request["Score"] ?? 0;
			var isHighscore = score > ((long?)bestScores[key] ?? 0);
			if (isHighscore) { bestScores[key] = score; }

			var answer = (JObject)section.DeepClone();
			answer["UserCats"] = cats.DeepClone();
			answer["LuckyChanceCat"] = luckyCats.DeepClone();
			answer["IsHighscore"] = isHighscore;
			if (answer["MyData"] == null) {
				answer["MyData"] = new JObject { ["Stamina"] = login["MyData"]?["Stamina"], ["LastRecoverTime"] = login["MyData"]?["LastRecoverTime"] };
			}
			foreach (var name in UploadStateFields) {
				if (answer[name] == null) { answer[name] = login[name]?.DeepClone(); }
			}
			return answer;
		}

		static void addCat(JArray cats, string id, int count)
		{
			var cat = cats.FirstOrDefault(x => (string)x["Id"] == id);
			if (cat == null) {
				cats.Add(new JObject { ["Id"] = id, ["Count"] = count });
			} else {
				cat["Count"] = (int)cat["Count"] + count;
			}
		}

		static JObject load(string path)
		{
			// Dates stay the strings the file gives.
			using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None }) {
				return JObject.Load(reader);
			}
		}

		static int freePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}
	}
}
