/*
 * Gathers the CanvasRenderers on this object and its children, including inactive ones but without
 * those UIMaterialController.SkipComponent rejects. It hands them to the nearest
 * UIMaterialController on this object or its parents, so that controller's tint and values reach
 * them. It unregisters them on destroy. Enabling or disabling this object only asks the controller
 * to reapply its settings on its next Update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UIMaterialConnector : MonoBehaviour
{
    UIMaterialController controller;
    
    private List<CanvasRenderer> _canvasRenderers = new List<CanvasRenderer>();
    // Start is called before the first frame update
    void Start()
    {
        CanvasRenderer c = GetComponent<CanvasRenderer>();

        if(c != null)
        {
            _canvasRenderers.Add(c);
        }

        // Passing true also collects renderers on inactive children.
        CanvasRenderer[] canvasRenderers = GetComponentsInChildren<CanvasRenderer>(true);

        for(int i = 0; i < canvasRenderers.Length; i++)
        {
            if(UIMaterialController.SkipComponent(canvasRenderers[i].gameObject))
            {
                continue;
            }
            _canvasRenderers.Add(canvasRenderers[i]);
        }

        if(_canvasRenderers.Count == 0)
        {
            Debug.LogWarning("_canvasRenderers.Count == 0");
        }
        
        controller = GetComponentInParent<UIMaterialController>();
        if(controller == null)
        {
            Debug.LogWarning("controller == null");
        }
      
        RegisterSelf();
    }

    void RegisterSelf()
    {
        // Looks up the controller again instead of relying on the value Start just found.
        controller = GetComponentInParent<UIMaterialController>();
        if(controller != null)
        {
            // With no renderers there is nothing to register, so the controller is not touched and
            // no update is forced.
            if(_canvasRenderers.Count != 0)
            {
                controller.RegisterCanvasRenderers(_canvasRenderers);
            }
        }
    }
    void UnRegisterSelf()
    {
        if(controller != null)
        {
            if(_canvasRenderers.Count != 0)
            {
                controller.UnRegisterCanvasRenderers(_canvasRenderers);
            }
        }
    }

    void OnEnable()
    {
        // On the first activation OnEnable runs before Start, so controller is still null and
        // nothing happens.
        if(controller != null)
            {
                if(_canvasRenderers.Count != 0)
                {
                    controller.ForceUpdate();
                }
            }
    }

    void OnDisable()
    {
        if(controller != null)
            {
                if(_canvasRenderers.Count != 0)
                {
                    controller.ForceUpdate();
                }
            }
    }

    void OnDestroy()
    {
        // Uses the controller found at registration; if it was destroyed first, Unity's null check
        // skips unregistering.
        UnRegisterSelf();
    }


 
}
