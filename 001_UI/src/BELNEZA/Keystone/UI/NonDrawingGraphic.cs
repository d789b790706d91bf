/*
 * A Graphic that builds an empty mesh and skips dirty marking, so it draws nothing yet still
 * occupies a rect for raycasting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
    public class NonDrawingGraphic : Graphic
    {
        public override void SetMaterialDirty() { return; }
        public override void SetVerticesDirty() { return; }

        protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
