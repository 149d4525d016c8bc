/*
 * Runs the startup update chain. It reads a platform-specific system config and may take the cfg
 * url from a downloaded platform file. It then fetches cfg.xml and common.xml, where a copy under
 * RuntimeResource/Config replaces the download. It refreshes the language table when its MD5
 * differs, and downloads a newer GameLoader when the server version exceeds the one in
 * VersionInfo.xml. Each stage starts the next from its completion callback, so control moves
 * through HTTP callbacks, not returns. Failures show a confirm box whose answer retries the stage
 * or quits.
 */
using Default;
using GameLoader;
using System;
using System.IO;
using UnityEngine;

namespace Init.Update
{
	internal class UpdateMgr
	{
		/// <summary>
		/// Platform file url read from the system config; it is static, so a retry through
		/// onPlatformCfgExit reloads the same address.
		/// </summary>
		public static string GAME_CFG = string.Empty;

		/// <summary>
		/// One timer shared by every stage for the cost logs; a logged cost counts from whichever
		/// stage last reset it.
		/// </summary>
		private int beginTime;

		private Action callback;

		/// <summary>
		/// Url of cfg.xml. LoadSystemConfig fills it only when empty, so a value from the platform
		/// file or an earlier run is kept, and onCfgExit retries reuse it.
		/// </summary>
		private string cfgUrl;

		/// <summary>
		/// Holds the parent url from cfg.xml at first and the per-version common url later; the
		/// retry handlers download from whichever it holds then.
		/// </summary>
		private string commonUrl;

		private string gameLoaderUrl;

		private string gameLoaderMd5;

		private bool isCheckGameLoaderMd5;

		private string serverGameLoaderVersion;

		private string serverProgressBarBgVersion;

		private string versionInfoOutputPath;

		private DefaultConfirmBox confirmBox;

		private DefaultProgressBar progressBar;

		/// <summary>
		/// Parsed VersionInfo.xml, loaded in onCommonLoaded before LoadProgram reads it; onLoaded
		/// edits it and writes it back to versionInfoOutputPath.
		/// </summary>
		private XMLNode versionDoc;

		private XMLNode localGameLoaderVersionNode;

		/// <summary>
		/// Kept from the system config until LoadPlatformConfig, which falls back to its url when
		/// the platform file gives none.
		/// </summary>
		private XMLNode localCfgNode;

		public static bool IsUseLoadLocalSystemConfig = false;

		/// <summary>
		/// {0} takes a file name; cfg.xml and common.xml found at this path are read in place of
		/// downloading them.
		/// </summary>
		private string configPathFormat = Application.persistentDataPath + "/RuntimeResource/Config/{0}";

		/// <summary>
		/// These flags make each kind of APM report go out at most once per instance, so retries
		/// don't resend it.
		/// </summary>
		private bool _hasSendCfgError = false;

		/// <summary>
		/// Set when the cfg load failed while the network was unreachable; Step polls it to retry
		/// on its own.
		/// </summary>
		private bool _loadCfgFailed = false;

		private bool _loadPlatformCfgFailed;

		private XMLNode _commonXmlDoc;

		private bool _hasSendCommonError = false;

		public string platformXml
		{
			get;
			private set;
		}

		public string cfgXml
		{
			get;
			private set;
		}

		public string commonXml
		{
			get;
			private set;
		}

		public byte[] gameLoaderBytes
		{
			get;
			private set;
		}

		public UpdateMgr(DefaultConfirmBox confirmBox, DefaultProgressBar progressBar)
		{
			this.confirmBox = confirmBox;
			this.progressBar = progressBar;
			versionInfoOutputPath = Application.persistentDataPath + "/RuntimeResource/Config/VersionInfo.xml";
		}

		/// <summary>
		/// Clears the references the chain uses, but leaves the static fields, the failure and
		/// report flags, the parsed common document and the XML text properties as they are.
		/// </summary>
		public void Dispose()
		{
			cfgUrl = null;
			commonUrl = null;
			gameLoaderUrl = null;
			gameLoaderMd5 = null;
			serverGameLoaderVersion = null;
			versionInfoOutputPath = null;
			localGameLoaderVersionNode = null;
			callback = null;
			versionDoc = null;
			confirmBox = null;
			progressBar = null;
		}

		/// <summary>
		/// The seed is the low 32 bits of the tick count ORed with the high 32 bits; e.g. ticks
		/// 0x0000000500000003 give 3 | 5 = 7. Calls within the same tick get equal seeds.
		/// </summary>
		public System.Random CreateRandom()
		{
			long ticks = DateTime.Now.Ticks;
			return new System.Random(unchecked((int)(ticks & 0xFFFFFFFFL)) | unchecked((int)(ticks >> 32)));
		}

		public string GetRandomUrl(string url)
		{
			System.Random random = CreateRandom();
			// Appends two numbers from 0 to 99 and the first 8 characters of a new GUID, so each
			// request has a distinct address; e.g. " cfg.xml " is trimmed and becomes
			// cfg.xml?type=42&ver=7&sign=1f3a9c0b.
			return string.Format("{0}?type={1}&ver={2}&sign={3}", url.Trim(), random.Next(100), random.Next(100), System.Guid.NewGuid().ToString().Substring(0, 8));
		}

		/// <summary>
		/// Entry point. The stored callback is invoked and then cleared when the chain ends in
		/// parseLocalVersionInfo or onLoaded.
		/// </summary>
		public void Update(Action callback)
		{
			this.callback = callback;
			progressBar.UpdateTip(Driver.langList[23]);
			LoadSystemConfig();
		}

		private void LoadSystemConfig()
		{
			// Declared outside the try so the catch can report which file failed.
			string fileName = string.Empty;
			try
			{
				beginTime = Environment.TickCount;
				fileName = "system_config";
				// The checks run one after another and the last match sets the name; other
				// platforms keep system_config.
				if (Application.platform == RuntimePlatform.Android)
				{
					fileName = "system_config_android";
				}
				if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					fileName = "system_config_ios";
				}
				if (Application.platform == RuntimePlatform.WebGLPlayer)
				{
					fileName = "system_config_web";
				}
				DriverLogger.Info(string.Format("[UpdateMgr] 载入文件:{0} [Start]", fileName));
				string xmlContent = null;
				string localPath = Application.persistentDataPath + "/RuntimeResource/Config/" + fileName + ".xml";
				// A copy in the persistent data path replaces the one built into Resources.
				if (File.Exists(localPath))
				{
					IsUseLoadLocalSystemConfig = true;
					xmlContent = File.ReadAllText(localPath);
					DriverLogger.Info("外部目录加载：" + localPath);
				}
				else
				{
					IsUseLoadLocalSystemConfig = false;
					UnityEngine.Object asset = Resources.Load(fileName);
					// If Resources.Load finds no asset it returns null, so ToString throws and the
					// catch below handles it.
					xmlContent = asset.ToString();
					Resources.UnloadAsset(asset);
					DriverLogger.Info("SD卡目录加载" + fileName + ".xml");
				}
				XMLNode configDoc = XMLLoader.Parse(xmlContent);
				XMLNode cfgNode = configDoc.GetNode("config>0>cfg>0");
				localCfgNode = cfgNode;
				XMLNode platformFlagNode = configDoc.GetNode("config>0>useplatformflag>0");
				string usePlatformUrl = platformFlagNode.GetValue("@is_use_platform_url");
				DriverLogger.Info("is_use_platform_url-----------" + usePlatformUrl);
				// The platform file is used only when the flag is "1" and the config came from
				// Resources; a config from the persistent path always goes straight to cfg.
				if (usePlatformUrl == "1" && !IsUseLoadLocalSystemConfig)
				{
					XMLNode platformCfgNode = configDoc.GetNode("config>0>platformcfg>0");
					GAME_CFG = platformCfgNode.GetValue("@platform_url");
					LoadPlatformCfg(GAME_CFG);
					DriverLogger.Info("LoadPlatformCfg-----------" + GAME_CFG);
				}
				else
				{
					if (string.IsNullOrEmpty(cfgUrl))
					{
						cfgUrl = cfgNode.GetValue("@url");
					}
					DriverLogger.Info(string.Format("文件:{0}载入[OK],cost:{1}ms", fileName, Environment.TickCount - beginTime));
					progressBar.UpdateProgress(0.02f);
					LoadCfg(cfgUrl);
				}
				configDoc = null;
			}
			catch (System.Exception ex)
			{
				// Any exception in this stage is reported, logged and shown in a box with one
				// button whose handler quits.
				SendLoadLocalFileError(fileName, ex.StackTrace);
				DriverLogger.Error(string.Format("载入文件:{0} [Fail],reason:{1}", fileName, ex.StackTrace));
				confirmBox.Show(Driver.langList[19] + "(E0002)", onExit, Driver.langList[7], null, false);
			}
		}

		/// <summary>
		/// Sets the static APM code and message, then triggers a report; this stage uses 1001, the
		/// cfg load 1002 and the common loads 1003.
		/// </summary>
		private void SendLoadLocalFileError(string fileName, string stack)
		{
			APMManager.code = 1001;
			APMManager.code_msg = "载入文件:" + fileName + "失败，原因:" + stack;
			APMManager.Inst.Run();
		}

		/// <summary>
		/// Quits whatever the answer; it is the no branch of every retry box.
		/// </summary>
		private void onExit(bool result)
		{
			Application.Quit();
		}

		public void LoadPlatformCfg(string url)
		{
			beginTime = Environment.TickCount;
			url = GetRandomUrl(url);
			DriverLogger.Info(string.Format("下载文件:{0} [Start]", url));
			HttpWrappr.instance.LoadConfigContent(url, onPlatformCfgLoaded);
		}

		private void onPlatformCfgLoaded(string url, string content, string errorMsg)
		{
			DriverLogger.Info(string.Format("下载文件:{0}[OK],cost:{1}ms", url, Environment.TickCount - beginTime));
			platformXml = content;
			// An empty or null body counts as failure whatever errorMsg says.
			if (string.IsNullOrEmpty(platformXml))
			{
				DriverLogger.Error(string.Format("下载文件:{0} 内容为空[Fail]", url));

				// Step retries once an unreachable network is back; a failure with it up waits for the box.
				_loadPlatformCfgFailed = Application.internetReachability == NetworkReachability.NotReachable;

				// Answering yes reloads from GAME_CFG; no quits.
				confirmBox.Show(Driver.langList[19] + "(E0003)", onPlatformCfgExit, Driver.langList[6], Driver.langList[7], true);
			}
			else
			{
				_loadPlatformCfgFailed = false;
				LoadPlatformConfig();
			}
		}

		private void LoadPlatformConfig()
		{
			// Reads a static platformName field from an Android Java class through JNI, so this
			// step needs the Android runtime.
			AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.quavelix.utils.Config");
			string platformName = androidJavaClass.GetStatic<string>("platformName");
			androidJavaClass.Dispose();
			DriverLogger.Info("获取平台名称:" + platformName);
			if (!string.IsNullOrEmpty(platformXml))
			{
				XMLNode platformDoc = XMLLoader.Parse(platformXml);
				// Selects the node named game_ plus the platform name, e.g. platform x selects
				// game_x; when it is missing, cfgUrl keeps its earlier value.
				XMLNode gameNode = platformDoc.GetNode("root>0>game_" + platformName + ">0");
				if (gameNode != null)
				{
					cfgUrl = (gameNode["_text"] as string);
				}
				DriverLogger.Info("动态获取平台环境:" + platformName + "-----------------" + cfgUrl);
				platformDoc = null;
			}
			DriverLogger.Info("platformName:" + platformName + "-----------------" + cfgUrl);
			if (string.IsNullOrEmpty(cfgUrl))
			{
				cfgUrl = localCfgNode.GetValue("@url");
			}
			LoadCfg(cfgUrl);
			// Cleared only after LoadCfg starts, because the fallback above reads it.
			localCfgNode = null;
		}

		private void onPlatformCfgExit(bool result)
		{
			if (result)
			{
				LoadPlatformCfg(GAME_CFG);
			}
			else
			{
				onExit(result);
			}
		}

		private void LoadCfg(string url)
		{
            // A local cfg.xml skips the download and calls onCfgLoaded directly with the file path
            // as url and an empty error; the timer is not reset on this path.
            string localPath = string.Format(this.configPathFormat, "cfg.xml");
			if (File.Exists(localPath))
			{
				DriverLogger.Info(string.Format("本地载入文件:{0} [Start]", localPath));
				string content = File.ReadAllText(localPath);
				onCfgLoaded(localPath, content, string.Empty);
			}
			else
			{
				beginTime = Environment.TickCount;
				url = GetRandomUrl(url);
				DriverLogger.Info(string.Format("下载文件:{0} [Start]", url));
				HttpWrappr.instance.LoadConfigContent(url, onCfgLoaded);
			}
		}

		private void onCfgLoaded(string url, string content, string errorMsg)
		{
			DriverLogger.Info(string.Format("下载文件:{0}[OK],cost:{1}ms", url, Environment.TickCount - beginTime));
			cfgXml = content;
			if (!string.IsNullOrEmpty(cfgXml))
			{
				_loadCfgFailed = false;

				progressBar.UpdateProgress(0.04f);
				XMLNode xmlDoc = XMLLoader.Parse(cfgXml);
				XMLNode parentNode = xmlDoc.GetNode("root>0>parent>0");
				XMLNode floatNoticeNode = xmlDoc.GetNode("root>0>floatNotice>0");
				if (floatNoticeNode != null)
				{
					// The notice is split at each line break, trimming whitespace around it; e.g.
					// "a \n  b" gives "a" and "b".
					progressBar.UpdateFloatTip(System.Text.RegularExpressions.Regex.Split(floatNoticeNode["_text"] as string, @"\s*\n\s*"));
				}
				// The parent text becomes commonUrl, which LoadCommon and its retries use.
				commonUrl = (parentNode["_text"] as string);

				LoadCommon(commonUrl);

				xmlDoc = null;
			}
			else
			{
				// Only the first cfg failure per instance is reported to APM.
				SendLoadCfgError(url, errorMsg);
				DriverLogger.Error(string.Format("下载文件:{0} 内容为空[Fail]", url));
                
				// Step retries once an unreachable network is back; a failure with it up waits for the box.
				_loadCfgFailed = Application.internetReachability == NetworkReachability.NotReachable;

				confirmBox.Show(Driver.langList[19] + "(E0003)", onCfgExit, Driver.langList[6], Driver.langList[7], true);
			}
		}

		private void SendLoadCfgError(string url, string errorCode)
		{
			if (!_hasSendCfgError)
			{
				_hasSendCfgError = true;
				APMManager.code = 1002;
				APMManager.code_msg = "下载文件" + url + "报错，错误信息:" + errorCode;
				APMManager.Inst.Run();
			}
		}

		/// <summary>
		/// Meant to be polled. When a failed cfg or platform load is flagged and the network is
		/// reachable, it closes the pending box and retries as if the user had answered yes.
		/// Clearing the flag first stops further retries until a new failure sets it again.
		/// </summary>
		public void Step()
		{
			if (_loadCfgFailed && Application.internetReachability != NetworkReachability.NotReachable)
			{
				confirmBox.Close();
				_loadCfgFailed = false;
				onCfgExit(true);
			}

			if (_loadPlatformCfgFailed && Application.internetReachability != NetworkReachability.NotReachable)
			{
				confirmBox.Close();
				_loadPlatformCfgFailed = false;
				onPlatformCfgExit(true);
			}
		}

		private void LoadLangUrl(string url)
		{
			beginTime = Environment.TickCount;
			url = GetRandomUrl(url);
			DriverLogger.Info(string.Format("下载文件:{0} [Start]", url));
			HttpWrappr.instance.LoadConfigContent(url, OnLangUrlLoaded);
		}

		private void OnLangUrlLoaded(string url, string content, string errorMsg)
		{
			if (!string.IsNullOrEmpty(content))
			{
				// Each line keeps the text after its first colon, with literal \n turned into line
				// breaks; e.g. 5:Retry\nlater becomes Retry, newline, later. A line without a
				// colon is kept whole, since IndexOf gives -1. Entries are indexed by line order,
				// not by the prefix.
				string[] lines = content.Split('\n');
				Driver.langList = new string[lines.Length];
				for (int i = 0; i < lines.Length; i++)
				{
					int index = lines[i].IndexOf(":");
					Driver.langList[i] = lines[i].Substring(index + 1, lines[i].Length - index - 1).Replace("\\n", "\n");
				}
				// The raw downloaded text replaces the cached file at Driver.langUrl.
				if (File.Exists(Driver.langUrl))
				{
					File.Delete(Driver.langUrl);
				}
				FileUtils.WriterFile(Driver.langUrl, content);
			}
			// LoadProgram runs even when the download came back empty, leaving the current
			// language list in place.
			LoadProgram();
		}

		private void onCfgExit(bool result)
		{
			if (result)
			{
				LoadCfg(cfgUrl);
			}
			else
			{
				onExit(result);
			}
		}

		private void LoadCommon(string url)
		{
			string xmlContent = null;
            // A local common.xml is read in place of downloading it and goes to onCommonLoaded
            // with its path as url.
            string localPath = string.Format(configPathFormat, "common.xml");
			if (File.Exists(localPath))
			{
				DriverLogger.Info(string.Format("本地载入文件:{0}[Start]", localPath));
				xmlContent = File.ReadAllText(localPath);
				onCommonLoaded(localPath, xmlContent, string.Empty);
			}
			else
			{
				beginTime = Environment.TickCount;
				string randomUrl = GetRandomUrl(url);
				// The log shows the plain url while the request uses the randomized one.
				DriverLogger.Info(string.Format("下载文件:{0}[Start]", url));
				HttpWrappr.instance.LoadConfigContent(randomUrl, onCommonLoaded);
			}
		}

		private void onCommonLoaded(string url, string content, string errorMsg)
		{
			DriverLogger.Info(string.Format("下载文件:{0}[OK] cost:{1}ms", url, Environment.TickCount - beginTime));
			commonXml = content;
			if (!string.IsNullOrEmpty(commonXml))
			{
				progressBar.UpdateProgress(0.06f);
				_commonXmlDoc = XMLLoader.Parse(commonXml);

				// VersionInfo must be parsed here, before LoadProgram reads versionDoc.
				LoadLocalVersionInfo();
				XMLNode langMD5Node = _commonXmlDoc.GetNode("root>0>langMD5>0");
				// The language table is refreshed only when a langMD5 node exists and its text
				// differs from Driver.systemLanguageContentMD5; a missing node skips the refresh.
				if (langMD5Node != null && (langMD5Node["_text"] as string) != Driver.systemLanguageContentMD5)
				{
					DriverLogger.Info("本地多语言信息需要更新");
					XMLNode langUrlNode = _commonXmlDoc.GetNode("root>0>langUrl>0");
					LoadLangUrl(langUrlNode["_text"] as string);
				}
				else
				{
					LoadProgram();
				}
			}
			else
			{
				SendLoadCommonError(url, errorMsg);
				DriverLogger.Error(string.Format("下载文件:{0} 内容为空[Fail]", url));
				// Answering yes calls LoadCommon again with commonUrl; no quits.
				confirmBox.Show(Driver.langList[19] + "(E0004)", onCommonExit, Driver.langList[6], Driver.langList[7], true);
			}
		}

		private void SendLoadCommonError(string url, string errorCode)
		{
			if (!_hasSendCommonError)
			{
				_hasSendCommonError = true;
				APMManager.code = 1003;
				APMManager.code_msg = url + ",错误日志:" + errorCode;
				APMManager.Inst.Run();
			}
		}

		private void LoadProgram()
		{
			// Returns when no common document is held; both branches below clear it, so only the
			// first call goes on.
			if (_commonXmlDoc == null)
			{
				return;
			}
			XMLNode programVersionNode = versionDoc.GetNode("config>0>ProgramVersion>0");
			// Looks for a node named V plus the local ProgramVersion, e.g. local 3 selects V3; its
			// text is a common url for that program version.
			XMLNode versionCommonUrlNode = _commonXmlDoc.GetNode("root>0>V" + (programVersionNode["_text"] as string) + ">0");
			if (versionCommonUrlNode != null && (versionCommonUrlNode["_text"] as string) != null && !string.IsNullOrEmpty(versionCommonUrlNode["_text"] as string))
			{
				DriverLogger.Info(string.Format("本地版本:V{0} 对应的commmon文件下载地址:{1}", programVersionNode["_text"], versionCommonUrlNode["_text"]));
				beginTime = Environment.TickCount;
				commonUrl = (versionCommonUrlNode["_text"] as string);
				HttpWrappr.instance.LoadConfigContent(GetRandomUrl(commonUrl), onVersionCommonLoaded);
				_commonXmlDoc = null;
			}
			else
			{
				DriverLogger.Info("没找到本地版本对应的common.xml下载地址");
				// Without a version-specific url, the common document already parsed supplies the
				// server values.
				parseCommonFile(_commonXmlDoc);
				parseLocalVersionInfo();
				_commonXmlDoc = null;
			}
		}

		private void onVersionCommonLoaded(string url, string content, string errorMsg)
		{
			DriverLogger.Info(string.Format("下载文件:{0}[OK] cost:{1}ms", url, Environment.TickCount - beginTime));
			commonXml = content;
			if (!string.IsNullOrEmpty(commonXml))
			{
				progressBar.UpdateProgress(0.07f);
				XMLNode commonDoc = XMLLoader.Parse(commonXml);
				parseCommonFile(commonDoc);
				parseLocalVersionInfo();
			}
			else
			{
				SendLoadCommonError(url, errorMsg);
				DriverLogger.Error(string.Format("下载文件:{0} 内容为空[Fail]", url));
                // The retry handler downloads the same version-specific commonUrl again.
                confirmBox.Show(Driver.langList[19] + "(E00041)", onVersionCommonExit, Driver.langList[6], Driver.langList[7], true);
			}
		}

		private void onVersionCommonExit(bool result)
		{
			if (result)
			{
				beginTime = Environment.TickCount;
				HttpWrappr.instance.LoadConfigContent(GetRandomUrl(commonUrl), onVersionCommonLoaded);
			}
			else
			{
				onExit(result);
			}
		}

		/// <summary>
		/// Copies the GameLoader url, MD5, version and check flag into fields and sets up
		/// LogUploader. It must run before parseLocalVersionInfo, which compares against
		/// serverGameLoaderVersion.
		/// </summary>
		private void parseCommonFile(XMLNode xmlDoc)
		{
			XMLNode programVersionNode = xmlDoc.GetNode("root>0>ProgramVersion>0");
			XMLNode resourceVersionNode = xmlDoc.GetNode("root>0>ResourceVersion>0");
			XMLNode gameLoaderVersionNode = xmlDoc.GetNode("root>0>GameLoaderVersion>0");
			XMLNode progressBarBgVersionNode = xmlDoc.GetNode("root>0>ProgressBarBgVersion>0");
			XMLNode gameLoaderUrlNode = xmlDoc.GetNode("root>0>GameLoaderUrl>0");
			XMLNode gameLoaderMd5Node = xmlDoc.GetNode("root>0>GameLoaderMd5>0");
			XMLNode isCheckGameLoaderMd5Node = xmlDoc.GetNode("root>0>IsCheckGameLoaderMd5>0");
			XMLNode uploadLogUrlNode = xmlDoc.GetNode("root>0>UploadLogUrl>0");
			XMLNode needUploadLogNode = xmlDoc.GetNode("root>0>NeedUploadLog>0");
			gameLoaderUrl = (gameLoaderUrlNode["_text"] as string);
			gameLoaderMd5 = (gameLoaderMd5Node["_text"] as string);
			serverGameLoaderVersion = (gameLoaderVersionNode["_text"] as string);
			serverProgressBarBgVersion = (progressBarBgVersionNode["_text"] as string);
			// Each flag is true only when its node exists and its text is exactly "1".
			isCheckGameLoaderMd5 = (isCheckGameLoaderMd5Node != null && (isCheckGameLoaderMd5Node["_text"] as string).Equals("1"));
			// UploadLogUrl keeps its value when the node is absent, while NeedUploadLog is set on
			// every call.
			if (uploadLogUrlNode != null)
			{
				LogUploader.GetInstance().UploadLogUrl = (uploadLogUrlNode["_text"] as string);
			}
			LogUploader.GetInstance().NeedUploadLog = (needUploadLogNode != null && (needUploadLogNode["_text"] as string).Equals("1"));
			DriverLogger.Info(string.Format("[UpdateMgr] Server ProgramVersion:{0}", programVersionNode["_text"]));
			DriverLogger.Info(string.Format("[UpdateMgr] Server ResourceVersion:{0}", resourceVersionNode["_text"]));
			DriverLogger.Info(string.Format("[UpdateMgr] Server GameLoaderVersion:{0}", serverGameLoaderVersion));
			DriverLogger.Info(string.Format("[UpdateMgr] Server ProgressBarBgVersion:{0}", serverProgressBarBgVersion));
			DriverLogger.Info(string.Format("[UpdateMgr] Server isCheckGameLoadermd5:{0}", isCheckGameLoaderMd5));
			DriverLogger.Info(string.Format("[UpdateMgr] Server gameLoaderUrl:{0}", gameLoaderUrl));
			DriverLogger.Info(string.Format("[UpdateMgr] Server gameLoaderMd5:{0}", gameLoaderMd5));
			DriverLogger.Info(string.Format("[UpdateMgr] Server uploadLogUrl:{0}", LogUploader.GetInstance().UploadLogUrl));
			DriverLogger.Info(string.Format("[UpdateMgr] Server needUploadLog:{0}", LogUploader.GetInstance().NeedUploadLog));
		}

		private void onCommonExit(bool result)
		{
			if (result)
			{
				LoadCommon(commonUrl);
			}
			else
			{
				onExit(result);
			}
		}

		private void LoadLocalVersionInfo()
		{
			string xmlContent;
			if (File.Exists(versionInfoOutputPath))
			{
				DriverLogger.Info(string.Format("外部目录载入:{0}", versionInfoOutputPath));
				using (StreamReader streamReader = File.OpenText(versionInfoOutputPath))
				{
					xmlContent = streamReader.ReadToEnd();
				}
			}
			else
			{
				DriverLogger.Info("SD卡载入:VersionInfo.xml");
				UnityEngine.Object asset = Resources.Load("VersionInfo");
				xmlContent = asset.ToString();
				Resources.UnloadAsset(asset);
			}
			versionDoc = XMLLoader.Parse(xmlContent);
		}

		private void parseLocalVersionInfo()
		{
			XMLNode programVersionNode = versionDoc.GetNode("config>0>ProgramVersion>0");
			XMLNode resourceVersionNode = versionDoc.GetNode("config>0>ResourceVersion>0");
			localGameLoaderVersionNode = versionDoc.GetNode("config>0>GameLoaderVersion>0");
			XMLNode progressBarBgVersionNode = versionDoc.GetNode("config>0>ProgressBarBgVersion>0");
			// With no GameLoaderVersion node the local version counts as 0, so the server's is downloaded
			// and onLoaded adds the node.
			string localGameLoaderVersion = localGameLoaderVersionNode != null ? localGameLoaderVersionNode["_text"] as string : "0";
			DriverLogger.Info(string.Format("[UpdateMgr] Local ProgramVersion:{0}", programVersionNode["_text"]));
			DriverLogger.Info(string.Format("[UpdateMgr] Local ResourceVersion:{0}", resourceVersionNode["_text"]));
			DriverLogger.Info(string.Format("[UpdateMgr] Local GameLoaderVersion:{0}", localGameLoaderVersion));
			DriverLogger.Info(string.Format("[UpdateMgr] Local ProgressBarBgVersion:{0}", progressBarBgVersionNode["_text"]));
			// Versions compare as integers with the dots removed; e.g. server 1.0.5 gives 105 and
			// local 1.0.4 gives 104, so the GameLoader is downloaded. An equal or lower server
			// version ends the chain here.
			int serverVersion = int.Parse(serverGameLoaderVersion.Replace(".", string.Empty));
			int localVersion = int.Parse(localGameLoaderVersion.Replace(".", string.Empty));
			progressBar.UpdateProgress(0.07f);
			if (serverVersion > localVersion)
			{
				DownloadGameLoader();
			}
			else
			{
				DriverLogger.Info("GameLoader没有可更新");
				if (callback != null)
				{
					callback();
				}
				// Clearing the callback after the call means it runs at most once per Update.
				callback = null;
			}
		}

		private void DownloadGameLoader()
		{
			beginTime = Environment.TickCount;
			string url = GetRandomUrl(gameLoaderUrl);
			DriverLogger.Info(string.Format("下载文件:{0}[Start]", url));
			// onLoaded hashes srcData and writes data.
			HttpWrappr.instance.LoadWwwData(url, onLoaded, false);
		}

		private void onLoaded(string url, byte[] data, byte[] srcData)
		{
			if (data != null && data.Length > 0)
			{
				if (isCheckGameLoaderMd5)
				{
					string md5 = FileUtils.CreateMD5(srcData);
					// A mismatch shows a retry box and returns before anything is written, so the
					// old GameLoader and VersionInfo stay as they were.
					if (md5 != gameLoaderMd5)
					{
						DriverLogger.Error(string.Format("GameLoader md5 check fail srcmd5:{0},curmd5:{1}", gameLoaderMd5, md5));
						
						confirmBox.Show(Driver.langList[22], onGameLoaderExit, Driver.langList[6], Driver.langList[7], true);

						return;
					}
				}
				string savePath = Application.persistentDataPath + "/RuntimeResource/Resources/" + Driver.GameLoaderName;
				// WebGL and Windows players save under streamingAssetsPath instead of the
				// persistent data path.
				if (Application.platform == RuntimePlatform.WebGLPlayer || Application.platform == RuntimePlatform.WindowsPlayer)
				{
					savePath = Application.streamingAssetsPath + "/Resources/" + Driver.GameLoaderName;
				}
				DriverLogger.Info(string.Format("下载文件:{0}[OK] cost:{1}ms", url, Environment.TickCount - beginTime));
				beginTime = Environment.TickCount;
				if (File.Exists(savePath))
				{
					File.Delete(savePath);
				}
				FileUtils.WriterFile(savePath, data);
				DriverLogger.Info(string.Format("写入文件:{0}，总字节:{1}[OK],cost:{2}ms", savePath, data.Length, Environment.TickCount - beginTime));
				// When VersionInfo had no GameLoaderVersion, a node is created and attached under
				// the config node in a new list holding it.
				if (localGameLoaderVersionNode == null)
				{
					localGameLoaderVersionNode = new XMLNode();
					localGameLoaderVersionNode["_name"] = "GameLoaderVersion";
					XMLNodeList nodeList = new XMLNodeList();
					versionDoc.GetNode("config>0")["GameLoaderVersion"] = nodeList;
					nodeList.Push(localGameLoaderVersionNode);
				}
				// The new version is saved to VersionInfo, so the next start compares against it
				// and skips the download.
				localGameLoaderVersionNode["_text"] = serverGameLoaderVersion;
				if (File.Exists(versionInfoOutputPath))
				{
					File.Delete(versionInfoOutputPath);
				}
				FileUtils.WriterFile(versionInfoOutputPath, versionDoc.GetXml());
				DriverLogger.Info(string.Format("GameLoader 版本:{0}已写入本地文件:{1}", serverGameLoaderVersion, versionDoc.GetXml()));
				progressBar.UpdateProgress(0.09f);
				progressBar.UpdateTip("Download And Update GameLoader OK");
				if (callback != null)
				{
					callback();
				}
				callback = null;
			}
			else
			{
				DriverLogger.Error(string.Format("下载文件:{0} 内容为空[Fail]", url));
				// Answering yes downloads again from gameLoaderUrl; no quits.
				confirmBox.Show(Driver.langList[19] + "(E0005)", onGameLoaderExit, Driver.langList[6], Driver.langList[7], true);
			}
		}

		/// <summary>
		/// Serves both the empty-data box and the MD5 mismatch box.
		/// </summary>
		private void onGameLoaderExit(bool result)
		{
			if (result)
			{
				DownloadGameLoader();
			}
			else
			{
				onExit(result);
			}
		}
	}
}
