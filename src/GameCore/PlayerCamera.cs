/*
 * Eases a look point toward a target position and rotation each frame, and keeps the player camera
 * at a fixed offset in that point's local space, aimed back at it. Turning the look point
 * therefore swings the camera around it, and moving it pans the view.
 */
using RectTransform = UnityEngine.RectTransform;
using UnityEngine;
using static GameCore.Util;
using UnityEngine.UI;

namespace GameCore
{
	//负责跟随绑定的角色
	public class CameraLookPoint : MonoBehaviour
	{
		public Vector3 position;
		public Quaternion rotation;

		/// <summary>
		/// At 60 frames per second the default gives a lerp factor of about 0.2 per frame.
		/// </summary>
		public float lerpSpeed = 12;

        public Vector3 eulerAngles
        {
            get
            {
				return rotation.eulerAngles;
            }
			set
			{
				rotation.eulerAngles = value;
			}
        }

        public float eulerAnglesY
        {
            get
            {
				return eulerAngles.y;
            }
			set
			{
                // Vector3 is a struct, so the angles are copied, changed and written back whole.
                Vector3 euler = eulerAngles;
				euler.y = value;
				eulerAngles = euler;
			}
        }

        private void Update()
        {
			Update(lerpSpeed);
        }
        /// <summary>
        /// Callable with a large speed to jump to the target at once, since Lerp clamps its factor
        /// to 1.
        /// </summary>
        public void Update(float lerpSpeed)
        {
			transform.position = Vector3.Lerp(transform.position, position, Time.deltaTime * lerpSpeed);
			transform.rotation = Quaternion.Lerp(transform.rotation, rotation, Time.deltaTime * lerpSpeed);
		}
	}
	//负责跟随绑定的角色
	public class PlayerCamera : Entity
	{
		ComponentCache<Camera> m_cam;
		public Camera cam => this.GetCompCached<Camera>(ref m_cam);

		public Transform lookPoint;
		/// <summary>
		/// In the look point's local space: 6 units up and 8 back along its forward axis, 10 units
		/// from it.
		/// </summary>
		public Vector3 offset = new Vector3(0, 6, -8);



        protected override void Awake()
        {
            base.Awake();

        }

        private void Update()
        {
			if (!lookPoint) return;
			Transform tran = cam.transform;
			tran.position = lookPoint.transform.TransformPoint(offset);
			tran.LookAt(lookPoint.transform);
        }
    }

    /// <summary>
    /// Per-card layout state, eased from the current values toward the destination values.
    /// </summary>
    public class UIHandCard
    {
        public Vector3 curPos;
        public Quaternion curRot;
        public Vector3 curScale;

        public Vector3 destPos;
        public Quaternion destRot;
        public Vector3 destScale;

        public float enableTime;

        public CardInfo card;
    }
}
