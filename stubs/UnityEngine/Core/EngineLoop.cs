// Stand-in for the Unity player's frame loop (UnityEngine.dll): Start, Update, coroutines,
// LateUpdate, destroys, each camera's render messages and image effects, OnGUI, end-of-frame
// coroutines, then destroys again.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A frame runs Starts, Update, coroutines and LateUpdate, then renders each active camera in
    /// ascending depth order, so a later camera's draw call lands after an earlier one in
    /// EngineHost.Draws. No FixedUpdate or physics step runs, unlike Unity's player loop. A
    /// renderer joins s_Visible the first frame a camera's culling mask and frustum take it in, and
    /// leaves it with OnBecameInvisible the first frame no camera does. Image effects chain through
    /// temporary textures, each releasing its source, and the last one writes to the camera's
    /// target.
    /// </summary>
    internal static class EngineLoop
    {
        static readonly HashSet<Renderer> s_SeenThisFrame = new HashSet<Renderer>();
        static readonly HashSet<Renderer> s_Visible = new HashSet<Renderer>();
        internal static bool s_QuitPending;

        internal static void RunFrame(float deltaTime, Action willRenderCanvases)
        {
            EngineHost.Draws.Clear();
            Input.BeginFrame();
            Time.Advance(deltaTime);
            SceneRegistry.RunStarts();
            SendToEnabled("Update");
            Coroutines.Tick(false);
            SendToEnabled("LateUpdate");
            SceneRegistry.ProcessPendingDestroys();
            if (willRenderCanvases != null)
            {
                willRenderCanvases();
            }
            s_SeenThisFrame.Clear();
            List<Camera> cameras = new List<Camera>(Camera.allCameras);
            cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (Camera camera in cameras)
            {
                if (camera != null && camera.isActiveAndEnabled)
                {
                    RenderCamera(camera, null);
                }
            }
            foreach (Renderer renderer in new List<Renderer>(s_Visible))
            {
                if (!s_SeenThisFrame.Contains(renderer))
                {
                    s_Visible.Remove(renderer);
                    if (renderer != null)
                    {
                        SendToAll(renderer.gameObject, "OnBecameInvisible");
                    }
                }
            }
            if (GuiHost.HasQueuedInput)
            {
                // As in Unity, a click or typed text is its own OnGUI event, before the repaint
                // that draws its result.
                GuiHost.BeginPass();
                SendToEnabled("OnGUI");
                GuiHost.EndPass();
            }
            GuiHost.BeginPass();
            SendToEnabled("OnGUI");
            GuiHost.EndPass();
            Coroutines.Tick(true);
            SceneRegistry.ProcessPendingDestroys();
            Input.EndFrame();
            if (s_QuitPending)
            {
                s_QuitPending = false;
                EngineHost.Quit();
            }
        }

        static void SendToEnabled(string message)
        {
            foreach (Component component in SceneRegistry.Components())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && behaviour.m_EnabledState && !behaviour.m_Destroyed)
                {
                    Messages.Send(behaviour, message);
                }
            }
        }

        static void SendToCamera(Camera camera, string message, params object[] args)
        {
            foreach (Component component in camera.gameObject.m_Components.ToArray())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && behaviour.m_EnabledState)
                {
                    Messages.Send(behaviour, message, args);
                }
            }
        }

        // Visibility messages reach every script on the renderer's object, disabled ones too.
        static void SendToAll(GameObject go, string message)
        {
            foreach (Component component in go.m_Components.ToArray())
            {
                if (component is MonoBehaviour)
                {
                    Messages.Send(component, message);
                }
            }
        }

        internal static void RenderCamera(Camera camera, Shader replacementShader)
        {
            Camera previous = Camera.s_Current;
            Camera.s_Current = camera;
            SendToCamera(camera, "OnPreCull");
            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
            foreach (Renderer renderer in Object.FindObjectsOfType<Renderer>())
            {
                if (!renderer.enabled || (camera.cullingMask & (1 << renderer.gameObject.layer)) == 0
                    || !GeometryUtility.TestPlanesAABB(planes, renderer.bounds))
                {
                    continue;
                }
                s_SeenThisFrame.Add(renderer);
                if (s_Visible.Add(renderer))
                {
                    SendToAll(renderer.gameObject, "OnBecameVisible");
                }
            }
            SendToCamera(camera, "OnPreRender");
            EngineHost.Draws.Add(new EngineHost.DrawCall
            {
                Kind = "Camera", Camera = camera, Target = camera.targetTexture,
                CullingMask = camera.cullingMask, Shader = replacementShader
            });
            SendToEnabled("OnRenderObject");
            SendToCamera(camera, "OnPostRender");
            RunImageEffects(camera);
            Camera.s_Current = previous;
        }

        static void RunImageEffects(Camera camera)
        {
            List<Behaviour> effects = new List<Behaviour>();
            foreach (Component component in camera.gameObject.m_Components)
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && behaviour.m_EnabledState && Messages.Has(behaviour, "OnRenderImage", 2))
                {
                    effects.Add(behaviour);
                }
            }
            if (effects.Count == 0)
            {
                return;
            }
            int width = camera.pixelWidth;
            int height = camera.pixelHeight;
            RenderTexture source = RenderTexture.GetTemporary(width, height, 24);
            for (int i = 0; i < effects.Count; i++)
            {
                RenderTexture destination = i == effects.Count - 1 ? camera.targetTexture : RenderTexture.GetTemporary(width, height, 24);
                Messages.Send(effects[i], "OnRenderImage", source, destination);
                RenderTexture.ReleaseTemporary(source);
                source = destination;
            }
        }

        internal static void ResetState()
        {
            s_SeenThisFrame.Clear();
            s_Visible.Clear();
            s_QuitPending = false;
        }
    }
}
