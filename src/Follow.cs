/*
 * Eases this object each frame toward the target's last known position plus offset, holding that
 * position if the target is lost.
 */
using UnityEngine;

public class Follow : MonoBehaviour
{
    public Transform target;

    public float speed = 5f;

    public Vector3 offset;

    protected virtual void Update()
    {
        this.Update(this.speed);
    }

    private void Update(float speed)
    {
        if (this.target)
        {
            this.targetPos = this.target.position;
        }
        base.transform.position = Vector3.Lerp(base.transform.position, this.targetPos + this.offset, Time.deltaTime * speed);
    }

    public Vector3 targetPos { get; private set; }

    public void SetTargetImmediately(Transform value)
    {
        this.target = value;
        // Lerp clamps its factor to one, so this large rate snaps the object straight onto the
        // target.
        this.Update(10000f);
    }
}
