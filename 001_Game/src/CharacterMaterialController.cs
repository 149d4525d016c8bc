/*
 * Toggles the EMISSIVE_FLOW_ON shader keyword on this object's renderer material to match the
 * _EmissiveFlow checkbox. Start copies the flag into the private mirror and applies it once. In
 * the editor, Update reapplies it only when the checkbox differs from the mirror, and skips this
 * while ShaderRuntime.inGameRuntime is set. UpdateMaterial edits sharedMaterial in the editor
 * outside game runtime, and otherwise edits material, which Unity returns as a per-renderer
 * instance.
 */
using UnityEngine;
using ShaderUtils;

[ExecuteInEditMode]
public class CharacterMaterialController : MonoBehaviour
{
    public bool _EmissiveFlow = false;
    /// <summary>
    /// Last applied value, so keyword changes happen only on frames where the checkbox actually
    /// changed.
    /// </summary>
    bool _IsEmissiveFlow = false;

	// Use this for initialization
	void Start () 
    {
        _IsEmissiveFlow = _EmissiveFlow;
        UpdateMaterial();
	}
	
	// Update is called once per frame
	void Update () 
    {
        if(Application.isEditor)
        {
            if(ShaderRuntime.inGameRuntime)
                return;
            if(_IsEmissiveFlow != _EmissiveFlow)
            {
                _IsEmissiveFlow = _EmissiveFlow;
                UpdateMaterial();
            }
        }
	}
    void UpdateMaterial()
    {
        if(GetComponent<Renderer>() == null)
            return;

        if(Application.isEditor)
        {
            if(ShaderRuntime.inGameRuntime)
            {
                if(GetComponent<Renderer>().material != null)
                    UpdateKeyWord(GetComponent<Renderer>().material);
            }
            else
            {
                if(GetComponent<Renderer>().sharedMaterial != null)
                    UpdateKeyWord(GetComponent<Renderer>().sharedMaterial);
            }
        }
        else
        {
            if(GetComponent<Renderer>().material != null)
                UpdateKeyWord(GetComponent<Renderer>().material);
        }
    }
    void UpdateKeyWord(Material m)
    {
        if(_IsEmissiveFlow)
        {
            m.EnableKeyword("EMISSIVE_FLOW_ON");
        }
        else
        {
            m.DisableKeyword("EMISSIVE_FLOW_ON");
        }
    }
}
