/*
 * Each frame, draws a 0.1-wide line from the origin transform's local position to the
 * destination's, using this object's LineRenderer.
 */
using UnityEngine;

public class Lines : MonoBehaviour
{
    private LineRenderer lineRenderer;
    public Transform origin;
    public Transform destination;

    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.startWidth = 0.1f;
        lineRenderer.endWidth = 0.1f;
    }

    void Update()
    {
        lineRenderer.SetPosition(0, origin.localPosition);
        lineRenderer.SetPosition(1, destination.localPosition);
    }
}
