using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    [RequireComponent(typeof(Image))]
    public class UIBlurredImage : MonoBehaviour
    {
        /// <summary>
        /// Draws the blur camera's texture through a per-instance blurred-image material.
        /// </summary>
        Image image;
        UIBlurCamera cam;
        Material mat;

        void OnEnable()
        {
            image = GetComponent<Image>();
            image.material = new Material(Shader.Find("UI/BlurredImage"));
        }

        // The material OnEnable made goes with the disable, so a re-enable does not leak it.
        void OnDisable()
        {
            Destroy(image.material);
        }

        private void Update()
        {
            // Looked up every frame until found, because the blur camera may be enabled after this
            // image.
            if (cam == null)
                cam = UIBlurCamera.main;

            if (cam == null)
                return;

            image.materialForRendering.SetTexture("_BlurTex", cam.renderTexture);
        }
    }
}
