/*
 * A single hook for click sounds: controls call PlayClickAudio with themselves, and nothing plays
 * until the sound module assigns clickAudioFunc.
 */
using System;
using UnityEngine;

namespace Game.UI.UIComponent
{
    public static class KComponentAudioCollective
    {
        // 由游戏的声音模块设置, 参数为被点击的控件
        public static Action<GameObject> clickAudioFunc = null;

        public static void PlayClickAudio(GameObject go)
        {
            if (clickAudioFunc != null)
            {
                clickAudioFunc(go);
            }
        }
    }
}
