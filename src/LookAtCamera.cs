/*
 * Each frame, turns the object so its forward axis points away from the main camera, keeping
 * flagged Euler axes at their previous values.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour {
	public bool m_ConstraintX = false;
	public bool m_ConstraintY = false;
	public bool m_ConstraintZ = false;
	
	private void Update () {
		if (Camera.main)
		{
			// Vector runs from camera to object, so forward faces away from it.
			Vector3 dir = (transform.position - Camera.main.transform.position).normalized;
			Quaternion rotation = Quaternion.LookRotation(dir, transform.up);
			Vector3 tempAngle = transform.eulerAngles;
			// Set first so eulerAngles reads back the new rotation's angles.
			transform.rotation = rotation;
			Vector3 angles = transform.eulerAngles;
			if(m_ConstraintX) {
				angles.x = tempAngle.x;
			}
			if(m_ConstraintY) {
				angles.y = tempAngle.y;
			}
			if(m_ConstraintZ) {
				angles.z = tempAngle.z;
			}
			transform.rotation = Quaternion.Euler(angles);
		}
	}
}
