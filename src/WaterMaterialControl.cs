/*
 * Keeps a water object's shader in step with a chosen quality tier and face-culling mode, and
 * registers the object with the main camera's CameraDepthMode when the tier needs depth. Awake
 * reads both settings from the shared material's current shader name. Setting either property,
 * directly or through the string setters, rebuilds the shader name from the two tables and swaps
 * the shader, then reruns the depth registration while the component is active.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WaterMaterialControl : MonoBehaviour
{
    /// <summary>
    /// Tier names are prefixes and culling names are suffixes, so each tier/culling pair maps to
    /// one shader name.
    /// </summary>
    public static readonly System.Collections.Generic.Dictionary<RenderType, string> ShaderNames = new System.Collections.Generic.Dictionary<RenderType, string>
    {
        {RenderType.Simple, "CalmWater/Calm Water Simple"},
        {RenderType.Medium, "CalmWater/Calm Water Medium"},
        {RenderType.Heavy, "CalmWater/Calm Water Heavy"}
    };

    public static readonly System.Collections.Generic.Dictionary<CullType, string> CullNames = new System.Collections.Generic.Dictionary<CullType, string>
    {
        {CullType.OneSided, " [Single Sided]"},
        {CullType.DoubleSided, " [Double Sided]"}
    };

    public enum RenderType
    {
        Undefined,
        Simple,
        Medium,
        Heavy
    }

    public enum CullType
    {
        Undefined,
        OneSided,
        DoubleSided
    }

    RenderType waterType = RenderType.Undefined;
    CullType culling = CullType.Undefined;

    Renderer renderer;
    Material material;

    public RenderType WaterType
    {
        get { return waterType; }
        set
        {
            waterType = value;
            UpdateWaterType();
        }
    }

    public CullType Culling
    {
        get { return culling; }
        set
        {
            culling = value;
            UpdateWaterType();
        }
    }

    void UpdateWaterType()
    {
        // Both settings must be known first, since indexing either table with Undefined would
        // throw KeyNotFoundException.
        if (waterType == RenderType.Undefined || culling == CullType.Undefined)
            return;
        
        // Example: Heavy with DoubleSided gives "CalmWater/Calm Water Heavy [Double Sided]".
        string shaderName = ShaderNames[waterType] + CullNames[culling];

        Shader newShader = Shader.Find(shaderName);
        if (newShader != null)
        {
            // This is the renderer's shared material, so the swap affects every renderer that uses
            // it.
            material.shader = newShader;

            if (gameObject.activeInHierarchy && enabled)
                OnEnable();
        }
        else
        {
            throw new System.Exception(string.Format("Shader {0} not found", shaderName));
        }
    }

    public void SetRenderType(string renderType)
    {
        // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not a
        // member.
        SetRenderType((RenderType)System.Enum.Parse(typeof(RenderType), renderType));
    }

    public void SetRenderType(RenderType renderType)
    {
        WaterType = renderType;
    }

    public void SetCullingType(string cullType)
    {
        SetCullingType((CullType)System.Enum.Parse(typeof(CullType), cullType));
    }

    public void SetCullingType(CullType cullType)
    {
        Culling = cullType;
    }

    // Use this for initialization
    void Awake()
    {
        renderer = GetComponent<Renderer>();
        material = renderer.sharedMaterial;

        Shader shader = material.shader;

        // Matching is by substring; a shader name that matches no table entry leaves the field
        // Undefined, which is logged below.
        foreach (var pair in ShaderNames)
        {
            if (shader.name.Contains(pair.Value))
            {
                waterType = pair.Key;
                break;
            }
        }

        foreach (var pair in CullNames)
        {
            if (shader.name.Contains(pair.Value))
            {
                culling = pair.Key;
                break;
            }
        }

        if (waterType == RenderType.Undefined) 
            Debug.LogError(shader.name + " is unsupported");
        else if (culling == CullType.Undefined)
            Debug.LogError(shader.name + " is unsupported");
    }

    void OnEnable()
    {
        // Relies on enum order: Medium and Heavy request depth, while Simple and Undefined release
        // it.
        if (waterType >= RenderType.Medium)
        {
            CameraDepthMode depthMode = Camera.main.GetComponent<CameraDepthMode>();
            if (depthMode != null)
                depthMode.AddDepthRequester(this);
            else
                Debug.LogError("CameraDepthMode component does not exist on main camera");
        }
        else
        {
            CameraDepthMode depthMode = Camera.main.GetComponent<CameraDepthMode>();
            if (depthMode != null)
                depthMode.RemoveDepthRequester(this);
        }
    }

    void OnDisable()
    {
        // Removing on disable keeps the camera from counting this object once it is inactive.
        CameraDepthMode depthMode = Camera.main.GetComponent<CameraDepthMode>();
        if (depthMode != null)
            depthMode.RemoveDepthRequester(this);
    }
}
