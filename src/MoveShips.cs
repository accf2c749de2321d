/*
 * Moves each child ship along local x at 5 units per second, in a direction fixed at start by its
 * y rotation (0° means negative x). Once a ship passes ±180 while moving outward, its x is
 * mirrored: 180.1 becomes -180.1. Ships stop while a battle is paused and run freely when there is
 * no BattleControl.
 */
using UnityEngine;

public class MoveShips : MonoBehaviour {
	float speed = 5;
	float maxPos = 180;
	Transform[] ships = null;
	float[] shipDir = null;
	Vector3 curPos;

	void Start() {
		ships = new Transform[transform.childCount];
		shipDir = new float[ships.Length];

		for(int i = 0; i < ships.Length; i++) {
			ships[i] = transform.GetChild(i);
			shipDir[i] = (Mathf.Approximately(ships[i].eulerAngles.y, 0.0f) ? -1 : 1);
		}
	}

	void Update() {
		if(BattleControl.instance == null || (BattleControl.instance != null && !BattleControl.instance.paused)) {
			if(ships != null) {
				for(int i = 0; i < ships.Length; i++) {
					curPos = ships[i].localPosition;
					if((curPos.x > maxPos && shipDir[i] > 0) || (curPos.x < -maxPos && shipDir[i] < 0))
						curPos.x *= -1;
					else
						curPos += Vector3.right * speed * Time.deltaTime * shipDir[i];
					ships[i].localPosition = curPos;
				}
			}
		}
	}
}
