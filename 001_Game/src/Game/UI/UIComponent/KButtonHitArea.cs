/*
 * A Graphic that never rebuilds and produces no vertices, so it draws nothing but can still act as
 * a raycast hit area.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Game.UI.UIComponent
{
    public class KButtonHitArea : Graphic
    {
        public override void SetAllDirty(){}

        public override void SetLayoutDirty() { }

        public override void SetVerticesDirty() { }

        public override void SetMaterialDirty() { }

        protected override void OnFillVBO(List<UIVertex> vbo) { }
    }
}
