/*
 * Holds text shader settings as numeric and colour child properties and pushes them into every
 * registered Material. Materials join through AddMaterial, and onChange reruns ConfigureShaders so
 * any property edit reaches all of them. ConfigureShader converts the stored numbers into the
 * _Edge, _Outline and _Glow vectors and the two colours that the shader reads.
 */
using UnityEngine;
using System.Collections.Generic;
using TorroNor;

public class GUITextStyle : NeuronEx {
    private List<Material> _materials = null;

    public GUITextStyle(Neuron parent, CreationParameters parameters) : base(parent, parameters) {
        this.VerifyProperty("aascale", 0.45);
        this.VerifyProperty("edge", 0.4);
        this.VerifyProperty("outline", 0.4);
        this.VerifyProperty("outlinesize", 0.15);
        this.VerifyProperty("glowx", 0.0);
        this.VerifyProperty("glowy", -3.0);
        this.VerifyProperty("glowstart", 0.2);
        this.VerifyProperty("glowend", 0.7);

        this.VerifyColor("outlineColor");
        // A glow colour the node lacks starts at half alpha.
        if (tryGetChild("glowColor") == null) {
            this.VerifyColor("glowColor").a = 0.5f;
        }
    }

    private GUIColor VerifyColor(string name) {
        GUIColor color = tryGetChild(name) as GUIColor;
        if (color == null) {
            color = Extensions.CreateNode(name, "color", this, null) as GUIColor;
        }
        return color;
    }

    public void AddMaterial(Material material) {
        if (_materials == null) {
            _materials = new List<Material>();
        }
        else
        {
            // A material with the same name as one already held replaces it, and the new one goes
            // to the end of the list.
            int index = _materials.FindIndex((Material obj) => { return obj != null && obj.name == material.name; });
            if (index >= 0)
            {
                _materials.RemoveAt(index);
            }
        }

        _materials.Add(material);
    }

    public void RemoveMaterial(Material material) {
        if (_materials == null) {
            return;
        }

        _materials.Remove(material);
    }

    private Vector4 Edge
    {
        get 
        { 
            float edge = (float)getNumber("edge");
            // With the defaults edge 0.4 and aascale 0.45 this gives (0.4, -0.05, 0, 0).
            float aa = edge - (float)getNumber("aascale");
            return new Vector4(edge, aa, 0, 0);
        }
    }

    private Vector4 Outline
    {
        get 
        {
            // Outline values are scaled by 0.1; the defaults give w = 0.04, d = a = 1.015 and x =
            // 1.015 - 0.45 = 0.565.
            float w = (float)getNumber("outline") * 0.1f;
            float d = 1f + (float)getNumber("outlinesize") * 0.1f;
            float a = d;
            float x = a - (float)getNumber("aascale");
            return new Vector4(w, d, a, x); 
        }
    }

    private Color OutlineColor
    {
        get 
        { 
            return (getChild("outlineColor") as GUIColor).color; 
        }
    }

    private Vector4 Glow(Texture texture)
    {
        // Glow offsets are divided by the texture size, with y divided by the negated height:
        // glowy -3 on a 512-high texture gives about 0.00586. With no texture the divisors are 1
        // and -1, so y becomes 3.
        float x = (float)getNumber("glowx") / (texture == null ? 1 : texture.width);
        float y = (float)getNumber("glowy") / (texture == null ? -1 : -texture.height);
        float z = (float)getNumber("glowstart");
        float w = (float)getNumber("glowend");
        return new Vector4(x, y, z, w);
    }

    private Color GlowColor
    {
        get 
        { 
            return (getChild("glowColor") as GUIColor).color; 
        }
    }

    public override bool onChange(string changePath)
    {
        ConfigureShaders();
        return true;
    }

    public void ConfigureShaders()
    {
        if (_materials == null || _materials.Count == 0)
        {
            return;
        }
        
        int num = _materials.Count;
        int index = 0;
        // num counts down the starting size while index advances only past kept entries, so each
        // original entry is visited once even as null ones are removed; for example, [A, null, B]
        // configures A, removes the null, then configures B.
        while (num > 0)
        {
            Material material = _materials[index];
            if (material != null)
            {
                ConfigureShader (material);
                index++;
            }
            else
            {
                _materials.RemoveAt (index);
            }
            num--;
        }
    }

    private void ConfigureShader(Material material)
    {
        // The main texture is read so that Glow can scale its offsets by the texture's size.
        Texture tex = material.GetTexture("_MainTex");
        Vector4 _edge = Edge;
        Vector4 _outline = Outline;
        Vector4 _glow = Glow(tex);
        Color _outlineColor = OutlineColor;
        Color _glowColor = GlowColor;
        
        material.SetVector("_Edge", _edge);
        material.SetVector("_Outline", _outline);
        material.SetVector("_Glow", _glow);
        material.SetColor("_OutlineColor", _outlineColor);
        material.SetColor("_GlowColor", _glowColor);
    }
}
