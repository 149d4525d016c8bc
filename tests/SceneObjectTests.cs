/*
 * Checks game components that act on their own GameObject hierarchy: one that saves lightmap
 * settings and reapplies them to a copy, a movie manager that sends a native plugin event each
 * frame, an NPC controller driven by frames and animation events, and two hooks that hand their
 * data to static delegates. Each test runs on a reset EngineHost and observes the components only
 * from outside: through copies, event counts, logged plugin events and the delegates' results.
 */
using System.Collections.Generic;
using Game.AssetBridge;
using MMT;
using SpaceSystem;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SceneObjectTests
    {
        public SceneObjectTests()
        {
            EngineHost.Reset();
            // the hand-off hooks are statics that outlive the engine's reset
            AssetBridge.Parse = null;
            AssetJsonBridge.ParseJson = null;
        }

        // counts how often its object is switched on: an effect (re)started
        class Restarts : MonoBehaviour
        {
            public int count;

            void OnEnable()
            {
                count++;
            }
        }

        static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            return go;
        }

        [Fact]
        public void PrefabLightmapDataAppliesTheSavedLightmapsToACopysOwnRenderers()
        {
            var root = new GameObject("House");
            var data = root.AddComponent<PrefabLightmapData>();
            var wall = Child(root.transform, "Wall").AddComponent<MeshRenderer>();
            wall.lightmapIndex = 2;
            wall.lightmapScaleOffset = new Vector4(0.5f, 0.25f, 0.1f, 0.2f);
            Child(root.transform, "Glass").AddComponent<MeshRenderer>();   // not lightmapped
            var ground = Child(root.transform, "Ground").AddComponent<Terrain>();
            ground.lightmapIndex = 1;
            ground.lightmapScaleOffset = new Vector4(1f, 1f, 0.5f, 0f);

            // Saving twice still leaves one entry each, for the wall and the ground; the glass,
            // with no lightmap, is not stored.
            data.SaveLightmap();
            data.SaveLightmap();
            Assert.Same(wall, Assert.Single(data._rendererInfo).renderer);
            Assert.Single(data._terrainInfo);
            // what a prefab keeps is the lists, not the renderers' lightmap settings
            wall.lightmapIndex = -1;
            wall.lightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);
            ground.lightmapIndex = -1;

            // Instantiate remaps the stored renderer references to the copy's own children, so
            // applying the lists sets the copy and leaves the original at -1.
            var copy = Object.Instantiate(root);
            var copyWall = copy.GetComponentInChildren<MeshRenderer>();
            var copyGround = copy.GetComponentInChildren<Terrain>();
            Assert.Equal(2, copyWall.lightmapIndex);
            Assert.Equal(new Vector4(0.5f, 0.25f, 0.1f, 0.2f), copyWall.lightmapScaleOffset);
            // The glass has no entry, so it keeps -1 on the copy too.
            Assert.Equal(-1, copy.transform.Find("Glass").GetComponent<MeshRenderer>().lightmapIndex);
            Assert.Equal(1, copyGround.lightmapIndex);
            Assert.Equal(new Vector4(1f, 1f, 0.5f, 0f), copyGround.lightmapScaleOffset);
            Assert.Equal(-1, wall.lightmapIndex);
        }

        [Fact]
        public void MobileMovieManagerSendsPluginEvent7AtEachFramesEndWhileEnabled()
        {
            var manager = new GameObject("Movie").AddComponent<MobileMovieManager>();
            // Instance is set as soon as the component is added.
            Assert.Same(manager, MobileMovieManager.Instance);
            EngineHost.Frame();
            EngineHost.Frame();
            // One plugin event with id 7 is sent at the end of each frame.
            Assert.Equal(new[] { 7, 7 }, EngineHost.PluginEvents);

            // While disabled no event is sent; enabling again resumes one per frame.
            manager.enabled = false;
            EngineHost.Frame();
            Assert.Equal(2, EngineHost.PluginEvents.Count);
            manager.enabled = true;
            EngineHost.Frame();
            Assert.Equal(3, EngineHost.PluginEvents.Count);

            // destroyed before rendering: no event at that frame's end
            Object.Destroy(manager.gameObject);
            EngineHost.Frame();
            // The destroy takes effect within that frame, so Instance is cleared and the count
            // stays at 3.
            Assert.Null(MobileMovieManager.Instance);
            Assert.Equal(3, EngineHost.PluginEvents.Count);
        }

        [Fact]
        public void CtrlNpc2005RevealsItsNpcAndRestartsTheEffectsItsAnimationEventsName()
        {
            var scene = new GameObject("Login");
            var npc = Child(scene.transform, "npc_2005");
            // The child named 20005 starts hidden.
            var hidden = Child(npc.transform, "20005");
            hidden.SetActive(false);
            // The fire effect is nested under body/head; its count is 1 from the moment it is
            // added to an active object.
            var fire = Child(Child(Child(npc.transform, "body").transform, "head").transform, "longpenhuo1").AddComponent<Restarts>();
            var cracks = Child(Child(scene.transform, "fx_scene_denglu_1").transform, "particle_cracks").AddComponent<Restarts>();
            var build = new GameObject("login_build").AddComponent<Animation>();
            npc.AddComponent<CtrlNPC_2005>();

            // The child stays hidden through 30 frames and is shown on the 31st.
            for (int i = 0; i < 30; i++) EngineHost.Frame();
            Assert.False(hidden.activeSelf);
            EngineHost.Frame();
            Assert.True(hidden.activeSelf);

            EngineHost.FireAnimationEvent(npc, "penhuo", 1);
            EngineHost.FireAnimationEvent(npc, "penhuo", 1);
            // Each penhuo event restarts the fire once, so two events take the count from 1 to 3.
            Assert.Equal(3, fire.count);

            // A down event plays the Animation on the separate root login_build and restarts
            // particle_cracks under fx_scene_denglu_1 once, from 1 to 2.
            EngineHost.FireAnimationEvent(npc, "down", 2);
            Assert.True(build.isPlaying);
            Assert.Equal(2, cracks.count);
        }

        [Fact]
        public void TheHandOffHooksPassOnWhatTheyCarry()
        {
            var go = new GameObject("Rider");
            var hook = go.AddComponent<AnimationEvent>();
            var heard = new List<string>();
            // Firing before any delegate is set must not throw.
            EngineHost.FireAnimationEvent(go, "OnEvent", "jump");   // no delegate yet: nothing happens
            hook.onEvent = action => heard.Add(action);
            hook.onRiderEvent = cmd => heard.Add("rider " + cmd);
            EngineHost.FireAnimationEvent(go, "OnEvent", "attack");
            EngineHost.FireAnimationEvent(go, "OnRider", 3);
            // onEvent receives the string argument and onRiderEvent the int.
            Assert.Equal(new[] { "attack", "rider 3" }, heard);

            var prefab = new GameObject("Bundle");
            var bridge = prefab.AddComponent<AssetBridge>();
            AssetBridge.AddEntry(bridge, new AssetEntry());
            AssetBridge.AddEntry(bridge, new AssetEntry());
            prefab.AddComponent<AssetJsonBridge>().content = "{\"hp\":3}";

            var parsed = new List<object>();
            // The delegates are set after the prefab was built, so only the clone's wake-up
            // reaches them, with the clone as owner.
            AssetBridge.Parse = (owner, entries) => parsed.Add(owner.name + ":" + entries.Length);
            AssetJsonBridge.ParseJson = (owner, json) => parsed.Add(owner.name + ":" + json);
            Object.Instantiate(prefab);
            // The two entries arrive as an array, and the JSON text arrives unchanged.
            Assert.Equal(new object[] { "Bundle(Clone):2", "Bundle(Clone):{\"hp\":3}" }, parsed);
        }
    }
}
