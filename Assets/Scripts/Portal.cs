// What enters this portal's front comes out of MyTarget's, turned half a turn about up and scaled.
using UnityEngine;

public class Portal : MonoBehaviour {
	public Portal MyTarget;

	public bool IsFacing(Vector3 point) {
		return DistanceFrom(point) > 0;
	}

	// Signed distance to the portal's plane, positive in front.
	public float DistanceFrom(Vector3 point) {
		return Vector3.Dot(point - transform.position, transform.forward);
	}

	Quaternion Turn {
		get { return MyTarget.transform.rotation * Quaternion.Euler(0, 180, 0) * Quaternion.Inverse(transform.rotation); }
	}

	public Vector3 PortalDir(Vector3 dir) {
		return Turn * dir;
	}

	public float PortalScalar(float f) {
		return f * MyTarget.transform.localScale.x / transform.localScale.x;
	}

	public Vector3 PortalVector(Vector3 point) {
		return MyTarget.transform.position + PortalDir(point - transform.position) * PortalScalar(1);
	}

	public void PortalTransform(Transform from, Transform to) {
		to.position = PortalVector(from.position);
		to.rotation = Turn * from.rotation;
		to.localScale = from.localScale * PortalScalar(1);
	}
}
