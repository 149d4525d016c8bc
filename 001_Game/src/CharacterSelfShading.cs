/*
 * Declares a character shading component's settings: serialized toggles for emission, emission
 * flow, reflection, rim light, light-probe lighting, overlay, alpha test, dissolve and stone, a
 * flow UV space choice, and ranged sliders for dissolve and stone. Private underscore fields hold
 * a second copy of each toggle and of the UV space. Three shader slots, a material slot and a
 * running flag start null or false.
 */
using System;
using UnityEngine;
using ShaderUtils;

[ExecuteInEditMode]
public class CharacterSelfShading : MonoBehaviour
{
    [SerializeField]
    public bool SelfEmissive = false;
    [SerializeField]
    public bool SelfEmissiveFlow = false;
    [SerializeField]
    public bool EnvReflective = false;
    [SerializeField]
    public bool RimLight = false;
    [SerializeField]
    public bool LightProbeSHLight = false;
    [SerializeField]
    public bool Overlay = false;
    [SerializeField]
    public bool AlphaTest = false;
    [SerializeField]
    public bool Dissolve = false;
    [SerializeField]
    public bool Stone = false;
    [SerializeField]
    public eFLOWUVSPACE FlowUVSpace = eFLOWUVSPACE.UVSPACE;

    bool _selfEmissive = false;
    bool _selfEmissiveFlow = false;
    bool _envReflective = false;
    bool _rimLight = false;
    bool _lightProbeSHLight = false;
    bool _overlay = false;
    bool _alphaTest = false;

    [Range(0f, 10f)]
    public float DissolveScale = 0f;
    bool _dissolve = false;

    [Range(0f, 1f)]
    public float StoneGray = 0f;

    [Range(0f, 3f)]
    public float StoneContrast = 1f;

    [Range(-1f, 1f)]
    public float StoneBright = 0.0f;

    bool _stone = false;

    Shader _normalShader = null;
    Shader _dissolveShader = null;
    Shader _stoneShader = null;

    Material _realSharedMaterial = null;

    bool _isRunning = false;
    /// <summary>
    /// Choices for FlowUVSpace; UVSPACE is the default for both the public field and its private
    /// copy.
    /// </summary>
    public enum eFLOWUVSPACE
    {
        UVSPACE,
        OBJSPACE,
        SCREENSPACE
    } ;
    eFLOWUVSPACE _flowUVSpace = eFLOWUVSPACE.UVSPACE;
}
