/*
 * Holds one snapshot of a fixed set of shader floats and colors plus four keywords, each paired
 * with a b-prefixed flag. The flag says whether an override should touch that value.
 * CopyFromMaterial reads a material into a snapshot and CopyToMaterial writes a snapshot back.
 * LerpTo blends a base snapshot toward a destination and writes into a caller-supplied result.
 * MaterialOverrideMixer keeps one snapshot per instanced material as the base, blends it each
 * frame toward the top registered override, and copies the result onto the material. Destination
 * colors come from their gradients sampled at a normalized time, so one override can animate its
 * colors over that time.
 */
using System;
using UnityEngine;

// Used to copy the values from expressionProperties to expressions.
[Serializable]
public class MaterialProperties
{
    /// <summary>
    /// Each value field pairs with a b_ flag. LerpTo reads the flags only from the destination, so
    /// a false flag keeps the base value. Color fields start white, matching what GetMaterialColor
    /// returns for a missing property.
    /// </summary>
    public Color _SpecularColor = Color.white;
    /// <summary>
    /// CopyFromMaterial replaces these gradients with flat ones built from the material's color.
    /// LerpTo samples the destination's gradient rather than reading its color field.
    /// </summary>
    public Gradient _SpecularGradient = new Gradient();
    public float _NL;
    public bool b_NL;
    public float _NL2;
    public bool b_NL2;
    public float _NormalMapIntensity;
    public bool b_NormalMapIntensity;
    public float _DiffuseIntensity;
    public bool b_DiffuseIntensity;
    public bool b_SpecularColor;
    public float _GlossModulation;
    public bool b_GlossModulation;
    public float _SpecularIntensity;
    public bool b_SpecularIntensity;
    
    /// <summary>
    /// For each keyword group, the upper-case field holds the keyword state and the bXXX field says
    /// whether an override may switch it.
    /// </summary>
    public bool FRESNEL_ON;
    public bool bFRESNEL_ON;
    public Color _FresnelColor = Color.white;
    public Gradient _FresnelGradient = new Gradient();
    public bool b_FresnelColor;
    public float _FresnelPower;
    public bool b_FresnelPower;
    public float _FresnelIntensity;
    public bool b_FresnelIntensity;
    
    public bool REFLECTION_ON;
    public bool bREFLECTION_ON;
    public Color _ReflectionColor = Color.white;
    public Gradient _ReflectionGradient = new Gradient();
    public bool b_ReflectionColor;
    public float _ReflectionHDR;
    public bool b_ReflectionHDR;
    public float _ReflectionGloss;
    public bool b_ReflectionGloss;
    
    public bool EMISSIVE_ON;
    public bool bEMISSIVE_ON;
    public Color _EmissionColor = Color.white;
    public Gradient _EmissionGradient = new Gradient();
    public bool b_EmissionColor;
    public float _EmissionIntensity;
    public bool b_EmissionIntensity;

    public bool TINT_ON;
    public bool bTINT_ON;
    public Color _Tint = Color.white;
    public Gradient _TintGradient = new Gradient();
    public bool b_Tint;

    /// <summary>
    /// Copies every field, but gradients are assigned by reference. Afterwards both instances share
    /// the same Gradient objects, so key changes on one show in the other. Numbers, bools and
    /// colors are value types and are copied.
    /// </summary>
    public void CopyFromMaterialProperies(MaterialProperties prop) {
        _NL = prop._NL;
        b_NL = prop.b_NL;
        _NL2 = prop._NL2;
        b_NL2 = prop.b_NL2;
        _NormalMapIntensity = prop._NormalMapIntensity;
        b_NormalMapIntensity = prop.b_NormalMapIntensity;
        _DiffuseIntensity = prop._DiffuseIntensity;
        b_DiffuseIntensity = prop.b_DiffuseIntensity;
        _SpecularColor = prop._SpecularColor;
        _SpecularGradient = prop._SpecularGradient;
        b_SpecularColor = prop.b_SpecularColor;
        _GlossModulation = prop._GlossModulation;
        b_GlossModulation = prop.b_GlossModulation;
        _SpecularIntensity = prop._SpecularIntensity;
        b_SpecularIntensity = prop.b_SpecularIntensity;

        FRESNEL_ON = prop.FRESNEL_ON;
        bFRESNEL_ON = prop.bFRESNEL_ON;
        _FresnelColor = prop._FresnelColor;
        _FresnelGradient = prop._FresnelGradient;
        b_FresnelColor = prop.b_FresnelColor;
        _FresnelPower = prop._FresnelPower;
        b_FresnelPower = prop.b_FresnelPower;
        _FresnelIntensity = prop._FresnelIntensity;
        b_FresnelIntensity = prop.b_FresnelIntensity;

        REFLECTION_ON = prop.REFLECTION_ON;
        bREFLECTION_ON = prop.bREFLECTION_ON;
        _ReflectionColor = prop._ReflectionColor;
        _ReflectionGradient = prop._ReflectionGradient;
        b_ReflectionColor = prop.b_ReflectionColor;
        _ReflectionHDR = prop._ReflectionHDR;
        b_ReflectionHDR = prop.b_ReflectionHDR;
        _ReflectionGloss = prop._ReflectionGloss;
        b_ReflectionGloss = prop.b_ReflectionGloss;

        EMISSIVE_ON = prop.EMISSIVE_ON;
        bEMISSIVE_ON = prop.bEMISSIVE_ON;
        _EmissionColor = prop._EmissionColor;
        _EmissionGradient = prop._EmissionGradient;
        b_EmissionColor = prop.b_EmissionColor;
        _EmissionIntensity = prop._EmissionIntensity;
        b_EmissionIntensity = prop.b_EmissionIntensity;

        TINT_ON = prop.TINT_ON;
        bTINT_ON = prop.bTINT_ON;
        _Tint = prop._Tint;
        _TintGradient = prop._TintGradient;
        b_Tint = prop.b_Tint;
    }

    // Copies from the overall properties of the base material onto its component parts
    public void CopyFromMaterial(Material material)
    {
        // Reads values and keyword states only and leaves every b_ flag as it was. Used as a
        // LerpTo destination, such a snapshot overrides nothing unless its flags are set
        // elsewhere. Properties the shader lacks read as 0 or white.
        _NL = GetMaterialFloat(material, "_NL");
        _NL2 = GetMaterialFloat(material, "_NL2");
        _NormalMapIntensity = GetMaterialFloat(material, "_NormalMapIntensity");
        _DiffuseIntensity = GetMaterialFloat(material, "_DiffuseIntensity");
        _SpecularColor = GetMaterialColor(material, "_SpecularColor");
        // Each gradient is rebuilt flat from the color just read, so sampling it at any time
        // returns that color, with alpha 1.
        _SpecularGradient = GetGradientFromColor(_SpecularColor); 
        _GlossModulation = GetMaterialFloat(material, "_GlossModulation");
        _SpecularIntensity = GetMaterialFloat(material, "_SpecularIntensity");

        FRESNEL_ON = material.IsKeywordEnabled("FRESNEL_ON");
        _FresnelColor = GetMaterialColor(material, "_FresnelColor");
        _FresnelGradient = GetGradientFromColor(_FresnelColor);
        _FresnelPower = GetMaterialFloat(material, "_FresnelPower");
        _FresnelIntensity = GetMaterialFloat(material, "_FresnelIntensity");

        REFLECTION_ON = material.IsKeywordEnabled("REFLECTION_ON");
        _ReflectionColor = GetMaterialColor(material, "_ReflectionColor");
        _ReflectionGradient = GetGradientFromColor(_ReflectionColor);
        _ReflectionHDR = GetMaterialFloat(material, "_ReflectionHDR");
        _ReflectionGloss = GetMaterialFloat(material, "_ReflectionGloss");

        EMISSIVE_ON = material.IsKeywordEnabled("EMISSIVE_ON");
        _EmissionColor = GetMaterialColor(material, "_EmissionColor");
        _EmissionGradient = GetGradientFromColor(_EmissionColor);
        _EmissionIntensity = GetMaterialFloat(material, "_EmissionIntensity");

        TINT_ON = material.IsKeywordEnabled("TINT_ON");
        _Tint = GetMaterialColor(material, "_Tint");
        _TintGradient = GetGradientFromColor(_Tint);

    }

    /// <summary>
    /// Writes values and keywords but neither gradients nor flags. The setters skip properties the
    /// shader lacks, while the keywords are enabled or disabled in every case.
    /// </summary>
    public void CopyToMaterial(Material material)
    {
        // Overall properties
        SetMaterialFloat(material, "_NL", _NL);
        SetMaterialFloat(material, "_NL2", _NL2);
        SetMaterialFloat(material, "_NormalMapIntensity", _NormalMapIntensity);
        SetMaterialFloat(material, "_DiffuseIntensity", _DiffuseIntensity);
        SetMaterialColor(material, "_SpecularColor", _SpecularColor);
        SetMaterialFloat(material, "_GlossModulation", _GlossModulation);
        SetMaterialFloat(material, "_SpecularIntensity", _SpecularIntensity);

        // Fresnel properties
        if (FRESNEL_ON) { material.EnableKeyword("FRESNEL_ON"); }
        else { material.DisableKeyword("FRESNEL_ON"); }
        SetMaterialColor(material, "_FresnelColor", _FresnelColor);
        SetMaterialFloat(material, "_FresnelPower", _FresnelPower);
        SetMaterialFloat(material, "_FresnelIntensity", _FresnelIntensity);

        // Reflection properties
        if (REFLECTION_ON) { material.EnableKeyword("REFLECTION_ON"); }
        else { material.DisableKeyword("REFLECTION_ON"); }
        SetMaterialColor(material, "_ReflectionColor", _ReflectionColor);
        SetMaterialFloat(material, "_ReflectionHDR", _ReflectionHDR);
        SetMaterialFloat(material, "_ReflectionGloss", _ReflectionGloss);

        // Emission properties
        if (EMISSIVE_ON) { material.EnableKeyword("EMISSIVE_ON"); }
        else { material.DisableKeyword("EMISSIVE_ON");; }
        SetMaterialColor(material, "_EmissionColor", _EmissionColor);
        SetMaterialFloat(material, "_EmissionIntensity", _EmissionIntensity);

        // Tint properties
        if (TINT_ON) { material.EnableKeyword("TINT_ON"); }
        else { material.DisableKeyword("TINT_ON"); }
        SetMaterialColor(material, "_Tint", _Tint);

    }

    /// <summary>
    /// Blends this instance, the base, toward destination by amount and writes into result, which
    /// must be non-null. Result's gradients and flags are not assigned here and keep whatever they
    /// held. The mixer reuses one result object for all materials, copying it out after each call.
    /// </summary>
    public void LerpTo(ref MaterialProperties result, MaterialProperties destination, float amount, float time)
    {
        result._NL = LerpIfEnabled(_NL, destination._NL, amount, destination.b_NL);
        result._NL2 = LerpIfEnabled(_NL2, destination._NL2, amount, destination.b_NL2);
        result._NormalMapIntensity = LerpIfEnabled(_NormalMapIntensity, destination._NormalMapIntensity, amount, destination.b_NormalMapIntensity);
        result._DiffuseIntensity = LerpIfEnabled(_DiffuseIntensity, destination._DiffuseIntensity, amount, destination.b_DiffuseIntensity);
        result._SpecularIntensity = LerpIfEnabled(_SpecularIntensity, destination._SpecularIntensity, amount, destination.b_SpecularIntensity);
        result._GlossModulation = LerpIfEnabled(_GlossModulation, destination._GlossModulation, amount, destination.b_GlossModulation);
        // The destination's color is first overwritten with its gradient sampled at time, so this
        // call changes the destination itself. The base color is the plain value read from the
        // material.
        destination._SpecularColor = destination._SpecularGradient.Evaluate(time);
        result._SpecularColor = LerpIfEnabled(_SpecularColor, destination._SpecularColor, amount, destination.b_SpecularColor);

        // Keywords do not blend. With the flag on, any amount above 0 takes the destination state,
        // so a keyword switches on the first frame of a fade-in rather than halfway through.
        result.FRESNEL_ON = LerpIfEnabled(FRESNEL_ON, destination.FRESNEL_ON, amount, destination.bFRESNEL_ON);
        // Fresnel intensity is blended with amount, so at amount 0.5 it moves 50% of
        // the way.
        result._FresnelIntensity = LerpIfEnabled(_FresnelIntensity, destination._FresnelIntensity, amount, destination.b_FresnelIntensity);
        result._FresnelPower = LerpIfEnabled(_FresnelPower, destination._FresnelPower, amount, destination.b_FresnelPower);
        destination._FresnelColor = destination._FresnelGradient.Evaluate(time);
        result._FresnelColor = LerpIfEnabled(_FresnelColor, destination._FresnelColor, amount, destination.b_FresnelColor);


        result.REFLECTION_ON = LerpIfEnabled(REFLECTION_ON, destination.REFLECTION_ON, amount, destination.bREFLECTION_ON);  
        result._ReflectionHDR = LerpIfEnabled(_ReflectionHDR, destination._ReflectionHDR, amount, destination.b_ReflectionHDR);
        result._ReflectionGloss = LerpIfEnabled(_ReflectionGloss, destination._ReflectionGloss, amount, destination.b_ReflectionGloss);
        destination._ReflectionColor = destination._ReflectionGradient.Evaluate(time);
        result._ReflectionColor = LerpIfEnabled(_ReflectionColor, destination._ReflectionColor, amount, destination.b_ReflectionColor);

        result.EMISSIVE_ON = LerpIfEnabled(EMISSIVE_ON, destination.EMISSIVE_ON, amount, destination.bEMISSIVE_ON);
        result._EmissionIntensity = LerpIfEnabled(_EmissionIntensity, destination._EmissionIntensity, amount, destination.b_EmissionIntensity);
        destination._EmissionColor = destination._EmissionGradient.Evaluate(time);
        result._EmissionColor = LerpIfEnabled(_EmissionColor, destination._EmissionColor, amount, destination.b_EmissionColor);

        result.TINT_ON = LerpIfEnabled(TINT_ON, destination.TINT_ON, amount, destination.bTINT_ON);
        destination._Tint = destination._TintGradient.Evaluate(time);
        result._Tint = LerpIfEnabled(_Tint, destination._Tint, amount, destination.b_Tint);
    }

    /// <summary>
    /// A missing property yields 0, so a shader lacking, say, _NL still gives a snapshot with every
    /// float set.
    /// </summary>
    private float GetMaterialFloat(Material material, string name)
    {
        if (material.HasProperty(name))
        {
            return material.GetFloat(name);
        }

        return 0.0f;
    }

    /// <summary>
    /// A missing color property yields white.
    /// </summary>
    private Color GetMaterialColor(Material material, string name)
    {
        if (material.HasProperty(name))
        {
            return material.GetColor(name);
        }

        return Color.white;
    }

    // Generates a gradient, setting all time key values to a specific Color
    private Gradient GetGradientFromColor(Color materialColor)
    {
        // Two color keys of the same color at times 0 and 1, and alpha 1 at both ends. For
        // example, (1,0,0,0.5) evaluates to (1,0,0,1) at every time, so the source alpha is not
        // kept.
        Gradient tmpGradient = new Gradient();
        GradientColorKey[] colorKeys = new GradientColorKey[2];
        GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];
        colorKeys[0] = new GradientColorKey(materialColor, 0.0f);
        colorKeys[1] = new GradientColorKey(materialColor, 1.0f);
        alphaKeys[0] = new GradientAlphaKey(1.0f, 0.0f);
        alphaKeys[1] = new GradientAlphaKey(1.0f, 1.0f);
        tmpGradient.SetKeys(colorKeys, alphaKeys);
        return tmpGradient;
    }

    /// <summary>
    /// Same as GetGradientFromColor behind a HasProperty check. A missing property gives a default
    /// new Gradient rather than a flat white one.
    /// </summary>
    private Gradient GetMaterialColorAsGradient(Material material, string name)
    {
        if (material.HasProperty(name))
        {
            Color materialColor = material.GetColor(name);
            Gradient newGradient = GetGradientFromColor(materialColor);
            return newGradient;
        }

        return new Gradient();
    }

    /// <summary>
    /// A property the shader lacks is skipped without error, so one snapshot can be written to
    /// materials using different shaders.
    /// </summary>
    private void SetMaterialFloat(Material material, string name, float value)
    {
        if (material.HasProperty(name))
            material.SetFloat(name, value);
    }

    private void SetMaterialColor(Material material, string name, Color value)
    {
        if (material.HasProperty(name))
            material.SetColor(name, value);
    }

    /// <summary>
    /// When enabled, an amount of 0 or below keeps from and anything above 0 gives to. When
    /// disabled, from is kept.
    /// </summary>
    private bool LerpIfEnabled(bool from, bool to, float amount, bool enabled) {
        return enabled ? (amount > 0.0f ? to : from) : from;
    }

    /// <summary>
    /// Mathf.Lerp clamps amount to 0..1. From 2 to 6 at amount 0.25 gives 3, and at amount 1.5
    /// gives 6.
    /// </summary>
    private float LerpIfEnabled(float from, float to, float amount, bool enabled) {
        return enabled ? Mathf.Lerp(from, to, amount) : from;
    }

    /// <summary>
    /// This version does not clamp, and alpha blends like the other channels. From 0.2 to 1.0 at
    /// amount 0.25 gives 0.4, while amount 1.5 gives 1.4.
    /// </summary>
    private Color LerpIfEnabled(Color from, Color to, float amount, bool enabled) {
        return enabled ? from + (to - from) * amount : from;
    }
}
