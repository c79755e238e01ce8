// Stand-in for the map vector tile service (MapTiler "tilehosting" data/v3 tiles): an HTTP server on loopback.
using System;
using System.Net;
using System.Threading;

namespace TileServer
{
    /// <summary>
    /// Serves GET .../{z}/{x}/{y}.pbf[.pict][?key=...] as Mapbox Vector Tiles encoded on request from its map data.
    /// Listens on loopback only.
    /// </summary>
    public class StandInTileServer
    {
        private readonly MapData data;
        private HttpListener listener;
        private Thread thread;

        public StandInTileServer() : this(MapData.LoadDefault()) { }

        public StandInTileServer(MapData data)
        {
            this.data = data;
        }

        public int requestCount { get; private set; }

        /// <param name="prefix">e.g. "http://127.0.0.1:8090/" (must end in "/")</param>
        public void Start(string prefix)
        {
            var uri = new Uri(prefix);
            if (!uri.IsLoopback)
            {
                throw new ArgumentException("the stand-in tile server listens on loopback only: " + prefix);
            }
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "StandInTileServer" };
            thread.Start();
        }

        public void Stop()
        {
            if (listener == null) { return; }
            listener.Close();
            listener = null;
        }

        private void Serve()
        {
            HttpListener l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Respond(context, 500, "text/plain", System.Text.Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            requestCount++;
            int z, x, y;
            // The key query value is never read, so requests with any key or with none are served;
            // MapTiler's service rejects a missing or invalid key.
            if (context.Request.HttpMethod != "GET" || !TryParseTilePath(context.Request.Url.AbsolutePath, out z, out x, out y))
            {
                Respond(context, 404, "text/plain", System.Text.Encoding.UTF8.GetBytes("no such tile"));
                return;
            }
            byte[] tile = VectorTileEncoder.Encode(data, z, x, y);
            Respond(context, 200, "application/x-protobuf", tile);
        }

        /// <summary>Reads z/x/y from the last three path segments; false when they are not a tile of the pyramid.</summary>
        public static bool TryParseTilePath(string path, out int z, out int x, out int y)
        {
            z = x = y = 0;
            string[] segments = path.Trim('/').Split('/');
            if (segments.Length < 3) { return false; }
            string last = segments[segments.Length - 1];
            int dot = last.IndexOf('.');
            if (dot >= 0) { last = last.Substring(0, dot); }
            if (!int.TryParse(segments[segments.Length - 3], out z) || !int.TryParse(segments[segments.Length - 2], out x) || !int.TryParse(last, out y))
            {
                return false;
            }
            if (z < 0 || z > 22) { return false; }
            int n = 1 << z;
            return x >= 0 && x < n && y >= 0 && y < n;
        }

        private static void Respond(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.OutputStream.Close();
        }
    }
}
