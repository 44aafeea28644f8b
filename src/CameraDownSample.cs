/*
 * Renders the camera image through a smaller temporary texture with point filtering, giving a
 * pixelated look in both edit and play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class CameraDownSample : MonoBehaviour
{
    [Range(0, 8)]
    public int downSample = 1;

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        // Each step of downSample halves both sides, so 1920 >> 2 is 480; 0 keeps full size.
        RenderTexture tmpRt = RenderTexture.GetTemporary(Screen.width >> downSample, Screen.height >> downSample);
        tmpRt.filterMode = FilterMode.Point;
        Graphics.Blit(src, tmpRt);
        Graphics.Blit(tmpRt, dest);
        RenderTexture.ReleaseTemporary(tmpRt);
    }
}
