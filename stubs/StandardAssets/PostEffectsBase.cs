// Stand-in for Standard Assets' UnityStandardAssets.ImageEffects.PostEffectsBase: nothing is rendered; effects count as supported and materials are plain stand-in materials.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [RequireComponent(typeof(Camera))]
    public class PostEffectsBase : MonoBehaviour
    {
        protected bool isSupported = true;

        public virtual bool CheckResources() => isSupported;

        /// <summary>
        /// Always true, ignoring needDepth; Standard Assets checks the platform's image-effect and
        /// depth support.
        /// </summary>
        protected bool CheckSupport(bool needDepth)
        {
            isSupported = true;
            return true;
        }

        protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
        {
            if (s == null)
                return null;
            if (m2Create != null && m2Create.shader == s)
                return m2Create;
            return new Material(s);
        }

        protected void ReportAutoDisable() =>
            Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
    }
}
