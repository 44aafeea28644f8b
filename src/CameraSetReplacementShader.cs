/*
 * Switches the attached camera to draw with one shader, or back to normal, on request.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraSetReplacementShader : MonoBehaviour
{
    public Shader shader;

    public void Apply()
    {
        GetComponent<Camera>().SetReplacementShader(shader, null);
    }

    /// <summary>
    /// Unity also calls a method named Reset when the component is added or reset in the editor.
    /// </summary>
    public void Reset()
    {
        GetComponent<Camera>().ResetReplacementShader();
    }
}
