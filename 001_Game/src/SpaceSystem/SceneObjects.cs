/*
 * Captures the baked lightmap index and scale/offset of each lightmapped MeshRenderer and Terrain
 * under this object into serialized lists. In Awake it writes those values back onto the same
 * renderers and terrains, so the lightmap assignment stored with the object is applied again when
 * it loads. SaveLightmap must run before the lists hold anything to apply. SceneObjects only holds
 * lists of names and lightmap values.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SpaceSystem{
	public class PrefabLightmapData : MonoBehaviour
	{
		[System.Serializable]
		public struct RendererInfo
		{
			public Renderer renderer;
			public int lightmapIndex;
			public Vector4 lightmapScaleOffset;
		}

		[System.Serializable]
		public struct TerrainInfo
		{
			public Terrain terrain;
			public int lightmapIndex;
			public Vector4 lightmapScaleOffset;
		}
		
		public List<RendererInfo> _rendererInfo = new List<RendererInfo>();
		public List<TerrainInfo> _terrainInfo = new List<TerrainInfo>();
		
		void Awake(){  
			// Recreating null lists keeps the Clear, Add and Count calls in the methods below from
			// failing.
			if(_rendererInfo == null){
				_rendererInfo = new List<RendererInfo>();
			}
			if(_terrainInfo == null){
				_terrainInfo = new List<TerrainInfo>();
			}

			LoadLightmap();		
		}  
		
		public void SaveLightmap(){
			// Clearing first makes a repeated save replace the old entries instead of adding
			// duplicates.
			ClearLightmap();
			MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
			for(int i = 0 ; i < meshRenderers.Length ; ++i){
				// An index of -1 means the renderer has no lightmap. Such renderers are not
				// recorded, so loading never changes them.
				if(meshRenderers[i].lightmapIndex != -1){
					RendererInfo info = new RendererInfo();
					info.renderer = meshRenderers[i];
					info.lightmapScaleOffset = meshRenderers[i].lightmapScaleOffset;
					info.lightmapIndex = meshRenderers[i].lightmapIndex;
					_rendererInfo.Add(info);
				}
			}
			Terrain[] terrains = GetComponentsInChildren<Terrain>();
			for(int j=0 ; j<terrains.Length ; ++j){
				if(terrains[j].lightmapIndex != -1){
					TerrainInfo info = new TerrainInfo();
					info.terrain = terrains[j];
					info.lightmapScaleOffset = terrains[j].lightmapScaleOffset;
					info.lightmapIndex = terrains[j].lightmapIndex;
					_terrainInfo.Add(info);
				}
			}
		}
		
		public void ClearLightmap(){
			_rendererInfo.Clear();
			_terrainInfo.Clear();
		}
		
		public void LoadLightmap(){
			Debug.LogError("LoadLightmap");
			for(int i = 0 ; i < _rendererInfo.Count ; ++i){
				// Each entry holds a direct reference to its renderer, so only the renderers
				// captured by SaveLightmap are changed.
				_rendererInfo[i].renderer.lightmapIndex = _rendererInfo[i].lightmapIndex;
				_rendererInfo[i].renderer.lightmapScaleOffset = _rendererInfo[i].lightmapScaleOffset;
			}
			
			if(_terrainInfo.Count <= 0)
				return;
			for(int j = 0 ; j < _terrainInfo.Count ; ++j){
				_terrainInfo[j].terrain.lightmapIndex = _terrainInfo[j].lightmapIndex;
				_terrainInfo[j].terrain.lightmapScaleOffset = _terrainInfo[j].lightmapScaleOffset;	
			}
		}

	}

	/// <summary>
	/// Holds data only. No code in this class reads or fills these lists.
	/// </summary>
	public class SceneObjects : MonoBehaviour{
		public List<string> objects;
		public List<string> meshes;	
		public List<string> materials;
		public List<Vector4> lightmapScaleOffset;
		public List<int> lightmapIndex;
	}
}
