// Stand-in for the Unity engine: Camera and CameraClearFlags; nothing draws, the projection math is real.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3 }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public Shader replacementShader { get; private set; } // stand-in

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>Nothing draws: OnPreRender, then OnRenderImage(source, targetTexture), on this camera's scripts.</summary>
        public void Render()
        {
            RenderTexture source = null;
            foreach (MonoBehaviour b in GetComponents<MonoBehaviour>()) {
                if (!b.isActiveAndEnabled) continue;
                PlayerLoop.Send(b, "OnPreRender");
                var m = b.GetType().GetMethod("OnRenderImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null);
                try { m?.Invoke(b, new object[] { source ??= RenderTexture.GetTemporary(pixelWidth, pixelHeight), targetTexture }); } catch (Exception ex) { Debug.LogException(ex.InnerException ?? ex); }
            }
        }
        public void SetReplacementShader(Shader shader, string replacementTag) { replacementShader = shader; }
        public void ResetReplacementShader() { replacementShader = null; }

        // Half the view height at a distance along the forward axis.
        float HalfHeight(float depth) =>
            orthographic ? orthographicSize : depth * MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f);

        /// <summary>x, y in pixels from the bottom left; z = distance in front of the camera along its forward axis.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var h = HalfHeight(local.z);
            return new Vector3(
                (local.x / (h * aspect) + 1f) * 0.5f * pixelWidth,
                (local.y / h + 1f) * 0.5f * pixelHeight,
                local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var h = HalfHeight(position.z);
            var local = new Vector3(
                (position.x / pixelWidth * 2f - 1f) * h * aspect,
                (position.y / pixelHeight * 2f - 1f) * h,
                position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>From the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var through = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(origin, (through - origin).normalized);
        }
    }
}
