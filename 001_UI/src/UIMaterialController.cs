/*
 * Pushes a desaturation value, a brightness value and a tint to a list of CanvasRenderers. The two
 * values travel through EnableRectClipping's rect (x and y), and the tint through SetColor. The
 * controller collects its own renderers in Start, UIMaterialConnector adds more through
 * RegisterCanvasRenderers, and Update reapplies everything whenever a value changes or ForceUpdate
 * was called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;


public class UIMaterialController : MonoBehaviour
{
    private float _desaturation;

    public float desaturation 
    {
        get
        {
            return _desaturation;
        }

        set
        {
            _desaturation = value;
        }
    }



    public float brightness;
    private Color lastTint = Color.white;
    public Color tint = Color.white;

    private List<CanvasRenderer> _canvasRenderers = new List<CanvasRenderer>();
    /// <summary>
    /// Holds the values last sent, so Update can tell when desaturation or brightness changed.
    /// </summary>
    Rect rect;

    private bool forceUpdate = false;
    void Start()
    {
        CanvasRenderer c = GetComponent<CanvasRenderer>();

        if(c != null)
        {
            _canvasRenderers.Add(c);
        }

        CanvasRenderer[] canvasRenderers = GetComponentsInChildren<CanvasRenderer>(true);

        for(int i = 0; i < canvasRenderers.Length; i++)
        {
            if(SkipComponent(canvasRenderers[i].gameObject))
            {
                continue;
            }
            _canvasRenderers.Add(canvasRenderers[i]);
        }
    
        // Start runs after the first OnEnable, so this zeroes the values just sent; a nonzero
        // desaturation or brightness then triggers a reapply on the first Update.
        rect = new Rect(); 
    }

    void OnEnable()
    {
        UpdateMaterial();
    }

    void Update()
    {
        // Example: setting brightness to 0.5 while rect.y is 0 triggers one reapply; rect.y then
        // becomes 0.5 and later frames skip it until something changes again.
        if(rect.x != desaturation || rect.y != brightness || tint != lastTint || forceUpdate)
        {
            UpdateMaterial();
            forceUpdate = false;
            lastTint = tint;
        }
    }

    void UpdateMaterial()
    {
        rect.x = desaturation;
        rect.y = brightness;

        foreach(CanvasRenderer c in _canvasRenderers)
        {
            // Destroyed renderers compare equal to null through Unity's operator, so they are
            // skipped but stay in the list.
            if(c == null)
            {
                continue;
            }
            c.EnableRectClipping(rect);
            c.SetColor(tint);
        }
    }


    /// <summary>
    /// Static so UIMaterialConnector can apply the same rule; unlike SuperRectMask2D, TMP_SubMesh
    /// is not skipped here.
    /// </summary>
    public static bool SkipComponent(GameObject checkObject)
    {
        if (checkObject.GetComponent<TextMeshProUGUI>() != null)
        {
            return true;
        }
            
        if (checkObject.GetComponent<InlineGraphic>() != null)
        {
            return true;
        }

        return false;
    }

    public void ForceUpdate()
    {
        forceUpdate = true;
    }

    public void RegisterCanvasRenderers(List<CanvasRenderer> r)
    {
        // Renderers already collected in Start can be added again, so the list may hold
        // duplicates.
        _canvasRenderers.AddRange(r);
        ForceUpdate();
    }
    
    public void UnRegisterCanvasRenderers(List<CanvasRenderer> r)
    {
        // List.Remove takes out only the first matching entry, so a duplicated renderer stays
        // once; no update is forced here.
        foreach(CanvasRenderer c in r)
        {
            _canvasRenderers.Remove(c);
        }
    }
    
    
}
