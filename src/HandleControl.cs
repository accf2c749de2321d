using System;
using UnityEngine;

/// <summary>
/// A drag handle of the item editor (HandleA, HandleB, children of the ItemCreator). A left-button
/// drag that starts on the handle moves it in the plane through it that faces the editor camera.
/// Listeners hear every move and the release.
/// </summary>
public class HandleControl : MonoBehaviour
{
    public static event Action<GameObject> onHandleMove;
    public static event Action<GameObject> onHandleRelease;

    private bool dragging;
    private Vector3 dragOffset;

    private void Update()
    {
        Camera cam = transform.parent.Find("CamPivot/Main Camera").GetComponent<Camera>();
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);

        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 1000f, 1 << gameObject.layer) && hit.collider.gameObject == gameObject)
            {
                dragging = true;
                dragOffset = transform.position - pointOnDragPlane(ray, cam);
            }
        }
        else if (dragging && Input.GetMouseButton(0))
        {
            Vector3 newPos = pointOnDragPlane(ray, cam) + dragOffset;
            if (newPos != transform.position)
            {
                transform.position = newPos;
                if (onHandleMove != null)
                    onHandleMove(gameObject);
            }
        }
        else if (dragging)
        {
            dragging = false;
            if (onHandleRelease != null)
                onHandleRelease(gameObject);
        }
    }

    /// <summary>
    /// Where the ray meets the plane through the handle that faces the camera.
    /// </summary>
    private Vector3 pointOnDragPlane(Ray ray, Camera cam)
    {
        Vector3 normal = cam.transform.forward;
        float distance = Vector3.Dot(transform.position - ray.origin, normal) / Vector3.Dot(ray.direction, normal);
        return ray.origin + ray.direction * distance;
    }
}
