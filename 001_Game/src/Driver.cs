/*
 * A Unity MonoBehaviour that boots the game. In Awake it sets up the HTTP helper, a confirm dialog
 * and a progress bar, loads the language table, and creates UpdateMgr with both UI objects.
 * LoadLoader hands LoadGameLoaderAtAndroid to UpdateMgr.Update, either immediately or, if SDK init
 * has not yet reported success, once FnSdkInitSuccess arrives. The loader bytes are loaded as an
 * assembly; its LoaderDriver type is added as a component and its Setup is invoked by reflection.
 * After that, the bootstrap objects are disposed and nulled, so Update stops ticking them. Any
 * loading failure shows a one-button dialog that quits the application.
 */
using System;
using System.Collections;
using UnityEngine;
using Init.Update;
using Default;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using GameLoader;
using System.Collections.Generic;

/// <summary>
/// 驱动类
/// </summary>
public class Driver : MonoBehaviour
{
    /// <summary>
    /// Relative to "Resources/" under either persistent storage or streaming assets.
    /// </summary>
    public const string GameLoaderName = "bytes/gameloader.bytes";
    /// <summary>
    /// Indexed by line position in the language file, not by the key before the colon; lines
    /// without a colon leave a null entry.
    /// </summary>
    public static string[] langList;
    public static string systemLanguageContentMD5;
    public static Driver Instance;

    /// <summary>
    /// 开始时间
    /// </summary>
    int beginTime;
    string ip;      //局域网
    bool isGUI;     //是否使用临时GUI

    UpdateMgr updateMgr;
    DefaultConfirmBox confirmBox;
    DefaultProgressBar progressBar;

    //相关FNSDK的回调处理
    private bool m_isInitFNSDKSuccess = false;
    /// <summary>
    /// Records that LoadLoader ran before SDK success, so FnSdkInitSuccess starts the update
    /// instead.
    /// </summary>
    private bool m_isCallUpdateMgrByFnCallback = false;

    Dictionary<string, string> dict;

    public byte[] downloadKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    public Driver() { 
    }

    void Awake()
    {
        // Order matters here: HttpWrappr must exist before the progress bar, whose constructor
        // loads its background through it, and langList must be filled before any failure dialog
        // reads from it.
        Instance = this;
        try
        {
            GameLoader.DriverLogger.Info("[Driver] Awake [Start]", true);
            HttpWrappr.instance = new HttpWrappr(this);
            confirmBox = new DefaultConfirmBox();
            progressBar = new DefaultProgressBar();
            
            progressBar.Show();
            this.LoadSystemLanguageContent();
            updateMgr = new UpdateMgr(confirmBox, progressBar);
            LoadLoader();
        }
        catch (Exception ex)
        {
            // Only the stack trace is logged, and no dialog is shown on this path.
            GameLoader.DriverLogger.Error(String.Format("[Driver] Awake[Fail],reason:{0}", ex.StackTrace), true);
        }
    }

    /// <summary>
    /// 读取多语言配置文件，并且计算多语言文件的MD5值
    /// </summary>
    void LoadSystemLanguageContent()
    {
        var content = string.Empty;
        var fileName = "system_lang_" + Language;
        // With Language "cn" this resolves to persistentDataPath +
        // "/RuntimeResource/Config/system_lang_cn.txt".
        Driver.langUrl = Application.persistentDataPath + "/RuntimeResource/Config/" + fileName+".txt";
        if (File.Exists(Driver.langUrl))
        {
            //上一次更新没有及时完成就中断了，这时候判断不出是配置文件包更新还是没包更新的情况，只有重新从资源读取
            content = File.ReadAllText(Driver.langUrl);
            content = content.Trim();
            // A file with no colon holds no entries and is treated as unusable; the bundled copy
            // is read and written over it.
            if (content.IndexOf(":") == -1)
            {
                var asset = Resources.Load(fileName);
                content = asset.ToString();
                Resources.UnloadAsset(asset);
                GameLoader.DriverLogger.Info("SD卡目录加载" + fileName + ".txt", true);
    
                if (File.Exists(Driver.langUrl))
                    File.Delete(Driver.langUrl);

                FileUtils.WriterFile(Driver.langUrl, content);
            }
            else 
            {
                GameLoader.DriverLogger.Info("外部目录加载：" + Driver.langUrl, true);
            }
        }
        else
        {
            var asset = Resources.Load(fileName);
            content = asset.ToString();
            Resources.UnloadAsset(asset);
            GameLoader.DriverLogger.Info("SD卡目录加载" + fileName + ".txt", true);

            if (File.Exists(Driver.langUrl))
                File.Delete(Driver.langUrl);

            FileUtils.WriterFile(Driver.langUrl, content);
        }

        // The MD5 covers the text as actually used: 16 bytes become 32 lowercase hex characters
        // with the dashes removed.
        MD5 md5Provider = MD5.Create();
        byte[] result = md5Provider.ComputeHash(Encoding.UTF8.GetBytes(content));
        Driver.systemLanguageContentMD5 = BitConverter.ToString(result).Replace("-", String.Empty).ToLower();

        // For example, a third line "k:Hello\nWorld" stores "Hello", a newline and "World" at
        // langList[2], turning the escaped "\n" into a real line break.
        var lines = content.Split('\n');
        Driver.langList = new string[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
            var index = lines[i].IndexOf(":");
            if (index != -1)
            {
                Driver.langList[i] = lines[i].Substring(index + 1, lines[i].Length - index - 1).Replace("\\n", "\n");
            }
        }
        GameLoader.DriverLogger.Info("多语言文件MD5:" + Driver.systemLanguageContentMD5, true);
    }

    /// <summary>
    /// Both fields are nulled after a successful handoff in AssemblyDll, so from then on this does
    /// nothing.
    /// </summary>
    void Update()
    {
        if (progressBar != null)
        {
            //第二阶段更新进度（后续加载 ）
            progressBar.OnUpdate();
        }
        if (updateMgr != null)
        {
            //第一阶段更新进度
            updateMgr.Step();
        }
    }

    void OnApplicationQuit()
    {
        DriverLogger.Release();
    }

    private static string cn = "cn";
    private static string kr = "kr";
    private static string tw = "tw";
    /// <summary>
    /// Fixed to "cn"; it selects the language file name and is passed on to Setup.
    /// </summary>
    private static string Language = cn;
    public static string langUrl = string.Empty;

    //PC模式开发使用
    void LoadMain()
    {
        // With no ip, the DLL is read from a path relative to the data folder; otherwise it is
        // fetched over HTTP from that host.
        if (ip == null)
        {
            //取本地的GameLoader.bytes,取运行时路径/../../GameCode/Lib/GameLoader.dll
            //假设路径 /Project/RuntimeResource/HotDLL/Windows/GameCode/Lib/GameLoader.dll
            var driverPath = Application.dataPath + "/../../GameCode/Lib/GameLoader.dll";
            DriverLogger.Info(String.Format("[开发模式][Driver] 加载文件:{0} [Start]", driverPath), true);

            beginTime = Environment.TickCount;
            AssemblyDll(driverPath, FileUtils.LoadByteFile(driverPath),null);
        }
        else
        {
            var url = "http://" + ip + "/GameCode/Lib/GameLoader.dll";
            AssemblyDll(url, FileUtils.LoadByteFromHttp(url),null);
        }
    }

    /// <summary>
    /// 根据平台加载不同的游戏更新加载器
    /// </summary>
    void LoadLoader()
    {
        // The flag is false until FnSdkInitSuccess runs, so when called from Awake this normally
        // defers the update to that callback.
        if (m_isInitFNSDKSuccess)
        {
            updateMgr.Update(LoadGameLoaderAtAndroid);
        }
        else
        {
            m_isCallUpdateMgrByFnCallback = true;
        }
    }

    public void FnSdkInitSuccess(string msg)
    {
        DriverLogger.Info(String.Format("[FnSdkInitSuccess] msg={0}",msg), true);
        m_isInitFNSDKSuccess = true;
        if (m_isCallUpdateMgrByFnCallback)
        {
            // The pending flag is cleared so that a later success callback does not start a second
            // update.
            updateMgr.Update(LoadGameLoaderAtAndroid);
            m_isCallUpdateMgrByFnCallback = false;
        }
    }

    public void FnSdkInitFailed(string msg)
    {
        DriverLogger.Info(String.Format("[FnSdkInitFailed] msg={0}", msg), true);

        // The failure is only reported through APMManager; the update is not started on this path.
        APMManager.code = 1100;//sdk 统计错误类型
        APMManager.code_msg = String.Format("[FnSdkInitFailed] msg={0}", msg);
        APMManager.Inst.Run();
    }

    /// <summary>
    /// 更新GameLoader
    /// </summary>
    void LoadGameLoaderAtAndroid()
    {
        try
        {
            bool isOutResLoad = false;//表示从外部目录加载
            DriverLogger.Info("载入GameLoader [Start]", true);
            var url = "Resources/" + GameLoaderName;
            var path = Application.persistentDataPath + "/RuntimeResource/" + url;
            // A copy in persistent storage takes priority over the one shipped in streaming
            // assets.
            if (File.Exists(path))
            {
                isOutResLoad = true;
                path = (Application.isEditor ? "file:///" : "file://") + path;
                DriverLogger.Info(String.Format("[Driver][Android平台] 从外部目录加载文件:{0} [Start]", path), true);
            }
            else
            {
                isOutResLoad = false;
                path = GetStreamPath(url);
                DriverLogger.Info(String.Format("[Driver][Android平台] 从SD卡加载文件:{0} [Start]", path), true);
            }
            beginTime = Environment.TickCount;
            // AssemblyDll is passed as the completion callback, together with where the file came
            // from.
            HttpWrappr.instance.LoadWwwData(path, AssemblyDll, isOutResLoad);

        }
        catch (Exception ex)
        {
            DriverLogger.Error(String.Format("载入GameLoader出错,reason:{0}", ex.StackTrace), true);
            // The dialog has a single button (isCancel false), and onExit quits whatever the
            // answer.
            confirmBox.Show(langList[19], onExit, langList[7], null, false);
        }
    }

    void LoadGameLoaderAtPC()
    {
        try
        {
            DriverLogger.Info("载入GameLoader [Start]", true);
            var url = "Resources/" + GameLoaderName;
            var path = Application.persistentDataPath + "/RuntimeResource/" + url;
            if (File.Exists(path))
            {
                DriverLogger.Info(String.Format("[Driver][Windows平台] 从用户目录加载文件:{0} [Start]", path), true);
            }
            else
            {
                path = Application.streamingAssetsPath + "/" + url;
                DriverLogger.Info(String.Format("[Driver][Windows平台] 从安装路径加载文件:{0} [Start]", path), true);
            }
            beginTime = Environment.TickCount;
            // Reads the file directly, so the plain path is used without any URL prefix.
            AssemblyDll(path, FileUtils.LoadByteFile(path),null);
        }
        catch (Exception ex)
        {
            DriverLogger.Error(String.Format("载入GameLoader出错,reason:{0}", ex.StackTrace), true);
            confirmBox.Show(langList[19], onExit, langList[7], null, false);
        }
    }

    void LoadGameLoaderAtWeb()
    {

    }

    //目前暂不使用库存压缩算法
    IEnumerator LoadFromMemory(string url)
    {
        var data = FileUtils.LoadByteFile(url);
        // The bytes are treated as an asset bundle whose main asset is a TextAsset holding the
        // DLL; the bundle is unloaded with all its assets afterwards.
        var request = AssetBundle.LoadFromMemoryAsync(data);
        yield return request;
        DriverLogger.Info("LoadFromMeory() GameLoader[OK]", true);
        
        AssemblyDll(url,(request.assetBundle.mainAsset as TextAsset).bytes,null);
        request.assetBundle.Unload(true);
        request = null;
        data = null;
    }

    /// <summary>
    /// 取流资源目录系下的资源文件路径
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    string GetStreamPath(string fileName)
    {
        var url = Application.streamingAssetsPath + "/" + fileName;
        if (Application.platform != RuntimePlatform.Android)
        {
            url = "file://" + url;
        }
        return url;
    }


    /// <summary>
    /// 从二进制加载程序集(dll)
    /// </summary>
    /// <param name="url"></param>
    /// <param name="bytes"></param>
    void AssemblyDll(string url, byte[] bytes,byte[] bytes2)
    {
        if (bytes != null && bytes.Length > 0)
        {
            DriverLogger.Info(String.Format("载入GameLoader[OK] cost:{0}ms",Environment.TickCount - beginTime), true);
            // Reaching this point counts as 10% on the bar.
            progressBar.UpdateProgress(0.1f);
            beginTime = Environment.TickCount;
            var assembly = Assembly.Load(bytes);
            var driverType = assembly.GetType("LoaderDriver");
            if (driverType != null)
            {
                //////////////////////////////////////////
                //  1.驱动类传入资源受管应用列表(defaultUIList.xml/commom.xml)
                //  2.驱动类传入默认进度条(遮罩控制)
                //////////////////////////////////////////
                var driver = this.gameObject.AddComponent(driverType);
                // Setup receives these values by position, so their order here must match what it
                // expects.
                object[] array = new object[] { confirmBox.prefab, progressBar.prefab, progressBar.fxInitX, progressBar.maskMaxWidth, ip, Language, langList };
                // GetMethod("Setup") looks the method up by name; its four arguments are the two
                // XML configs from UpdateMgr, false, and the array above.
                driver.GetType().GetMethod("Setup").Invoke(driver, new object[] { updateMgr.cfgXml,updateMgr.commonXml,false,array});
                DriverLogger.Info(String.Format("[Driver] Setup()[OK],cost:{0}ms",Environment.TickCount - beginTime), true);
                // Dispose only drops references, so the two prefabs passed to Setup stay alive
                // while the bootstrap helpers are released.
                DriverLogger.Release();
                updateMgr.Dispose();
                progressBar.Dispose();
                confirmBox.Dispose();
                updateMgr = null;
                progressBar = null;
                confirmBox = null;
            }
            else
            {
                DriverLogger.Error(String.Format("找不到LoaderDriver 将退出应用:{0}", url), true);
                confirmBox.Show(langList[21], onExit, langList[7], null, false);
            }
        }
        else
        {
            DriverLogger.Error(String.Format("GameLoader内容为空，将退出应用:{0}", url), true);
            confirmBox.Show(langList[20], onExit, langList[7], null, false);
        }
    }

    void onExit(bool result)
    {
        // The result is ignored, so both buttons quit.
        Application.Quit();
    }
}
