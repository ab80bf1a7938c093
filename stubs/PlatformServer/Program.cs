// Stand-in for the platform account server that APIMgr talks to (through PlatformManager).
// Usage: PlatformServer <port> [data.json]  -- listens on http://127.0.0.1:<port>/.
// The data file, when given, is read at start and written after every change: players, tokens,
// "notifications" (a list an operator may fill) and "min_version" (the oldest compatible client).
// Verification codes are "sent" by printing them on standard output.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;

static class PlatformServer
{
  static JsonObject state;
  static string dataFile;
  static readonly Random random = new Random();

  static void Main(string[] args)
  {
    int port = int.Parse(args[0]);
    dataFile = args.Length > 1 ? args[1] : null;
    state = dataFile != null && File.Exists(dataFile) ? JsonNode.Parse(File.ReadAllText(dataFile)).AsObject() : new JsonObject();
    foreach (string key in new[] { "players", "tokens" })
      state[key] ??= new JsonObject();
    state["notifications"] ??= new JsonArray();

    var listener = new HttpListener();
    listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
    listener.Start();
    Console.WriteLine("platform server listening on http://127.0.0.1:{0}/", port);
    while (true)
    {
      HttpListenerContext ctx = listener.GetContext();
      int status;
      JsonNode reply;
      try
      {
        status = Handle(ctx.Request, out reply);
      }
      catch (Exception e)
      {
        status = 400;
        reply = new JsonObject { ["detail"] = e.Message };
      }
      Console.WriteLine("{0} {1} -> {2}", ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, status);
      byte[] body = Encoding.UTF8.GetBytes(reply == null ? "{}" : reply.ToJsonString());
      ctx.Response.StatusCode = status;
      ctx.Response.ContentType = "application/json";
      ctx.Response.OutputStream.Write(body, 0, body.Length);
      ctx.Response.Close();
    }
  }

  static int Handle(HttpListenerRequest req, out JsonNode reply)
  {
    string method = req.HttpMethod;
    string path = req.Url.AbsolutePath;
    var form = HttpUtility.ParseQueryString(new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd());
    JsonObject players = state["players"].AsObject();
    reply = null;

    if (path == "/token/" && method == "POST")
    {
      if (new[] { "client_id", "client_secret", "username", "password" }.Any(k => string.IsNullOrEmpty(form[k])))
        return 401;
      string token = Guid.NewGuid().ToString("N");
      long expires = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
      state["tokens"][token] = expires;
      Save();
      reply = new JsonObject { ["access_token"] = token, ["expires_in"] = 3600 };
      return 200;
    }
    if (path == "/check_version/" && method == "GET")
    {
      Version client, min = Version.Parse((string)state["min_version"] ?? "0.0");
      bool ok = Version.TryParse(req.Headers["X-App-Version"], out client) && client >= min;
      reply = new JsonObject { ["is_compatible"] = ok };
      return 200;
    }
    if (path == "/trial/status/" && method == "POST")
    {
      // Trials are never granted here.
      reply = new JsonObject { ["trial_valid"] = false };
      return 200;
    }
    if (path == "/player/" && method == "POST")
    {
      string name = form["username"];
      if (string.IsNullOrEmpty(name))
        return 400;
      players[name] ??= new JsonObject { ["session_id"] = "", ["game_data"] = null, ["mbox_real"] = false, ["read_notifs"] = new JsonArray() };
      string code = random.Next(100000, 1000000).ToString();
      players[name]["vcode"] = code;
      Save();
      Console.WriteLine("verification code for {0}: {1} (first_resend={2})", name, code, form["first_resend"]);
      reply = new JsonObject { ["username"] = name };
      return 201;
    }

    Match m = Regex.Match(path, "^/player/([^/]+)/(verify/|is_subbed/|mbox/|notifs/|notifs/mark_read/)?$");
    if (!m.Success)
      return 404;
    string action = m.Groups[2].Value;
    // All but verify need a live access token.
    string auth = req.Headers["Authorization"] ?? "";
    JsonNode expiry = auth.StartsWith("Bearer ") ? state["tokens"][auth.Substring(7)] : null;
    if (action != "verify/" && (expiry == null || (long)expiry < DateTimeOffset.UtcNow.ToUnixTimeSeconds()))
      return 401;
    JsonObject player = players[m.Groups[1].Value] as JsonObject;
    if (player == null)
      return 404;

    if (action == "verify/" && method == "POST")
    {
      bool valid = !string.IsNullOrEmpty((string)player["vcode"]) && (string)player["vcode"] == form["vcode"];
      reply = new JsonObject { ["is_valid"] = valid };
      if (valid)
      {
        string session = Guid.NewGuid().ToString("N");
        player["vcode"] = "";
        player["session_id"] = session;
        reply["session_id"] = session;
        Save();
      }
      return 200;
    }

    // Everything below needs the player's session.
    string sessionId = (string)player["session_id"];
    if (string.IsNullOrEmpty(sessionId) || req.Headers["X-Session-Id"] != sessionId)
      return 403;

    if (action == "" && method == "PUT")
    {
      player["game_data"] = JsonNode.Parse(form["game_data"]);
      Save();
      reply = new JsonObject { ["username"] = m.Groups[1].Value, ["game_data"] = player["game_data"].DeepClone() };
      return 200;
    }
    if (action == "is_subbed/" && method == "GET")
    {
      // Subscriptions are never granted here, force_subbed included.
      reply = new JsonObject
      {
        ["subscription"] = new JsonObject { ["is_subscribed"] = false },
        ["game_data"] = player["game_data"]?.DeepClone()
      };
      return 200;
    }
    if (action == "mbox/" && method == "GET")
    {
      // force_unreal sets whether the player's box is a real one; it is kept for later asks.
      string force = req.QueryString["force_unreal"];
      if (force != null)
      {
        player["mbox_real"] = force == "0";
        Save();
      }
      reply = new JsonObject { ["is_subscribed"] = false, ["is_real"] = (bool)player["mbox_real"] };
      return 200;
    }
    if (action == "notifs/mark_read/" && method == "POST")
    {
      JsonArray read = player["read_notifs"].AsArray();
      foreach (string id in form["read_notifs"].Split(',', StringSplitOptions.RemoveEmptyEntries))
        if (!read.Any(n => (int)n == int.Parse(id)))
          read.Add(int.Parse(id));
      Save();
      action = "notifs/";
      method = "GET";
    }
    if (action == "notifs/" && method == "GET")
    {
      // The notifications this player has not marked read.
      var read = player["read_notifs"].AsArray().Select(n => (int)n).ToList();
      var list = new JsonArray();
      foreach (JsonNode n in state["notifications"].AsArray())
        if (!read.Contains((int)n["id"]))
          list.Add(n.DeepClone());
      reply = new JsonObject { ["notifications"] = list, ["server_time"] = DateTime.UtcNow.ToString("o") };
      return 200;
    }
    return 405;
  }

  static void Save()
  {
    if (dataFile != null)
      File.WriteAllText(dataFile, state.ToJsonString());
  }
}
