/*
 * Turns this object each frame to face a target transform, optionally keeping the turn horizontal.
 * It either snaps to the target or eases toward it at a per-second rate, in degrees or as an
 * interpolation fraction. An optional callback can swap the target every frame.
 */
using UnityEngine;

namespace belmevel.Internal
{
	public class LookAtTransformBehaviour : MonoBehaviour
	{
		public Transform LookAtObject = null;
		public bool IgnoreY = false;
		/// <summary>
		/// Zero or a negative rate snaps straight to the facing rotation.
		/// </summary>
		public float Rate = 0f; // set to zero to disable

		public bool RateIsDegrees = false;

		private Transform transformToAffect = null;
		private UpdateLookAtTransformLogic transformSearchCB = null;

		public void SetSearchCallback(UpdateLookAtTransformLogic toSearchCB)
		{
			transformSearchCB = toSearchCB;
		}

		// Use this for initialization
		void Start()
		{
			transformToAffect = transform;
		}

		// Update is called once per frame
		void Update()
		{
			if (transformSearchCB != null)
			{
				// The callback receives the current target and its return value replaces it, so
				// returning null pauses the rotation.
				LookAtObject = transformSearchCB(LookAtObject);
			}

			if (LookAtObject == null)
			{
				return;
			}

			Vector3 to = (LookAtObject.position - transformToAffect.position);
			if (IgnoreY)
			{
				// Flattening the direction limits the turn to the vertical axis, so the object
				// never tilts up or down.
				to.y = 0;
			}
			Quaternion desiredQuat = Quaternion.LookRotation(to);
			if (Rate > 0f)
			{
				// rate > 0f
				float deltaRate = Rate * Time.deltaTime;
				// In degrees mode, Rate 90 with a deltaTime of 0.02 allows at most 1.8 degrees per
				// frame. In fraction mode, Rate 5 gives t = 0.1, so each frame closes 10% of the
				// remaining angle.
				if (RateIsDegrees)
				{
					desiredQuat = Quaternion.RotateTowards(transformToAffect.rotation, desiredQuat, deltaRate);
				}
				else
				{
					desiredQuat = Quaternion.Slerp(transformToAffect.rotation, desiredQuat, deltaRate);
				}
			}
			transformToAffect.rotation = desiredQuat;
		}
	}
}
