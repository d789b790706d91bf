/*
 * Registers a RectMask2D subclass with SuperRectManager under an index that it gives back when
 * destroyed. Start finds the parent Canvas, asks the manager for a new index and stores that index
 * in parametersRect.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SuperRectMask2D : RectMask2D
{
    private List<CanvasRenderer> ourCanvasRenderers = new List<CanvasRenderer>();
    private List<CanvasRenderer> managedCanvasRenderers = new List<CanvasRenderer>();
    [NonSerialized]
    public int globalMaskIndex;
    public bool setValues;
    public float x;
    public float y;
    public float z;
    public float w;
    private Canvas parentCanvas;
    private Rect parametersRect;
    public int numUIManagedRenderers;

    public int numUIMaterialControllers;
    public int numCanvasRenderers;
    private List<UIMaterialController> _UIMaterialControllers = new List<UIMaterialController>();
    private List<GameObject> gameObjectsToProcess = new List<GameObject>();
    Vector3[] lastCorners = new Vector3[4];
    Vector4 clipVector = new Vector4();
    /// <summary>
    /// Needs SuperRectManager.Instance to exist before this Start runs, and again in OnDestroy.
    /// </summary>
    protected override void Start()
    {
        parentCanvas = gameObject.GetComponentInParent<Canvas>();
        parametersRect = new Rect(); 


        globalMaskIndex = SuperRectManager.Instance.GetNewSuperRectIndex();
        parametersRect = new Rect();
        // Setting xMax and yMax after x and y sizes the rect from those origins: for index 3 the
        // width is 3 and the height is 2.
        parametersRect.x = 0;
        parametersRect.y = 1;
        parametersRect.xMax = globalMaskIndex;
        parametersRect.yMax = globalMaskIndex;
        AddCanvasRenderersActual(this.gameObject);
    }

    public void AddCanvasRenderers(GameObject go)
    {
        AddCanvasRenderersActual(go);

    }

    public void AddCanvasRenderersActual(GameObject go)
    {
    }

    public override void PerformClipping()
    {
    }

     /// <summary>
     /// TextMeshPro text, its sub-meshes and InlineGraphic objects count as skipped.
     /// </summary>
     private bool SkipComponent(GameObject checkObject)
    {
        if (checkObject.GetComponent<TextMeshProUGUI>() != null)
        {
            return true;
        }

        if (checkObject.GetComponent<TMP_SubMesh>() != null)
        {
            return true;
        }

        if (checkObject.GetComponent<InlineGraphic>() != null)
        {
            return true;
        }

        return false;
    }

    void OnDestroy()
    {
        SuperRectManager.Instance.RemoveSuperRect(globalMaskIndex);
    }

}
