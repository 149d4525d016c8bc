// Stand-in for Unity's core enums (UnityEngine.dll), with the members the scripts and the host use.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum Space
    {
        World = 0,
        Self = 1
    }

    public enum PrimitiveType
    {
        Cube = 3
    }

    public enum KeyCode
    {
        None = 0,
        B = 98,
        Delete = 127,
        Insert = 277,
        Home = 278,
        PageUp = 280
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        WindowsWebPlayer = 5,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        Nothing = 4
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1
    }
}

namespace UnityEngine.SceneManagement
{
    // Only imported by GMPanel; one scene is ever loaded here.
    public static class SceneManager
    {
    }
}
