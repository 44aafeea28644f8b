/*
 * Samples the sibling BezierSpline into points and feeds them to the LineRenderer in local space.
 * It always runs in the editor, and in play mode only when updateInRuntime is set.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(BezierSpline))]
[RequireComponent(typeof(LineRenderer))]
public class SplineLineRenderer : MonoBehaviour
{
    [HideInInspector]
    [SerializeField]
    private Vector3[] allPoints=new Vector3[0];
    
    LineRenderer m_lineRenderer;

    LineRenderer lineRenderer
    {
        get
        {
            if (m_lineRenderer!=null)
            {
                return m_lineRenderer;
            }
            
            return m_lineRenderer=GetComponent<LineRenderer>();
        }
    }

    BezierSpline m_spline;

    BezierSpline spline
    {
        get
        {
            if (m_spline!=null)
            {
                return m_spline;
            }
            
            return m_spline=GetComponent<BezierSpline>();
        }
    }

    public bool updateInRuntime;

    [Range(0.01f,5)]
    public float subdivision=1;

    void Update () {
        if (Application.isPlaying&&!updateInRuntime)
        {
            return;
        }
        
        if (lineRenderer==null||spline==null)
        {
            return;
        }
        
        lineRenderer.useWorldSpace=false;

        // Clamping here keeps values set from code within the same 0.01 to 5 range the inspector
        // slider allows.
        subdivision=Mathf.Clamp(subdivision,0.01f,5);

        // The array is passed by reference so EvaluateAll can replace it, and its length then sets
        // the renderer's point count.
        spline.EvaluateAll(subdivision,ref allPoints);

        lineRenderer.positionCount=allPoints.Length;
        lineRenderer.SetPositions(allPoints);
    }
}
