/*
 * Solves two-bone inverse kinematics for the two arms and two legs of an armature. Initialize
 * builds an "IK" child holding a Joint (bend hint) and a Target transform for each limb, and after
 * that every LateUpdate aims each upper and lower bone so the limb end reaches toward its target
 * and bends toward its joint. SetLimbPos moves one limb's hint and target in world space and
 * solves again at once. The solve leaves each limb's end point in endPos, which
 * ConnectTwoHanderToLeftHand uses to pin a weapon to the left hand.
 */
using UnityEngine;
using System.Collections.Generic;

public class LimbIK : MonoBehaviour {
	bool initialized = false;
	GameObject ik;
	float targetDistance;
	float adjacent;
	float angle;
	/// <summary>
	/// Filled in a fixed order (Left Arm, Right Arm, Left Leg, Right Leg), and searched by limbName
	/// in SetLimbPos and ConnectTwoHanderToLeftHand.
	/// </summary>
	List<Limb> limbs;
	Limb curLimb;

	/// <summary>
	/// Must run before the other methods, which all read limbs; until it has run, LateUpdate does
	/// nothing.
	/// </summary>
	public void Initialize() {
		ik = new GameObject("IK");
		ik.transform.parent = transform;

		limbs = new List<Limb>();
		// The two vectors are Euler offsets turned onto the upper and lower bone after each
		// LookAt, and the last number is endDist, the reach from the lower bone's origin along its
		// up axis.
		limbs.Add(new Limb(ik, "Left Arm", transform.Find("Armature/Chest/UpperArm_L"), new Vector3(0, 90, 90), new Vector3(-90, 90, 90), 0.3f));
		limbs.Add(new Limb(ik, "Right Arm", transform.Find("Armature/Chest/UpperArm_R"), new Vector3(-180, 90, 90), new Vector3(90, 90, 90), 0.3f));
		limbs.Add(new Limb(ik, "Left Leg", transform.Find("Armature/Chest/Hips/UpperLeg_L"), new Vector3(90, 90, 90), new Vector3(0, 90, 90), 0.5f));
		limbs.Add(new Limb(ik, "Right Leg", transform.Find("Armature/Chest/Hips/UpperLeg_R"), new Vector3(90, 90, 90), new Vector3(0, 90, 90), 0.5f));

		initialized = true;
	}

	void LateUpdate() {
		if(initialized) calculateIK();
	}

	void calculateIK() {
		for(int i = 0; i < limbs.Count; i++) {
			curLimb = limbs[i];

			// Aims the upper bone straight at the target, with the joint hint as its up direction,
			// before bending it back by the triangle angle.
			curLimb.upperLimb.LookAt(curLimb.target, curLimb.joint.position - curLimb.upperLimb.position);
			curLimb.upperLimb.Rotate(curLimb.upperLimbRotOffset);
			curLimb.endPos = curLimb.lowerLimb.position + (curLimb.lowerLimb.up * curLimb.endDist);

			// The normal of the plane through the shoulder or hip, the joint hint and the elbow or
			// knee; both bones bend about this axis.
			Vector3 bendAxis = Vector3.Cross(curLimb.joint.position - curLimb.upperLimb.position, curLimb.lowerLimb.position - curLimb.upperLimb.position);

			targetDistance = Vector3.Distance(curLimb.upperLimb.position, curLimb.target.position);
			// Clamping to the full limb length makes an out-of-reach target give a straight limb.
			// With a = upper length and b = lower length, d = a + b gives adjacent = (2a² + 2ab) /
			// (2(a + b)) = a, so Acos(1) = 0. Without the clamp, adjacent / a goes above 1 and
			// Acos returns NaN.
			targetDistance = Mathf.Min(targetDistance, curLimb.limbLength);
			// Law of cosines: how far along the line to the target the elbow projects. For a = b =
			// 1 and d = 1: (1 - 1 + 1) / 2 = 0.5, and Acos(0.5 / 1) = 60°.
			adjacent = ((curLimb.upperLimbLength * curLimb.upperLimbLength) - (curLimb.lowerLimbLength * curLimb.lowerLimbLength) + (targetDistance * targetDistance)) / (targetDistance * 2);
			angle = Mathf.Acos(adjacent / curLimb.upperLimbLength) * Mathf.Rad2Deg;

			curLimb.upperLimb.RotateAround(curLimb.upperLimb.position, bendAxis, -angle);

			// Runs after the upper bone has been bent, so the lower bone aims from the elbow's new
			// position.
			curLimb.lowerLimb.LookAt(curLimb.target, bendAxis);
			curLimb.lowerLimb.Rotate(curLimb.lowerLimbRotOffset);
			curLimb.endPos = curLimb.lowerLimb.position + (curLimb.lowerLimb.up * curLimb.endDist);
		}
	}

	public void SetLimbPos(string limbName, Vector3 jointPos, Vector3 targetPos) {
		Limb selectedLimb = limbs.Find(x => x.limbName == limbName);
		if(selectedLimb == null) {
			Debug.LogWarningFormat("IK: Limb \"{0}\" not found!", limbName);
			return;
		}
		// Both positions are in world space, and the solve runs at once rather than waiting for
		// LateUpdate.
		selectedLimb.joint.position = jointPos;
		selectedLimb.target.position = targetPos;
		calculateIK();
	}

	public void SetWeaponRot(Vector3 rot) {
		// Adds to the current local rotation of the first child of the right lower arm, so
		// repeated calls add up.
		transform.Find("Armature/Chest/UpperArm_R/LowerArm_R").GetChild(0).transform.localEulerAngles += rot;
	}

	public void ConnectTwoHanderToLeftHand() {
		GameObject weapon = transform.Find("Armature/Chest/UpperArm_R/LowerArm_R").GetChild(0).gameObject;
		GameObject leftArm = transform.Find("Armature/Chest/UpperArm_L/LowerArm_L").gameObject;
		Limb leftArmLimb = limbs.Find(x => x.limbName == "Left Arm");
		// Pins the weapon to the left arm's Rigidbody at the left hand's end point. Both anchors
		// are that same world point converted into each body's local space, and all four limits
		// are zero, so the joint allows no twist or swing.
		CharacterJoint joint = weapon.AddComponent<CharacterJoint>();
		joint.autoConfigureConnectedAnchor = false;
		joint.enableProjection = false;
		joint.enablePreprocessing = false;
		joint.connectedBody = leftArm.GetComponent<Rigidbody>();
		joint.anchor = weapon.transform.InverseTransformPoint(leftArmLimb.endPos);
		joint.connectedAnchor = leftArm.transform.InverseTransformPoint(leftArmLimb.endPos);

		SoftJointLimit limit = new SoftJointLimit();
		limit.limit = 0;
		joint.lowTwistLimit = limit;
		joint.highTwistLimit = limit;
		joint.swing1Limit = limit;
		joint.swing2Limit = limit;
	}

	public void Remove() {
		Destroy(ik);
		Destroy(this);
	}

	private void OnDrawGizmos() {
		for(int i = 0; i < limbs.Count; i++) {
			Limb limb = limbs[i];
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(limb.target.position, 0.02f);
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere(limb.joint.position, 0.02f);
			limb.endPos = limb.lowerLimb.position + (limb.lowerLimb.up * limb.endDist);
			Gizmos.color = Color.green;
			Gizmos.DrawSphere(limb.endPos, 0.02f);
		}
	}

	sealed class Limb {
		public Vector3 upperLimbRotOffset;
		public Vector3 lowerLimbRotOffset;
		public Transform upperLimb;
		public Transform lowerLimb;
		public Vector3 endPos;
		public Transform joint;
		public Transform target;
		public float upperLimbLength;
		public float lowerLimbLength;
		public float limbLength;
		public float endDist;
		public string limbName;

		public Limb(GameObject ik, string limbName, Transform upperLimb, Vector3 upperLimbRotOffset, Vector3 lowerLimbRotOffset, float endDist) {
			this.upperLimb = upperLimb;
			this.lowerLimb = upperLimb.GetChild(0);
			this.upperLimbRotOffset = upperLimbRotOffset;
			this.lowerLimbRotOffset = lowerLimbRotOffset;
			this.endDist = endDist;
			this.limbName = limbName;

			GameObject limb = new GameObject(limbName);
			limb.transform.parent = ik.transform;
			joint = new GameObject("Joint").transform;
			joint.parent = limb.transform;
			target = new GameObject("Target").transform;
			target.parent = limb.transform;

			endPos = lowerLimb.position + (lowerLimb.up * endDist);
			// Places the bend hint one unit from the elbow or knee along the lower bone's right
			// axis, turned about world Y by the negative of the upper offset's x angle.
			joint.position = lowerLimb.position + (Quaternion.Euler(0f, -upperLimbRotOffset.x, 0f) * lowerLimb.right);
			// Starts the target one unit past the limb end, along the lower bone's up axis.
			target.position = endPos + lowerLimb.up;

			// Lengths are measured once, from the pose at construction; the solve relies on them
			// staying fixed.
			upperLimbLength = Vector3.Distance(upperLimb.position, lowerLimb.position);
			lowerLimbLength = Vector3.Distance(lowerLimb.position, endPos);
			limbLength = upperLimbLength + lowerLimbLength;
		}
	}
}
