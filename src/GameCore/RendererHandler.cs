/*
 * Controls one renderer's material for highlighting, switching between the initial shader and an
 * outline shader and setting outline color and width, tint and emission. It remembers the initial
 * shader and emission color so effects can be undone.
 */
using UnityEngine;

namespace GameCore
{
    public class RendererHandler : MonoBehaviour
    {
        public Shader initialShader;
        public Color initialEmissionColor = Color.clear;

        private void Awake()
        {
            // A clear value means none was set in the inspector, so the material's emission color
            // at startup becomes the color to restore.
            if (initialEmissionColor == Color.clear)
            initialEmissionColor = emissionColor;
        }

        public void SetShaderToInitial()
        {
            SetShader(initialShader);
        }

        Renderer m_ren;
        public Renderer ren => this.GetCompCached<Renderer>(ref m_ren);

        public Material material { get { return ren.material; } set { ren.material = value; } }

        public void SetShader(Shader shader)
        {
            // The first call records the material's current shader as the initial one, and passing
            // null restores it.
            if (initialShader == null) initialShader = ren.material.shader;

            if (shader == null) shader = initialShader;

            ren.material.shader = shader;
        }

        bool isSprite => ren is SpriteRenderer;
        Shader outlineShader => isSprite ? Res.SpriteOutlineShader : Res.OutlineShader;

        bool? m_outlineEnabled;
        public bool outlineEnabled
        {
            get { return m_outlineEnabled == true; }
            set
            {
                // The nullable backing field makes the very first assignment always apply, even
                // when setting false; later assignments of the same value do nothing.
                if (m_outlineEnabled == value && m_outlineEnabled != null) return;

                SetShader(!value ? null : outlineShader);

                color = !value ? Color.white : Color.gray;
                // Sprite and mesh outline shaders use different width scales: 1 for sprites and
                // 0.04 for others.
                outlineWidth = !isSprite ? 0.04f : 1f;

                m_outlineEnabled = value;
            }
        }
        public Color outlineColor { get { return material.GetColor("_OutlineColor"); } set { material.SetColor("_OutlineColor", value); } }
        public float outlineWidth { get { return material.GetFloat("_OutlineWidth"); } set { material.SetFloat("_OutlineWidth", value); } }
        public Color emissionColor { get { return material.GetColor("_EmissionColor"); } set { material.EnableKeyword("_EMISSION"); material.SetColor("_EmissionColor", value); } }
        public Color color { get { return material.color; } set { material.color = value; } }

        public void UpdateDrawOutline(Color color)
        {
            // Hands Util.UpdateDrawer an apply callback that turns the outline on with the given
            // color and a revert callback that turns it off, keyed by this handler and the method
            // name.
            Util.UpdateDrawer(this, nameof(UpdateDrawOutline), () =>
            {
                outlineEnabled = true;
                outlineColor = color;
            }, () =>
            {
                outlineEnabled = false;
            });
        }

        public void UpdateEmissionColor(Color color)
        {
            Util.UpdateDrawer(this, nameof(UpdateEmissionColor), () =>
            {
                emissionColor = color;
                // An outline being drawn keeps its shader; turning it off restores the initial one.
                if (!outlineEnabled) SetShader(initialShader);
            }, () =>
            {
                emissionColor = initialEmissionColor;
            });
        }
    }
}
