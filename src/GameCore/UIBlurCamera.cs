/*
 * Keeps a downsampled, blurred copy of the camera image for UI elements to sample, and exposes the
 * most recently enabled instance as main. OnEnable creates the blur material and a render texture
 * sized from the screen. OnRenderImage refreshes that texture through a blit and then iterations
 * ping-pong passes with a temporary texture. The camera's own output is passed on unblurred.
 */
using UnityEngine;

namespace GameCore
{
    [ExecuteInEditMode]
    public class UIBlurCamera : MonoBehaviour
    {
        [Range(0, 4)]
        public int downsample = 2;
        [Range(1, 8)]
        public int iterations = 1;
        [Range(0, 8)]
        public float size = 1.0f;
        public Material material;
        Camera cam;
        public RenderTexture renderTexture;
        RenderTexture tempRt;

        int mainTexId = Shader.PropertyToID("_MainTex");
        int sizeId = Shader.PropertyToID("size");
        float updateInterval = 0.5f;
        float lastBlitTime;

        public static UIBlurCamera main { get; private set; }

        void OnEnable()
        {
            main = this;
            cam = GetComponent<Camera>();
            material = new Material(Shader.Find("UI/UIBlurredCamera"));
            renderTexture = new RenderTexture(rtw, rth, 0) { filterMode = FilterMode.Bilinear };
            renderTexture.DiscardContents();
        }

        // What OnEnable made goes with the disable, so a re-enable does not leak it.
        void OnDisable()
        {
            DestroyImmediate(material);
            DestroyImmediate(renderTexture);
        }

        /// <summary>
        /// A right shift divides by a power of two, for example 1920 &gt;&gt; 2 = 480 at downsample
        /// 2; the size is read when OnEnable creates the texture.
        /// </summary>
        int rtw => Screen.width >> downsample;
        int rth => Screen.height >> downsample;

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (material == null)
                return;

            // Refreshing only every updateInterval seconds limits the cost, at the price of a blur
            // up to 0.5 s behind.
            if (Time.time > lastBlitTime + updateInterval)
            {
                lastBlitTime = Time.time;
                material.SetFloat(sizeId, size);
                tempRt = RenderTexture.GetTemporary(rtw, rth, 24, RenderTextureFormat.Default);
                material.SetTexture(mainTexId, renderTexture);
                Graphics.Blit(source, renderTexture, material);

                // Each iteration blurs twice, so iterations = 1 gives three material passes
                // counting the first blit.
                for (int i = 0; i < iterations; i++)
                {
                    tempRt.DiscardContents();
                    Graphics.Blit(renderTexture, tempRt, material);
                    renderTexture.DiscardContents();
                    Graphics.Blit(tempRt, renderTexture, material);
                }
                RenderTexture.ReleaseTemporary(tempRt);
            }

            // The camera's own view is copied through unblurred; only renderTexture holds the
            // blur.
            Graphics.Blit(source, destination);
        }
    }
}
