#if KPlatform || UNITY_EDITOR

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Game.UI.Builder;

namespace Game.UI.UIComponent
{
    public class KDummyButton : Button
    {
        protected override void Awake()
        {
            base.Awake();
            if (gameObject.GetComponent<Graphic>() == null)
            {
                gameObject.AddComponent<KButtonHitArea>();
            }
        }
    }
}
   

#endif
