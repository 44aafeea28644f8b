/*
 * Keeps this camera aligned with the main camera: just before it renders, it takes the main
 * camera's position, Euler angles and orthographic size. The main camera and its transform are
 * looked up lazily and cached once found.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class CopyFromMainCamera : MonoBehaviour
{
    Transform tsm;
    Camera cam;
    void Awake()
    {
        cam = GetComponent<Camera>();
        tsm = transform;
    }

    Camera m_mainCam;
    private Camera mainCam
    {
        get
        {
            // Queries Camera.main again on each access while nothing is cached.
            if (m_mainCam != null) return m_mainCam;
            return m_mainCam = Camera.main;
        }
    }
    Transform m_mainCamTsm;
    private Transform mainCamTsm
    {
        get
        {
            if (m_mainCamTsm != null) return m_mainCamTsm;
            return m_mainCamTsm = mainCam ? mainCam.transform : null;
        }
    }

    void OnPreRender()
    {
        // Nothing is copied while no main camera exists.
        if (mainCamTsm)
        {
            tsm.position = mainCamTsm.position;
            tsm.eulerAngles = mainCamTsm.eulerAngles;
            cam.orthographicSize = mainCam.orthographicSize;
        }
    }
}
