// Stand-in for the game's update and log server: a small HTTP server on the loopback address only.
// GET serves the files of its folder (www/ beside Server.exe): cfg.xml and common.xml, written at
// start for this server's address, the built GameLoader under the GameLoader URL's file name, and
// the language file. A POST to the log URL (a bug report) is recorded in uploaded_logs.txt beside
// Server.exe and printed. At start it points the game at itself: it writes the persisted
// system_config.xml override (the one UpdateMgr reads) into the persistent folder it is given.
//   Server --persistent <folder> [--port <n>] [--wrong-md5] [--no-upload-log] [--slow <ms>] [--down-for <s>]
//   --wrong-md5      common.xml names a GameLoaderMd5 that is not the served file's
//   --no-upload-log  common.xml says NeedUploadLog 0
//   --slow <ms>      the GameLoader download takes that long (time to watch the progress bar's tips)
//   --down-for <s>   writes the override, then listens only after that many seconds (a server down)
// Stop it with Ctrl-C or a kill.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

static class Program
{
    const string GameLoaderFile = "GameLoader.dll";
    const string LanguageFile = "system_lang_cn.txt";
    const string LogPath = "log";
    // Newer than the GameLoaderVersion the game ships in its VersionInfo.xml (1.0.0).
    const string GameLoaderVersion = "1.0.1";
    // The key the game's Driver signs bug reports with (Driver.downloadKey), as the server knows it.
    static readonly byte[] DownloadKey = new byte[8];
    static readonly string[] Tips =
    {
        "小提示：首次进入游戏需要下载少量资源",
        "小提示：在无线网络下更新更省流量",
        "小提示：更新完成后会自动进入游戏",
    };

    static readonly object s_Lock = new object();
    static string s_Folder;
    static int s_SlowMs;

    static int Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        List<string> options = new List<string>(args);
        string persistent = Option(options, "--persistent");
        if (persistent == null)
        {
            Console.Error.WriteLine("usage: Server --persistent <folder> [--port <n>] [--wrong-md5] [--no-upload-log] [--slow <ms>] [--down-for <s>]");
            return 2;
        }
        string port = Option(options, "--port") ?? FreePort().ToString();
        s_SlowMs = int.Parse(Option(options, "--slow") ?? "0");
        int downFor = int.Parse(Option(options, "--down-for") ?? "0");
        string baseUrl = "http://" + IPAddress.Loopback + ":" + port + "/";

        string home = AppDomain.CurrentDomain.BaseDirectory;
        s_Folder = Path.Combine(home, "www");
        Directory.CreateDirectory(s_Folder);
        byte[] loader = File.ReadAllBytes(Path.Combine(home, GameLoaderFile));
        File.WriteAllBytes(Path.Combine(s_Folder, GameLoaderFile), loader);
        string language = File.ReadAllText(Path.Combine(s_Folder, LanguageFile), Encoding.UTF8);

        File.WriteAllText(Path.Combine(s_Folder, "cfg.xml"),
            "<root>\n" +
            "  <parent>" + baseUrl + "common.xml</parent>\n" +
            "  <floatNotice>\n    " + string.Join("\n    ", Tips) + "\n  </floatNotice>\n" +
            "</root>\n");
        File.WriteAllText(Path.Combine(s_Folder, "common.xml"),
            "<root>\n" +
            "  <ProgramVersion>1.0.0</ProgramVersion>\n" +
            "  <ResourceVersion>1.0.0</ResourceVersion>\n" +
            "  <GameLoaderVersion>" + GameLoaderVersion + "</GameLoaderVersion>\n" +
            "  <ProgressBarBgVersion>1.0.0</ProgressBarBgVersion>\n" +
            "  <GameLoaderUrl>" + baseUrl + GameLoaderFile + "</GameLoaderUrl>\n" +
            "  <GameLoaderMd5>" + (options.Contains("--wrong-md5") ? Md5(Encoding.UTF8.GetBytes("not the GameLoader")) : Md5(loader)) + "</GameLoaderMd5>\n" +
            "  <IsCheckGameLoaderMd5>1</IsCheckGameLoaderMd5>\n" +
            "  <UploadLogUrl>" + baseUrl + LogPath + "</UploadLogUrl>\n" +
            "  <NeedUploadLog>" + (options.Contains("--no-upload-log") ? "0" : "1") + "</NeedUploadLog>\n" +
            // The game hashes its language text trimmed (Driver.LoadSystemLanguageContent).
            "  <langMD5>" + Md5(Encoding.UTF8.GetBytes(language.Trim())) + "</langMD5>\n" +
            "  <langUrl>" + baseUrl + LanguageFile + "</langUrl>\n" +
            "</root>\n");

        string config = Path.Combine(Path.GetFullPath(persistent), "RuntimeResource/Config/system_config.xml");
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(baseUrl);
        if (downFor > 0)
        {
            PointGameAt(baseUrl, config);
            Print("down for " + downFor + " s");
            Thread.Sleep(downFor * 1000);
        }
        listener.Start();
        Print("listening on " + baseUrl + ", serving " + s_Folder);
        if (downFor == 0)
        {
            PointGameAt(baseUrl, config);
        }
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            ThreadPool.QueueUserWorkItem(state => Handle(context));
        }
    }

    // The persisted override of the game's system_config.xml: cfg.xml is this server's.
    static void PointGameAt(string baseUrl, string config)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(config));
        File.WriteAllText(config,
            "<config>\n" +
            "  <cfg url=\"" + baseUrl + "cfg.xml\"/>\n" +
            "  <useplatformflag is_use_platform_url=\"0\"/>\n" +
            "  <platformcfg platform_url=\"\"/>\n" +
            "</config>\n");
        Print("game pointed at " + baseUrl + " (" + config + ")");
    }

    static string Option(List<string> options, string name)
    {
        int index = options.IndexOf(name);
        return index >= 0 && index + 1 < options.Count ? options[index + 1] : null;
    }

    static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    static void Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        HttpListenerResponse response = context.Response;
        try
        {
            string name = Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/'));
            if (request.HttpMethod == "POST" && name == LogPath)
            {
                string body;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                Record(body);
                Reply(response, 200, Encoding.UTF8.GetBytes("ok"));
                return;
            }
            string file = Path.Combine(s_Folder, name);
            if (request.HttpMethod != "GET" || name.Contains("..") || name.Contains("/") || !File.Exists(file))
            {
                Print(request.HttpMethod + " " + request.RawUrl + " -> 404");
                Reply(response, 404, Encoding.UTF8.GetBytes("not found"));
                return;
            }
            if (name == GameLoaderFile && s_SlowMs > 0)
            {
                Thread.Sleep(s_SlowMs);
            }
            byte[] content = File.ReadAllBytes(file);
            Print("GET " + request.RawUrl + " -> 200, " + content.Length + " bytes");
            Reply(response, 200, content);
        }
        catch (Exception e)
        {
            Print("error: " + e.Message);
            response.Abort();
        }
    }

    static void Reply(HttpListenerResponse response, int status, byte[] content)
    {
        response.StatusCode = status;
        response.ContentLength64 = content.Length;
        response.OutputStream.Write(content, 0, content.Length);
        response.Close();
    }

    // A bug report: serverId, bug, force, time, verify (url-encoded form fields).
    static void Record(string body)
    {
        Dictionary<string, string> fields = new Dictionary<string, string>();
        foreach (string pair in body.Split('&'))
        {
            int equals = pair.IndexOf('=');
            if (equals > 0)
            {
                fields[WebUtility.UrlDecode(pair.Substring(0, equals))] = WebUtility.UrlDecode(pair.Substring(equals + 1));
            }
        }
        string serverId, force, time, verify;
        fields.TryGetValue("serverId", out serverId);
        fields.TryGetValue("force", out force);
        fields.TryGetValue("time", out time);
        fields.TryGetValue("verify", out verify);
        string key = string.Join(",", Array.ConvertAll(DownloadKey, b => b.ToString()));
        string expected = Md5(Encoding.UTF8.GetBytes(serverId + force + time + key));
        StringBuilder text = new StringBuilder("bug report received:\n");
        foreach (KeyValuePair<string, string> field in fields)
        {
            text.Append("  ").Append(field.Key).Append(": ").Append(field.Value.TrimEnd('\n').Replace("\n", "\n    ")).Append('\n');
        }
        text.Append("  verify ").Append(verify == expected ? "matches" : "does NOT match").Append(" MD5(serverId, force, time, key)");
        lock (s_Lock)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uploaded_logs.txt"), body + "\n");
        }
        Print(text.ToString());
    }

    static string Md5(byte[] data)
    {
        using (MD5 md5 = MD5.Create())
        {
            return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", string.Empty).ToLower();
        }
    }

    static void Print(string line)
    {
        lock (s_Lock)
        {
            Console.WriteLine("[Server] " + line);
        }
    }
}
