/*
 * A singleton component that, while enabled, issues a native plugin render event at the end of
 * every frame, so video decoding advances once per rendered frame.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine;

namespace MMT
{
    public class MobileMovieManager : MonoBehaviour
    {
        public static MobileMovieManager Instance;

        void Awake()
        {
            // 绑定自身在静态属性里
            Instance = this;
        }
        void OnDestroy()
        {
            // 脚本卸载时，静态对象要置空
            Instance = null;
        }


        //开始解码时，开始协程
        void OnEnable()
        {
            StartCoroutine("DecodeCoroutine");
        }


        //停止解码时，停止协程
        void OnDisable()
        {
            StopCoroutine("DecodeCoroutine");
        }

        //在整个帧结束时，通知视频解码
        IEnumerator DecodeCoroutine()
        {
            // The loop ends only when OnDisable stops the coroutine by name or the object is
            // destroyed.
            while (true)
            {
                yield return new WaitForEndOfFrame();//该函数会让代码在执行到该位置的时候会立即停止等待渲染结束，渲染结束后会继续执行后续代码。
                // The event id is passed to the native plugin's render callback on the render
                // thread.
                GL.IssuePluginEvent(7);
            }
        }
    }
}
