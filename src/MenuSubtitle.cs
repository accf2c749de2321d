/*
 * Shows "Version " plus Application.version on this object's TextMeshPro label at start.
 */
using TMPro;
using UnityEngine;

public class MenuSubtitle : MonoBehaviour {
	void Start() {
		GetComponent<TextMeshProUGUI>().text = "Version " + Application.version;
	}
}
