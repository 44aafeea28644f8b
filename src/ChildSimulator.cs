/*
 * Makes this object follow a chosen Transform as if parented to it, without changing the
 * hierarchy, in both edit and play mode. Init stores the parent's world pose, the child's world
 * rotation and scale, and the child's position in the parent's initial local space. Each Update
 * rebuilds the child's pose by applying the parent's current pose to those stored values. Init
 * runs again first whenever parent differs from lastParent.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChildSimulator : MonoBehaviour
{
    public Transform parent;
    [HideInInspector, SerializeField]
    Vector3 startParentPosition;
    [HideInInspector, SerializeField]
    Quaternion startParentRotationQ;
    [HideInInspector, SerializeField]
    Vector3 startParentScale;
    [HideInInspector, SerializeField]
    Vector3 startChildPosition;
    [HideInInspector, SerializeField]
    Quaternion startChildRotationQ;
    [HideInInspector, SerializeField]
    Vector3 startChildScale;
    /// <summary>
    /// Recomputed each Update from the parent's current pose.
    /// </summary>
    [HideInInspector, SerializeField]
    Matrix4x4 parentMatrix;
    [HideInInspector, SerializeField]
    Transform lastParent;

    [ContextMenu("Init")]
    public void Init()
    {
        if (!parent) return;
        startParentPosition = parent.position;
        startParentRotationQ = parent.rotation;
        startParentScale = parent.lossyScale;
        startChildPosition = transform.position;
        startChildRotationQ = transform.rotation;
        startChildScale = transform.lossyScale;
        // Undoes the parent's rotation, then divides by its scale: a child 2 units along +x of an
        // unrotated parent with scale 2 stores (1,0,0).
        startChildPosition = Quaternion.Inverse(parent.rotation) * (startChildPosition - startParentPosition);
        startChildPosition = DivideVectors(startChildPosition, startParentScale);
    }

    private void Update()
    {
        // パレントが切り替わったら再初期化
        if (lastParent != parent)
        {
            // lastParent is serialized, so a saved matching value skips this; a null parent skips
            // Init but is still recorded.
            Init();
            lastParent = parent;
        }

        if (!parent) return;

        parentMatrix = Matrix4x4.TRS(parent.position, parent.rotation, parent.lossyScale);
        // Applies the parent's current scale, rotation and translation to the stored local offset.
        transform.position = parentMatrix.MultiplyPoint3x4(startChildPosition);

        // 親回転 x 親初期状態回転の逆数 x 子供初期位置回転
        transform.rotation = parent.rotation * Quaternion.Inverse(startParentRotationQ) * startChildRotationQ;


        // こどものscale = 子供初期スケール × (親のスケール / 親の初期スケール)
        transform.localScale = Vector3.Scale(startChildScale, DivideVectors(parent.lossyScale, startParentScale));

    }

    /// <summary>
    /// Component-wise division, used to turn world offsets into parent-scale units and to get the
    /// parent's scale ratio.
    /// </summary>
    Vector3 DivideVectors(Vector3 num, Vector3 den)
    {
        return new Vector3(num.x / den.x, num.y / den.y, num.z / den.z);
    }
}
