/*
 * Applies shader, outline, emission and color changes to all renderers under this object at once,
 * by forwarding each call to a RendererHandler on each child Renderer.
 */
using System.Linq;
using UnityEngine;

namespace GameCore
{
    public class ModelHandler : MonoBehaviour
    {
        RendererHandler[] m_modelRens;
        /// <summary>
        /// Filled once on first access, adding a RendererHandler where one is missing; renderers
        /// added to the hierarchy later are not picked up.
        /// </summary>
        public RendererHandler[] modelRens => m_modelRens != null ? m_modelRens : m_modelRens = this.GetComponentsInChildren<Renderer>().Select(x => x.GetOrAddComponent<RendererHandler>()).ToArray();

        public void SetShaderToInitial()
        {
            modelRens.Foreach(x => x.SetShaderToInitial());
        }

        public void SetOutlineEnabled(bool value)
        {
            modelRens.Foreach(x => x.outlineEnabled = value);
        }

        public void UpdateDrawOutline(Color color)
        {
            modelRens.Foreach(x => x.UpdateDrawOutline(color));
        }

        public void UpdateEmissionColor(Color color)
        {
            modelRens.Foreach(x => x.UpdateEmissionColor(color));
        }

        public void SetColor(Color color)
        {
            modelRens.Foreach(x => x.color = color);
        }

        public void SetEmissionColor(Color color)
        {
            modelRens.Foreach(x => x.emissionColor = color);
        }
    }
}
