/*
 * Runs the game's start-up through EngineHost against a local HTTP server. A GameObject named
 * Driver gets the Driver component and its SDK init callback, then frames run until a LoaderDriver
 * behaviour appears or a confirm box shows. The server is an HttpListener on a free loopback port
 * that answers from m_Files on a background thread and logs each path and POST body. A system
 * config written into a fresh persistent data folder points the game at it. Tests check what is
 * fetched, saved under RuntimeResource, logged, shown and posted over repeated starts. Dispose
 * closes the listener, resets the host and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Default;
using GameLoader;
using Init.Update;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // The game's start as the Player joins it: a GameObject "Driver" with the Driver component, the
    // SDK's init callback, then frames; the update server is a loopback HttpListener in the test.
    public class DriverTests : IDisposable
    {
        /// <summary>
        /// The output directory, read for GameLoader.dll and Resources/system_lang_cn.txt.
        /// </summary>
        static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Saved so Dispose can restore the persistent path for other tests.
        /// </summary>
        readonly string m_OldPersistent = EngineHost.PersistentDataPath;
        /// <summary>
        /// A unique folder per test instance, used as the persistent data path.
        /// </summary>
        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "driver-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Responses keyed by request path without its leading slash. Changes while the server runs
        /// are made under the m_Requests lock.
        /// </summary>
        readonly Dictionary<string, byte[]> m_Files = new Dictionary<string, byte[]>();
        /// <summary>
        /// Every requested path in arrival order, POSTs included.
        /// </summary>
        readonly List<string> m_Requests = new List<string>();
        /// <summary>
        /// Bodies of POST requests, such as the uploaded bug report.
        /// </summary>
        readonly List<string> m_Posts = new List<string>();
        /// <summary>
        /// Served as GameLoader.dll and expected back byte for byte as the saved gameloader.bytes.
        /// </summary>
        readonly byte[] m_Loader = File.ReadAllBytes(Path.Combine(Base, "GameLoader.dll"));
        readonly int m_Port;
        readonly string m_Url;
        HttpListener m_Listener;

        public DriverTests()
        {
            EngineHost.Reset();
            DriverLogger.Release();
            EngineHost.PersistentDataPath = m_Folder;
            // Binding port 0 lets the OS choose a free port. The probe reads that port and
            // releases it for the HttpListener to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            m_Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_Url = "http://" + IPAddress.Loopback + ":" + m_Port + "/";
            // The persisted override of system_config.xml that UpdateMgr reads: cfg.xml is the test's.
            Directory.CreateDirectory(Path.Combine(m_Folder, "RuntimeResource/Config"));
            File.WriteAllText(Path.Combine(m_Folder, "RuntimeResource/Config/system_config.xml"),
                "<config><cfg url=\"" + m_Url + "cfg.xml\"/><useplatformflag is_use_platform_url=\"0\"/><platformcfg platform_url=\"\"/></config>");
            // cfg.xml names common.xml as its parent. Its first float notice, trimmed, is the "tip
            // one" the progress bar must show.
            m_Files["cfg.xml"] = Encoding.UTF8.GetBytes("<root><parent>" + m_Url + "common.xml</parent><floatNotice>\n tip one \n tip two\n</floatNotice></root>");
            m_Files["GameLoader.dll"] = m_Loader;
        }

        public void Dispose()
        {
            if (m_Listener != null)
            {
                // Closing makes the blocked GetContext throw, which ends the server thread.
                m_Listener.Close();
            }
            EngineHost.Reset();
            DriverLogger.Release();
            EngineHost.PersistentDataPath = m_OldPersistent;
            // A failed delete is ignored so cleanup cannot fail the test.
            try { Directory.Delete(m_Folder, true); } catch (IOException) { }
        }

        static string Md5(object data)
        {
            // Accepts raw bytes, or a string hashed as UTF-8.
            byte[] bytes = data as byte[] ?? Encoding.UTF8.GetBytes((string)data);
            // The result is lowercase hex with no dashes.
            return BitConverter.ToString(MD5.Create().ComputeHash(bytes)).Replace("-", "").ToLower();
        }

        void ServeCommon(string loaderMd5, string lang)
        {
            // Announces GameLoader 1.0.1 with the given MD5 and checking on, plus log upload
            // enabled. The language URL and the MD5 of the trimmed text are included only when
            // lang is given.
            m_Files["common.xml"] = Encoding.UTF8.GetBytes("<root><ProgramVersion>1.0.0</ProgramVersion><ResourceVersion>1.0.0</ResourceVersion>" +
                "<GameLoaderVersion>1.0.1</GameLoaderVersion><ProgressBarBgVersion>1.0.0</ProgressBarBgVersion>" +
                "<GameLoaderUrl>" + m_Url + "GameLoader.dll</GameLoaderUrl><GameLoaderMd5>" + loaderMd5 + "</GameLoaderMd5>" +
                "<IsCheckGameLoaderMd5>1</IsCheckGameLoaderMd5><UploadLogUrl>" + m_Url + "log</UploadLogUrl><NeedUploadLog>1</NeedUploadLog>" +
                (lang == null ? "" : "<langMD5>" + Md5(lang.Trim()) + "</langMD5><langUrl>" + m_Url + "lang.txt</langUrl>") + "</root>");
            if (lang != null)
            {
                m_Files["lang.txt"] = Encoding.UTF8.GetBytes(lang);
            }
        }

        void StartServer()
        {
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(m_Url);
            m_Listener.Start();
            // A background thread, so an open listener never keeps the test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = m_Listener.GetContext();
                        string name = context.Request.Url.AbsolutePath.TrimStart('/');
                        byte[] body = new byte[0];
                        // One lock covers both lists and m_Files; tests take it before reading or
                        // changing them.
                        lock (m_Requests)
                        {
                            m_Requests.Add(name);
                            if (context.Request.HttpMethod == "POST")
                            {
                                // A POST is recorded and answered with status 200 and an empty
                                // body.
                                m_Posts.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
                            }
                            else if (!m_Files.TryGetValue(name, out body))
                            {
                                context.Response.StatusCode = 404;
                                // On a miss TryGetValue sets body to null, so it is reset before
                                // the empty 404 reply is written.
                                body = new byte[0];
                            }
                        }
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // the listener was closed
                }
            }) { IsBackground = true }.Start();
        }

        static GameObject StartGame()
        {
            GameObject go = new GameObject("Driver");
            // The init callback starts the update flow.
            go.AddComponent<Driver>().FnSdkInitSuccess("init ok");
            return go;
        }

        static bool RunUntil(Func<bool> done)
        {
            // Gives up after 10 s of wall time. Each round runs a frame and sleeps 10 ms so
            // downloads on other threads can progress. The final done() is returned for callers to
            // assert.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                EngineHost.Frame();
                Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>
        /// Setup counts as done once a behaviour whose type is named LoaderDriver exists under the
        /// Driver object.
        /// </summary>
        static bool IsSetUp(GameObject go) => go.GetComponentsInChildren<MonoBehaviour>().Any(b => b.GetType().Name == "LoaderDriver");

        /// <summary>
        /// Returns null when the object is absent, which tests use to see a confirm box close.
        /// </summary>
        static string Shown(string path) => GameObject.Find(path)?.GetComponent<Text>().text;

        static void Press(string button)
        {
            // Clicks a confirm-box button with a left-button pointer event.
            GameObject.Find("ConfirmBox(Clone)/Canvas/" + button).GetComponent<Button>()
                .OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        }

        string Persisted(string path) => Path.Combine(m_Folder, "RuntimeResource/" + path);

        [Fact]
        public void FirstStartUpdatesTheGameLoaderAndLanguageThenSetsItUpAndTheSecondLoadsTheSavedOne()
        {
            string lang = File.ReadAllText(Path.Combine(Base, "Resources/system_lang_cn.txt")) + "\n24:新文字";
            ServeCommon(Md5(m_Loader), lang);
            StartServer();

            GameObject go = StartGame();
            Assert.True(RunUntil(() => IsSetUp(go)));
            // The loader is saved as served, and VersionInfo records 1.0.1. The language file is
            // saved with a trailing newline, and the log reports 25 lines.
            Assert.Equal(m_Loader, File.ReadAllBytes(Persisted("Resources/bytes/gameloader.bytes")));
            Assert.Contains("<GameLoaderVersion>1.0.1</GameLoaderVersion>", File.ReadAllText(Persisted("Config/VersionInfo.xml")));
            Assert.Equal(lang + "\n", File.ReadAllText(Persisted("Config/system_lang_cn.txt")));
            Assert.Equal("新文字", Driver.langList[24]);
            Assert.Contains("[Log] [LoaderDriver] Setup cfg.xml: " + Encoding.UTF8.GetString(m_Files["cfg.xml"]), EngineHost.Logs);
            Assert.Contains("[Log] [LoaderDriver] Setup common.xml: " + Encoding.UTF8.GetString(m_Files["common.xml"]), EngineHost.Logs);
            Assert.Contains("[Log] [LoaderDriver] Setup language list: 25 lines, language cn", EngineHost.Logs);
            // The progress bar shows 10% and the first float notice.
            Assert.Equal("10%", Shown("ProgressBar(Clone)/Canvas/Pivot/Label"));
            Assert.Equal("tip one", Shown("ProgressBar(Clone)/Canvas/Pivot/labFloatTip"));

            // The second start: the saved GameLoader and language file are up to date.
            EngineHost.Reset();
            // Cleared under the lock the server thread uses.
            lock (m_Requests) m_Requests.Clear();
            go = StartGame();
            Assert.True(RunUntil(() => IsSetUp(go)));
            // Only the two config files are fetched: nothing is downloaded again and no log is
            // posted.
            Assert.Equal(new[] { "cfg.xml", "common.xml" }, m_Requests);
            Assert.Empty(m_Posts);

            // A third: the newer language file is missing and VersionInfo has no GameLoaderVersion.
            lock (m_Requests) { ServeCommon(Md5(m_Loader), lang + "\n25:x"); m_Files.Remove("lang.txt"); }
            File.WriteAllText(Persisted("Config/VersionInfo.xml"), "<config><ProgramVersion>1</ProgramVersion><ResourceVersion>1</ResourceVersion><ProgressBarBgVersion>1</ProgressBarBgVersion></config>");
            EngineHost.Reset();
            go = StartGame();
            Assert.True(RunUntil(() => IsSetUp(go)));
            Assert.Equal(lang + "\n", File.ReadAllText(Persisted("Config/system_lang_cn.txt")));
            // The missing GameLoaderVersion is written back as 1.0.1.
            Assert.Equal("1.0.1", XMLLoader.Parse(File.ReadAllText(Persisted("Config/VersionInfo.xml"))).GetNode("config>0>GameLoaderVersion>0")["_text"]);

            // Shorter text or bytes replace a file whole; a reply with no declared length is read whole.
            FileUtils.WriterFile(Persisted("Config/system_lang_cn.txt"), "1:a");
            // Writing a string appends a newline, so "1:a" is read back as "1:a\n".
            Assert.Equal("1:a\n", File.ReadAllText(Persisted("Config/system_lang_cn.txt")));
            FileUtils.WriterFile(Persisted("Resources/bytes/gameloader.bytes"), new byte[] { 1 });
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Persisted("Resources/bytes/gameloader.bytes")));
            Assert.Equal(m_Files["cfg.xml"], FileUtils.LoadByteFromHttp(m_Url + "cfg.xml"));

            // A saved background that is no bundle still answers, with no texture.
            bool answered = false;
            // gameloader.bytes now holds one byte and is no bundle. The callback must still run,
            // with a null texture.
            HttpWrappr.instance.LoadWwwTexture2DInLocal(Persisted("Resources/bytes/gameloader.bytes"), (url, bg) => answered = bg == null);
            Assert.True(RunUntil(() => answered));

            // A background taller than the canvas is scaled to the canvas width, keeping its aspect.
            DefaultProgressBar bar = new DefaultProgressBar();
            GameObject skin = UnityEngine.Object.Instantiate(bar.prefab);
            RectTransform bgRect = (RectTransform)skin.transform.Find("Canvas/Image_bg");
            bgRect.sizeDelta = new Vector2(360, 800);
            bar.UpdateSkin(skin);
            // 360x800 becomes 720x1600, a factor of 2 that keeps the 800/360 aspect.
            Assert.Equal(new Vector2(720, 1600), bgRect.sizeDelta);
        }

        [Fact]
        public void GameLoaderWithAnotherMd5IsNotSavedAndItsErrorIsPostedAsASignedBugReport()
        {
            // The MD5 of unrelated text, so the downloaded loader fails the check. No language
            // entries are served.
            ServeCommon(Md5("another file"), null);
            StartServer();

            StartGame();
            // Waits for both the error box and the posted report.
            Assert.True(RunUntil(() => Shown("ConfirmBox(Clone)/Canvas/labTip") != null && m_Posts.Count > 0));
            Assert.Equal(Driver.langList[22], Shown("ConfirmBox(Clone)/Canvas/labTip"));
            Assert.Equal(Driver.langList[6], Shown("ConfirmBox(Clone)/Canvas/btnConfirm/Text"));
            Assert.Equal(Driver.langList[7], Shown("ConfirmBox(Clone)/Canvas/btnCancel/Text"));
            // After the failed check neither the loader nor VersionInfo is saved.
            Assert.False(File.Exists(Persisted("Resources/bytes/gameloader.bytes")));
            Assert.False(File.Exists(Persisted("Config/VersionInfo.xml")));

            // The POST body is form-encoded: pairs split on '&' and '=', values URL-decoded.
            Dictionary<string, string> fields = m_Posts[0].Split('&').Select(pair => pair.Split('='))
                .ToDictionary(pair => pair[0], pair => WebUtility.UrlDecode(pair[1]));
            Assert.Equal("0", fields["serverId"]);
            Assert.Equal("1", fields["force"]);
            // time must lie within 30 below LogUploader.GetTimestamp taken after the post.
            Assert.InRange(long.Parse(fields["time"]), (long)LogUploader.GetTimestamp() - 30, (long)LogUploader.GetTimestamp());
            // verify is the MD5 of serverId "0", force "1", the time and eight comma-joined zeros.
            Assert.Equal(Md5("01" + fields["time"] + "0,0,0,0,0,0,0,0"), fields["verify"]);
            string[] bug = fields["bug"].Split('\n');
            // The report opens with 54 dashes and a logtime line with a millisecond stamp. The
            // third line names both MD5s.
            Assert.Equal(new string('-', 54), bug[0]);
            Assert.Matches(@"^logtime：\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \d{3}\]$", bug[1]);
            Assert.StartsWith("platform：LinuxPlayer deviceinfo：device=PCGameLoader md5 check fail srcmd5:" + Md5("another file") + ",curmd5:" + Md5(m_Loader), bug[2]);
        }

        [Fact]
        public void ServerDownShowsRetryAndExitCancelQuitsAndOkRetriesOnceItIsBack()
        {
            // With no server started, fetching the config fails. The box shows message 19 with
            // code E0003 without any frame being run.
            StartGame();
            Assert.Equal(Driver.langList[19] + "(E0003)", Shown("ConfirmBox(Clone)/Canvas/labTip"));
            Assert.Equal(Driver.langList[6], Shown("ConfirmBox(Clone)/Canvas/btnConfirm/Text"));
            Assert.Equal(Driver.langList[7], Shown("ConfirmBox(Clone)/Canvas/btnCancel/Text"));
            Press("btnCancel");
            EngineHost.Frame();
            // Cancel requests quit, which is seen after one frame.
            Assert.True(EngineHost.QuitRequested);

            EngineHost.Reset();
            GameObject go = StartGame();
            Assert.Equal(Driver.langList[19] + "(E0003)", Shown("ConfirmBox(Clone)/Canvas/labTip"));
            // The server comes up while the box is open. OK retries, setup completes and the box
            // is gone.
            ServeCommon(Md5(m_Loader), null);
            StartServer();
            Press("btnConfirm");
            Assert.True(RunUntil(() => IsSetUp(go)));
            Assert.Null(Shown("ConfirmBox(Clone)/Canvas/labTip"));
        }

        static string RepoRoot([CallerFilePath] string file = null)
        {
            // CallerFilePath is this source file's path at compile time, so two directory levels
            // up from it is the repository root.
            return Path.GetDirectoryName(Path.GetDirectoryName(file));
        }

        [Fact]
        public void TheReadmeStartCommandRunsTheGameAgainstItsServerAndEndsWithThePlayersStatus()
        {
            // Runs the script with this test's folder and merges stderr into stdout.
            var start = new ProcessStartInfo("bash", "-c \"stubs/server/run-driver.sh '" + m_Folder + "' 2>&1\"")
            {
                WorkingDirectory = RepoRoot(), UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            using (Process script = Process.Start(start))
            {
                string line;
                // Reads output until the server logs a GET of cfg.xml. A null line means output
                // ended first.
                while ((line = script.StandardOutput.ReadLine()) != null && !line.StartsWith("[Server] GET /cfg.xml"))
                {
                }
                Assert.NotNull(line);
                // "quit" ends the run. The rest of the output is drained before waiting, so a full
                // pipe cannot stall the script, and exit code 0 is required.
                script.StandardInput.WriteLine("quit");
                script.StandardOutput.ReadToEnd();
                script.WaitForExit();
                Assert.Equal(0, script.ExitCode);
            }
        }
    }
}
