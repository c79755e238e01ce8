// Stand-in for the game's own REST server (the one PRISAREN.API talks to): an HttpListener on loopback
// keeping accounts, sessions, players and their lists, runs, castles, hex and tile meshes and purchases in memory.
// Its world starts from world.json beside it: a few castles (free or held by another account) and forests.
// It answers every route the client calls, from what was sent to it. It has no admin password (the admin
// route always refuses) and cannot reach Google Play, the App Store or Strava, so it confirms no receipt and links no Strava account.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class StandInGameServer
    {
        public const int MIN_PASSWORD_LENGTH = 8;

        // How long an access token lives before the client must refresh it.
        public TimeSpan AccessTokenLifetime = TimeSpan.FromHours(1);

        // Mails the server "sent" (password reset codes), newest last.
        public readonly List<string> Outbox = new List<string>();

        class Account
        {
            public string id;
            public string email;
            public string username;
            public string salt;
            public string passwordHash;
            public string resetCode;
            public JObject player = new JObject();
            public Dictionary<string, JToken> lists = new Dictionary<string, JToken>();
            public JArray runs = new JArray();
        }

        class Session
        {
            public Account account;
            public DateTime expiresAt;
        }

        class Reply
        {
            public int status;
            public string body;
            public string contentType = "application/json";

            public Reply(int status, object body)
            {
                this.status = status;
                this.body = body is string ? (string) body : JsonConvert.SerializeObject(body);
            }
        }

        // Lists a player keeps under /player/<route>, with the JSON key they travel under.
        static readonly Dictionary<string, string> PlayerLists = new Dictionary<string, string>
        {
            { "districts", "districts" },
            { "player-hexes", "playerHexes" },
            { "upgrades", "upgrades" },
            { "tutorial-flags", "tutorialFlags" },
            { "premiums", "premiums" },
        };

        static readonly string[] PlayerFields =
        {
            "email", "username", "gems", "science", "coins", "lifetimeCoins", "era", "globalCoinMultiplier",
            "minorGameVersion", "majorGameVersion", "hearts", "lastHeartAt", "lastUpdatedAt", "useImperial", "stravaAccessToken"
        };

        readonly object gate = new object();
        readonly List<Account> accounts = new List<Account>();
        readonly Dictionary<string, Session> accessTokens = new Dictionary<string, Session>();
        readonly Dictionary<string, Account> refreshTokens = new Dictionary<string, Account>();
        readonly Dictionary<string, Account> stravaStates = new Dictionary<string, Account>();
        readonly Dictionary<string, JObject> castles = new Dictionary<string, JObject>();
        readonly Dictionary<string, JObject> forests = new Dictionary<string, JObject>();
        readonly Dictionary<string, JObject> hexes = new Dictionary<string, JObject>();
        readonly Dictionary<string, JObject> tiles = new Dictionary<string, JObject>();
        readonly Dictionary<string, JObject> purchases = new Dictionary<string, JObject>();

        HttpListener listener;
        Thread thread;

        public string Url { get; private set; }

        public StandInGameServer()
        {
            using (var stream = typeof(StandInGameServer).Assembly.GetManifestResourceStream("GameServer/world.json"))
            using (var reader = new StreamReader(stream))
            {
                var world = JObject.Parse(reader.ReadToEnd());
                foreach (JObject castle in world["castles"]) castles[Key((int) castle["x"], (int) castle["y"])] = castle;
                foreach (JObject forest in world["forests"]) forests[Key((int) forest["x"], (int) forest["y"])] = forest;
            }
        }

        // urlPrefix like "http://127.0.0.1:8080/"
        public void Start(string urlPrefix)
        {
            if (!urlPrefix.EndsWith("/")) urlPrefix += "/";
            Url = urlPrefix.TrimEnd('/');
            listener = new HttpListener();
            listener.Prefixes.Add(urlPrefix);
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "StandInGameServer" };
            thread.Start();
        }

        public void Stop()
        {
            if (listener == null) return;
            listener.Close();
            listener = null;
        }

        void Loop()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                lock (gate)
                {
                    reply = Route(context.Request.HttpMethod, context.Request.Url, context.Request.Headers["Authorization"], body);
                }
            }
            catch (JsonException e)
            {
                reply = Error(400, "BadRequest", e.Message);
            }
            catch (Exception e)
            {
                reply = Error(500, "ServerError", e.Message);
            }

            try
            {
                var bytes = Encoding.UTF8.GetBytes(reply.body);
                context.Response.StatusCode = reply.status;
                context.Response.ContentType = reply.contentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        static Reply Error(int status, string error, string message)
        {
            return new Reply(status, new JObject { { "error", error }, { "message", message } });
        }

        static Reply Ok(object body)
        {
            return new Reply(200, body);
        }

        Reply Route(string method, Uri url, string authorization, string body)
        {
            var parts = url.AbsolutePath.Trim('/').Split('/').Select(p => Uri.UnescapeDataString(p.Replace("+", " "))).ToArray();
            var query = ParseQuery(url.Query);
            var path = string.Join("/", parts);

            if (method == "GET" && path == "ping") return Ok(new JObject { { "status", "ok" } });
            if (method == "POST" && path == "players") return Signup(Parse(body));
            if (method == "GET" && parts.Length == 2 && parts[0] == "player-username") return FindUsername(parts[1]);
            if (method == "POST" && path == "sessions") return Login(Parse(body));
            if (method == "POST" && path == "sessions/refresh") return Refresh(Parse(body));
            if (method == "POST" && path == "player/password/forgot") return ForgotPassword(Parse(body));
            if (method == "POST" && path == "player/password/update") return UpdatePassword(Parse(body));
            if (method == "GET" && path == "admin/player") return Error(401, "Authentication.NotAuthorized", "No admin access on this server");
            if (method == "GET" && path == "strava/authorize") return StravaAuthorize(query);

            if (method == "GET" && parts.Length == 3 && parts[0] == "castle") return FindCastle(parts[1], parts[2]);
            if (method == "GET" && path == "castles") return Ok(new JObject { { "castles", new JArray(InBounds(castles, query)) } });
            if (method == "GET" && path == "forests") return Ok(new JObject { { "forests", new JArray(InBounds(forests, query)) } });
            if (method == "GET" && path == "things-on-hexes") return ThingsOnHexes(query);
            if (method == "GET" && path == "hexes") return Ok(new JObject { { "hexes", new JArray(InBounds(hexes, query)) } });
            if (method == "POST" && path == "hexes") return SaveMesh(hexes, Parse(body), false);
            if (method == "GET" && path == "tile") return FindTile(query);
            if (method == "POST" && path == "tiles") return SaveMesh(tiles, Parse(body), true);

            var isPlayerRoute = parts[0] == "player" || (parts.Length == 4 && parts[0] == "castle" && parts[3] == "captures");
            if (!isPlayerRoute) return Error(404, "NotFound", "No route " + method + " /" + path);

            // everything below needs a session
            Session session;
            if (string.IsNullOrEmpty(authorization) || !accessTokens.TryGetValue(authorization, out session))
                return Error(401, "Authentication.NotAuthorized", "Not logged in");
            if (session.expiresAt < DateTime.UtcNow)
                return Error(401, "Authentication.AccessTokenExpired", "Access token expired");
            var account = session.account;

            if (parts[0] == "castle" && method == "POST") return Capture(account, parts[1], parts[2]);
            if (method == "GET" && path == "player") return Ok(new JObject { { "player", PlayerJson(account) } });
            if (method == "PUT" && path == "player") return UpdatePlayer(account, Parse(body));
            if (method == "GET" && path == "player/castles")
                return Ok(new JObject { { "castles", new JArray(castles.Values.Where(c => (string) c["ownerUsername"] == account.username)) } });
            if (method == "GET" && path == "player/runs") return Ok(new JObject { { "runs", account.runs } });
            if (method == "POST" && path == "player/runs")
            {
                account.runs.Add(Parse(body));
                return new Reply(201, new JObject());
            }
            if (method == "POST" && path == "player/strava")
            {
                var state = NewToken();
                stravaStates[state] = account;
                return Ok(new JObject { { "temporaryIdentifier", state } });
            }
            if (method == "POST" && path == "player/google-play/purchases") return Purchase(account, Parse(body), "google-play", "token");
            if (method == "POST" && path == "player/itunes/purchases") return Purchase(account, Parse(body), "itunes", "receipt");

            string key;
            if (parts.Length == 2 && PlayerLists.TryGetValue(parts[1], out key))
            {
                if (method == "GET")
                {
                    JToken list;
                    return Ok(new JObject { { key, account.lists.TryGetValue(key, out list) ? list.DeepClone() : new JArray() } });
                }
                if (method == "PUT")
                {
                    var list = Parse(body)[key] as JArray ?? new JArray();
                    account.lists[key] = list;
                    return Ok(new JObject { { key, list.DeepClone() } });
                }
            }

            return Error(404, "NotFound", "No route " + method + " /" + path);
        }

        // --- accounts and sessions

        Reply Signup(JObject body)
        {
            var email = (string) body["email"];
            var username = (string) body["username"];
            var password = (string) body["password"];

            if (string.IsNullOrEmpty(email) || !email.Contains("@"))
                return Error(400, "Validation.InvalidEmail", "A valid email is required");
            if (string.IsNullOrEmpty(username))
                return Error(400, "Validation.InvalidUsername", "A username is required");
            if (password == null || password.Length < MIN_PASSWORD_LENGTH)
                return Error(400, "Authentication.InvalidPassword", "The password needs at least " + MIN_PASSWORD_LENGTH + " characters");
            if (FindByEmail(email) != null || FindByUsername(username) != null)
                return Error(409, "Authentication.UserAlreadyExists", "Username or email already used");

            var account = new Account { id = Guid.NewGuid().ToString(), email = email, username = username };
            SetPassword(account, password);
            CopyPlayerFields(body, account.player);
            accounts.Add(account);

            return new Reply(201, new JObject { { "player", PlayerJson(account) } });
        }

        Reply FindUsername(string username)
        {
            var account = FindByUsername(username);
            if (account == null) return Error(404, "NotFound", "No player with this username");
            return Ok(new JObject { { "username", account.username } });
        }

        Reply Login(JObject body)
        {
            var account = FindByEmail((string) body["email"]);
            var password = (string) body["password"];
            if (account == null || password == null || Hash(account.salt, password) != account.passwordHash)
                return Error(401, "Authentication.NotAuthorized", "Wrong email or password");

            return Ok(NewSession(account));
        }

        Reply Refresh(JObject body)
        {
            var refreshToken = (string) body["refreshToken"];
            Account account;
            if (refreshToken == null || !refreshTokens.TryGetValue(refreshToken, out account))
                return Error(401, "Authentication.NotAuthorized", "Unknown refresh token");

            refreshTokens.Remove(refreshToken);
            return Ok(NewSession(account));
        }

        JObject NewSession(Account account)
        {
            var accessToken = NewToken();
            var refreshToken = NewToken();
            accessTokens[accessToken] = new Session { account = account, expiresAt = DateTime.UtcNow + AccessTokenLifetime };
            refreshTokens[refreshToken] = account;
            return new JObject { { "accessToken", accessToken }, { "refreshToken", refreshToken } };
        }

        Reply ForgotPassword(JObject body)
        {
            var account = FindByEmail((string) body["email"]);
            if (account == null) return Error(404, "NotFound", "No player with this email");

            account.resetCode = RandomNumberGenerator.GetInt32(0, 1000000).ToString("000000");
            var mail = "To: " + account.email + " - Your Run An Empire password reset code is " + account.resetCode;
            Outbox.Add(mail);
            Console.WriteLine("[StandInGameServer] mail " + mail);
            return Ok(new JObject());
        }

        Reply UpdatePassword(JObject body)
        {
            var account = FindByEmail((string) body["email"]);
            var code = (string) body["confirmationCode"];
            var password = (string) body["newPassword"];
            if (account == null || account.resetCode == null || code != account.resetCode)
                return Error(400, "Authentication.InvalidConfirmationCode", "Wrong confirmation code");
            if (password == null || password.Length < MIN_PASSWORD_LENGTH)
                return Error(400, "Authentication.InvalidPassword", "The password needs at least " + MIN_PASSWORD_LENGTH + " characters");

            SetPassword(account, password);
            account.resetCode = null;
            foreach (var token in accessTokens.Where(t => t.Value.account == account).Select(t => t.Key).ToList()) accessTokens.Remove(token);
            foreach (var token in refreshTokens.Where(t => t.Value == account).Select(t => t.Key).ToList()) refreshTokens.Remove(token);
            return Ok(new JObject());
        }

        Account FindByEmail(string email)
        {
            return email == null ? null : accounts.Find(a => string.Equals(a.email, email.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        Account FindByUsername(string username)
        {
            return username == null ? null : accounts.Find(a => string.Equals(a.username, username, StringComparison.OrdinalIgnoreCase));
        }

        static void SetPassword(Account account, string password)
        {
            account.salt = NewToken();
            account.passwordHash = Hash(account.salt, password);
        }

        static string Hash(string salt, string password)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + ":" + password)));
            }
        }

        static string NewToken()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        }

        // --- the player

        JObject PlayerJson(Account account)
        {
            var player = (JObject) account.player.DeepClone();
            player["email"] = account.email;
            player["username"] = account.username;
            return player;
        }

        Reply UpdatePlayer(Account account, JObject body)
        {
            var email = (string) body["email"];
            var username = (string) body["username"];
            if (!string.IsNullOrEmpty(username) && !string.Equals(username, account.username, StringComparison.OrdinalIgnoreCase))
            {
                if (FindByUsername(username) != null) return Error(409, "UsernameTaken", "Username already used");
            }
            if (!string.IsNullOrEmpty(email) && !string.Equals(email, account.email, StringComparison.OrdinalIgnoreCase))
            {
                if (FindByEmail(email) != null) return Error(409, "Authentication.UserAlreadyExists", "Email already used");
            }

            // renaming moves the castles along
            if (!string.IsNullOrEmpty(username) && username != account.username)
            {
                foreach (var castle in castles.Values.Where(c => (string) c["ownerUsername"] == account.username)) castle["ownerUsername"] = username;
                account.username = username;
            }
            if (!string.IsNullOrEmpty(email)) account.email = email;
            CopyPlayerFields(body, account.player);

            return Ok(new JObject { { "player", PlayerJson(account) } });
        }

        static void CopyPlayerFields(JObject from, JObject to)
        {
            foreach (var field in PlayerFields)
            {
                if (field == "email" || field == "username") continue;
                JToken value;
                if (from.TryGetValue(field, out value)) to[field] = value.DeepClone();
            }
        }

        Reply Purchase(Account account, JObject body, string store, string receiptField)
        {
            var receipt = (string) body[receiptField];
            if (string.IsNullOrEmpty(receipt)) return Error(400, "Purchase.MissingReceipt", "No receipt sent");

            var key = store + ":" + receipt;
            if (purchases.ContainsKey(key)) return Error(409, "Purchase.AlreadyUsed", "This receipt was already sent");

            body["playerId"] = account.id;
            body["verified"] = false;
            purchases[key] = body;
            // nothing here can ask the store about the receipt, so it is never confirmed
            return Error(402, "Purchase.NotVerified", "The store did not confirm this receipt");
        }

        Reply StravaAuthorize(Dictionary<string, string> query)
        {
            string state;
            if (!query.TryGetValue("state", out state) || !stravaStates.ContainsKey(state))
                return Error(404, "NotFound", "Unknown link request");

            stravaStates.Remove(state);
            return new Reply(503, "<html><body>Strava can't be reached from this server: your account is not linked.</body></html>") { contentType = "text/html" };
        }

        // --- the map

        Reply FindCastle(string x, string y)
        {
            JObject castle;
            if (!castles.TryGetValue(Key(int.Parse(x), int.Parse(y)), out castle)) return Error(404, "NotFound", "No castle there");
            return Ok(new JObject { { "castle", castle.DeepClone() } });
        }

        Reply Capture(Account account, string x, string y)
        {
            var cx = int.Parse(x);
            var cy = int.Parse(y);
            var castle = new JObject
            {
                { "x", cx },
                { "y", cy },
                { "ownerUsername", account.username },
                { "lastCaptureTimestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds() }
            };
            castles[Key(cx, cy)] = castle;
            return new Reply(201, new JObject { { "castle", castle.DeepClone() } });
        }

        Reply ThingsOnHexes(Dictionary<string, string> query)
        {
            var things = new JArray();
            foreach (var castle in InBounds(castles, query)) things.Add(new JObject { { "castle", castle } });
            foreach (var forest in InBounds(forests, query)) things.Add(new JObject { { "forest", forest } });
            return Ok(new JObject { { "thingsOnHexes", things } });
        }

        Reply FindTile(Dictionary<string, string> query)
        {
            JObject tile;
            var key = Key(int.Parse(query["x"]), int.Parse(query["y"])) + ":" + int.Parse(query["zoom"]);
            if (!tiles.TryGetValue(key, out tile)) return Error(404, "NotFound", "No tile there");
            return Ok(new JObject { { "tile", tile.DeepClone() } });
        }

        static Reply SaveMesh(Dictionary<string, JObject> store, JObject body, bool withZoom)
        {
            var key = Key((int) body["x"], (int) body["y"]) + (withZoom ? ":" + (int) body["zoom"] : "");
            store[key] = body;
            return new Reply(201, new JObject());
        }

        static IEnumerable<JToken> InBounds(Dictionary<string, JObject> store, Dictionary<string, string> query)
        {
            int minX = int.Parse(query["minX"]), maxX = int.Parse(query["maxX"]);
            int minY = int.Parse(query["minY"]), maxY = int.Parse(query["maxY"]);
            return store.Values
                .Where(o => (int) o["x"] >= minX && (int) o["x"] <= maxX && (int) o["y"] >= minY && (int) o["y"] <= maxY)
                .Select(o => o.DeepClone())
                .ToList();
        }

        static string Key(int x, int y)
        {
            return x + "_" + y;
        }

        static JObject Parse(string body)
        {
            return string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                var name = Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i));
                result[name] = i < 0 ? "" : Uri.UnescapeDataString(pair.Substring(i + 1).Replace("+", " "));
            }
            return result;
        }
    }
}
