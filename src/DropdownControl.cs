/*
 * Each frame, while the generated Dropdown List child exists and carries a GraphicRaycaster, this
 * clears keyboard navigation on every item Toggle and strips the GraphicRaycaster and Canvas from
 * the Blocker. It then hands the list object to GamepadCursorControl.dropdownRaycaster. Start
 * caches the nearest parent Canvas, which is where the Blocker is looked up.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropdownControl : MonoBehaviour
{
    private Transform canvas;

    void Start () {
        canvas = GetComponentInParent<Canvas>().transform;
    }

    void Update () {
        Transform dropdownList = transform.Find("Dropdown List");

        if (dropdownList != null) {
            if (dropdownList.GetComponent<GraphicRaycaster>()) {
                Navigation nav = new Navigation();
                nav.mode = Navigation.Mode.None;
                foreach (Transform item in dropdownList.Find("Viewport/Content")) {
                    item.GetComponent<Toggle>().navigation = nav;
                }

                Transform blocker = canvas.Find("Blocker");

                if (blocker != null && blocker.GetComponent<GraphicRaycaster>()) {
                    Destroy(blocker.GetComponent<GraphicRaycaster>());
                    Destroy(blocker.GetComponent<Canvas>());
                }

                GamepadCursorControl.dropdownRaycaster = dropdownList.gameObject;
            }
        }
    }

    public void ActivateBlocker () {
    }

    public void DisableBlocker () {
    }
}
