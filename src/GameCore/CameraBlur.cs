/*
 * Full-screen blur driven by a single amount from 0 to 1. OnEnable builds a material from the
 * Custom/Blur shader and a downsampled render texture, and OnDisable destroys both. OnRenderImage
 * derives downsample, iterations and size from amount every frame: below 0.1 the image passes
 * through unchanged, at 1 the last blurred texture is shown without reading the camera image, and
 * in between the image is copied into the texture and blurred back and forth with a temporary
 * texture.
 */
using UnityEngine;

namespace GameCore
{
    [ExecuteInEditMode]
    public class CameraBlur : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last instance to awake is the one reachable here.
        /// </summary>
        public static CameraBlur main { get; private set; }

        public Material material;
        public RenderTexture renderTexture;
        Camera cam;
        RenderTexture tempRt;

        [Range(0.0f, 1.0f)] 
        public float amount = 0.0f;
        [Range(0, 4)] 
        public int downsample = 2;
        [Range(1, 8)] 
        public int iterations = 1;
        [Range(0, 8)] 
        public float size = 1;

        int mainTexId = Shader.PropertyToID("_MainTex");
        int sizeId = Shader.PropertyToID("_Size");

        private void Awake()
        {
            main = this;
        }
        void OnEnable()
        {
            cam = GetComponent<Camera>();

            material = new Material(Shader.Find("Custom/Blur"));
            renderTexture = new RenderTexture(rtw, rth, 0)
            {
                filterMode = FilterMode.Bilinear
            };
            renderTexture.DiscardContents();
        }

        // What OnEnable made goes with the disable, so a re-enable does not leak it.
        void OnDisable()
        {
            DestroyImmediate(material);
            DestroyImmediate(renderTexture);
        }

        int rtw
        {
            get
            {
                // Shifting right divides by 2 to the power of downsample, e.g. a width of 1920
                // with downsample 2 gives 480.
                return Screen.width >> downsample;
            }
        }

        int rth
        {
            get
            {
                return Screen.height >> downsample;
            }
        }

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (material == null) return;
            // These overwrite the inspector values each frame; e.g. amount 0.5 gives downsample 1,
            // iterations 2 and size 2.
            downsample = (int)Mathf.Lerp(0, 2, amount);
            iterations = (int)Mathf.Lerp(0, 5, amount);
            size = Mathf.Lerp(0, 4, amount);

            if (amount <= 0.1f)
            {
                Graphics.Blit(source, destination);
            }
            else if (amount >= 1)
            {
                // At full blur the camera image is not read, so the screen keeps whatever
                // renderTexture last held.
                Graphics.Blit(renderTexture, destination);
            }
            else
            {
                Graphics.Blit(source, renderTexture, material);
                material.SetFloat(sizeId, size);
                material.SetTexture(mainTexId, renderTexture);
                // Sized from the current downsample, which can differ from the size renderTexture
                // was given in OnEnable; it is released again within the same frame.
                tempRt = RenderTexture.GetTemporary(rtw, rth, 24, RenderTextureFormat.ARGB32);
                for (var i = 0; i < iterations; i++)
                {
                    // 材质对 renderTexture 进行模糊处理,输出至 tempRt
                    tempRt.DiscardContents();
                    Graphics.Blit(renderTexture, tempRt, material);

                    // 再模糊输出回 renderTexture
                    renderTexture.DiscardContents();
                    Graphics.Blit(tempRt, renderTexture, material);
                }
                RenderTexture.ReleaseTemporary(tempRt);
                Graphics.Blit(renderTexture, destination);
            }
        }
    }
}
