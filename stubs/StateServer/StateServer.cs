// Stand-in for the game's remote state and friends services and their sign-in: a small HTTP server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace StandIn {
  // Routes: GET /login?user=NAME signs NAME in; a POST with Input and GameId is the state service;
  // a POST with method and value is the friends service. All state is kept in memory.
  public class StateServer {
    // The signed-in user; null or empty when nobody is.
    public string User;
    // The game whose stage 0, difficulty 0 state is a user's avatar, sent for each friend; the first game added when null.
    public string AvatarGame;
    public int Port;

    private Dictionary<string, string> keys = new Dictionary<string, string>();
    private Dictionary<string, int> balances = new Dictionary<string, int>();
    private Dictionary<string, List<string>> friends = new Dictionary<string, List<string>>();
    private Dictionary<string, string> states = new Dictionary<string, string>();
    private Dictionary<string, Dictionary<string, int>> scores = new Dictionary<string, Dictionary<string, int>>();
    private HttpListener listener;
    private Thread thread;

    public void AddGame(string gameId, string key) {
      lock (this) {
        keys[gameId] = key;
        if (AvatarGame == null) AvatarGame = gameId;
      }
    }

    public int Balance(string user) {
      lock (this) { int b; return balances.TryGetValue(user, out b) ? b : 0; }
    }

    public void SetBalance(string user, int balance) {
      lock (this) balances[user] = balance;
    }

    public void AddFriend(string user, string friend) {
      lock (this) {
        if (!friends.ContainsKey(user)) friends[user] = new List<string>();
        friends[user].Add(friend);
      }
    }

    // The saved state (the XML sent inside <data>), or null.
    public string State(string user, string gameId, string stage, string difficulty) {
      lock (this) { string s; return states.TryGetValue(user + "|" + gameId + "|" + stage + "|" + difficulty, out s) ? s : null; }
    }

    public void SetState(string user, string gameId, string stage, string difficulty, string xml) {
      lock (this) states[user + "|" + gameId + "|" + stage + "|" + difficulty] = xml;
    }

    // Keeps a user's best score for a game, stage and difficulty.
    public void AddScore(string user, string gameId, string stage, string difficulty, int score) {
      lock (this) {
        string board = gameId + "|" + stage + "|" + difficulty;
        if (!scores.ContainsKey(board)) scores[board] = new Dictionary<string, int>();
        int old;
        if (!scores[board].TryGetValue(user, out old) || score > old) scores[board][user] = score;
      }
    }

    // <standin user=".." avatarGame=".."> with <game id key/>, <account user balance><friend>NAME</friend></account>,
    // <state user game stage difficulty>XML</state> and <score user game stage difficulty value/> children.
    public void Load(string file) {
      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      doc.Load(file);
      XmlElement root = doc.DocumentElement;
      if (root.HasAttribute("user")) User = root.GetAttribute("user");
      foreach (XmlElement e in root.SelectNodes("game")) AddGame(e.GetAttribute("id"), e.GetAttribute("key"));
      if (root.HasAttribute("avatarGame")) AvatarGame = root.GetAttribute("avatarGame");
      foreach (XmlElement e in root.SelectNodes("account")) {
        if (e.HasAttribute("balance")) SetBalance(e.GetAttribute("user"), int.Parse(e.GetAttribute("balance")));
        foreach (XmlElement f in e.SelectNodes("friend")) AddFriend(e.GetAttribute("user"), f.InnerText);
      }
      foreach (XmlElement e in root.SelectNodes("state")) {
        SetState(e.GetAttribute("user"), e.GetAttribute("game"), e.GetAttribute("stage"), e.GetAttribute("difficulty"), e.InnerXml.Trim());
      }
      foreach (XmlElement e in root.SelectNodes("score")) {
        AddScore(e.GetAttribute("user"), e.GetAttribute("game"), e.GetAttribute("stage"), e.GetAttribute("difficulty"), int.Parse(e.GetAttribute("value")));
      }
    }

    // Port 0 takes a free port; Port tells which.
    public void Start(int port) {
      if (port == 0) {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
      }
      Port = port;
      listener = new HttpListener();
      listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
      listener.Start();
      thread = new Thread(loop);
      thread.IsBackground = true;
      thread.Start();
    }

    public void Stop() {
      listener.Stop();
      listener.Close();
      thread.Join();
    }

    private void loop() {
      while (true) {
        HttpListenerContext ctx;
        try {
          ctx = listener.GetContext();
        } catch (Exception) {
          return;
        }
        serve(ctx);
      }
    }

    private void serve(HttpListenerContext ctx) {
      int status = 200;
      string reply;
      try {
        NameValueCollection form = new NameValueCollection();
        if (ctx.Request.HasEntityBody) {
          using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) form = HttpUtility.ParseQueryString(reader.ReadToEnd());
        }
        lock (this) {
          if (ctx.Request.Url.AbsolutePath == "/login") {
            User = ctx.Request.QueryString["user"];
            reply = "Signed in: " + User;
          } else if (form["Input"] != null) {
            reply = stateService(form["GameId"], form["Input"]);
          } else if (form["method"] != null) {
            reply = friendsService(form["method"], form["value"]);
          } else {
            status = 404;
            reply = "Not found";
          }
        }
      } catch (Exception e) {
        status = 400;
        reply = e.Message;
      }
      byte[] body = Encoding.UTF8.GetBytes(reply);
      ctx.Response.StatusCode = status;
      ctx.Response.ContentType = "text/plain; charset=utf-8";
      ctx.Response.ContentLength64 = body.Length;
      ctx.Response.OutputStream.Write(body, 0, body.Length);
      ctx.Response.Close();
    }

    // The state service: the request and the reply are <root method=".."> documents, XOR'd with the game's key, in base64.
    private string stateService(string gameId, string input) {
      string key;
      if (gameId == null || !keys.TryGetValue(gameId, out key)) throw new Exception("Unknown GameId [" + gameId + "]");
      XmlDocument request = new XmlDocument();
      request.XmlResolver = null;
      request.LoadXml(xor(input, key));
      XmlElement root = request.DocumentElement;
      string method = root.GetAttribute("method");
      string stage = text(root, "stage");
      string difficulty = text(root, "difficulty");
      XmlDocument reply = new XmlDocument();
      XmlElement answer = reply.CreateElement("root");
      reply.AppendChild(answer);
      answer.SetAttribute("method", method);

      if (method == "isuserloggedin") {
        add(answer, "username", User ?? "");
      } else if (method == "getloginurl") {
        add(answer, "loginurl", "http://127.0.0.1:" + Port + "/login");
      } else if (method == "gettoplist") {
        XmlElement data = add(answer, "data", null);
        Dictionary<string, int> board;
        if (scores.TryGetValue(gameId + "|" + stage + "|" + difficulty, out board)) {
          foreach (KeyValuePair<string, int> s in board.OrderByDescending(s => s.Value)) {
            XmlElement score = add(data, "score", null);
            score.SetAttribute("user", s.Key);
            score.SetAttribute("score", s.Value.ToString());
          }
        }
      } else if (string.IsNullOrEmpty(User)) {
        return error("User not logged in", key);
      } else if (method == "savestate") {
        XmlNode data = root.SelectSingleNode("data");
        if (data == null) return error("No data to save", key);
        SetState(User, gameId, stage, difficulty, data.InnerXml.Trim());
      } else if (method == "getstate") {
        // the saved document as it was sent, so its root (<save>) names the value the client reads
        XmlElement data = add(answer, "data", null);
        string saved = State(User, gameId, stage, difficulty);
        if (saved != null) data.InnerXml = saved;
      } else {
        return error("Unknown method [" + method + "]", key);
      }
      return xor(reply.OuterXml, key, true);
    }

    // The friends service: plain XML replies; the user is the signed-in one.
    private string friendsService(string method, string value) {
      if (string.IsNullOrEmpty(User)) return error("User not logged in", null);
      int balance = Balance(User);
      XmlDocument reply = new XmlDocument();
      XmlElement answer = reply.CreateElement("root");
      reply.AppendChild(answer);
      answer.SetAttribute("method", method);

      if (method == "friendshiplist") {
        XmlElement data = add(answer, "data", null);
        List<string> names;
        if (friends.TryGetValue(User, out names)) {
          foreach (string name in names) add(data, "friend", State(name, AvatarGame, "0", "0") ?? "").SetAttribute("user", name);
        }
        return reply.OuterXml;
      }
      if (method == "deposit" || method == "withdraw") {
        int amount;
        if (!int.TryParse(value, out amount) || amount < 0) return error("Invalid amount [" + value + "]", null);
        if (method == "withdraw" && amount > balance) return error("Insufficient funds", null);
        balance += method == "deposit" ? amount : -amount;
        SetBalance(User, balance);
      } else if (method != "balance") {
        return error("Unknown method [" + method + "]", null);
      }
      add(answer, "balance", balance.ToString());
      return reply.OuterXml;
    }

    // The first child's text is the client's ErrorText. A null key leaves it plain.
    private static string error(string message, string key) {
      XmlDocument reply = new XmlDocument();
      XmlElement answer = reply.CreateElement("root");
      reply.AppendChild(answer);
      answer.SetAttribute("method", "error");
      add(answer, "message", message);
      return key == null ? reply.OuterXml : xor(reply.OuterXml, key, true);
    }

    private static XmlElement add(XmlElement parent, string name, string text) {
      XmlElement e = parent.OwnerDocument.CreateElement(name);
      if (text != null) e.InnerText = text;
      parent.AppendChild(e);
      return e;
    }

    private static string text(XmlElement parent, string name) {
      XmlNode n = parent.SelectSingleNode(name);
      return n == null ? "" : n.InnerText.Trim();
    }

    // The client's cipher: UTF-8 bytes XOR the key's UTF-8 bytes, carried as base64.
    private static string xor(string text, string key, bool encrypt = false) {
      byte[] bytes = encrypt ? Encoding.UTF8.GetBytes(text) : Convert.FromBase64String(text);
      byte[] k = Encoding.UTF8.GetBytes(key);
      if (k.Length > 0) {
        for (int i = 0; i < bytes.Length; i++) bytes[i] ^= k[i % k.Length];
      }
      return encrypt ? Convert.ToBase64String(bytes) : Encoding.UTF8.GetString(bytes);
    }
  }
}
