using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
    // Serves a site folder with serve.sh on a free loopback port for the tests of one class.
    public class Site : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly string Folder;
        public readonly string Url;
        private readonly Process server;
        private readonly Encoding encoding;

        protected Site(string folder, string encoding)
        {
            this.encoding = Encoding.GetEncoding(encoding);
            Folder = Path.Combine(Root, folder);
            // Port 0 lets the system pick a free loopback port. The listener is stopped at once so
            // serve.sh can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            // The folder is passed relative to Root, which is also the working directory.
            server = Process.Start(new ProcessStartInfo("bash", "serve.sh " + folder + " " + port) { WorkingDirectory = Root, UseShellExecute = false });
            // Polls every 500 ms. The filter stops catching at i == 120, so after about 60 s of
            // failures the WebException ends the constructor.
            for (int i = 0; ; i++)
            {
                try { Get("Default.aspx"); return; }
                catch (WebException) when (i < 120) { Thread.Sleep(500); }
            }
        }

        public string Get(string path)
        {
            return new WebClient { Encoding = encoding }.DownloadString(Url + path);
        }

        // Posts one file as Chromium does: an unquoted WebKit boundary and the bare file name.
        public string Upload(string path, string field, string fileName, byte[] content)
        {
            // Fixed boundary, sent unquoted in the Content-Type. Content must never hold a CRLF
            // followed by "--" and this boundary.
            string boundary = "----WebKitFormBoundary7MA4YWxkTrZu0gW";
            var body = new MemoryStream();
            byte[] head = Encoding.ASCII.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] tail = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(head, 0, head.Length);
            body.Write(content, 0, content.Length);
            body.Write(tail, 0, tail.Length);
            var client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
            return encoding.GetString(client.UploadData(Url + path, body.ToArray()));
        }

        public void Dispose()
        {
            // Sends TERM to serve.sh, then waits at most 10 s. The process is left running if it
            // takes longer.
            Process.Start("kill", "-TERM " + server.Id).WaitForExit();
            server.WaitForExit(10000);
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries to the first folder holding serve.sh. Past the
            // file-system root, GetDirectoryName gives null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "serve.sh")))
            {
                // BaseDirectory ends with a separator, and without the trim GetDirectoryName would
                // only strip that separator and never go up.
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }
    }

    public class ExampleSite : Site
    {
        public ExampleSite() : base("example", "gb2312") { }
    }

    public class EditorSite : Site
    {
        public EditorSite() : base("src/XMLEditor/UploadFile", "utf-8") { }
    }
}
