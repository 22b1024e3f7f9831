using UnityEngine;

public class HandTracking : MonoBehaviour
{
    public Manager udpRecieve; // UDPReceive script
    public int pointsPerHand = 21; // Set the number of points for each hand

    // Define separate arrays for right and left hand points
    public GameObject[] rightHandPoints;
    public GameObject[] leftHandPoints;
    public GameObject rightHand;
    public GameObject leftHand;
    public GameObject player;
    public GameObject camera;

    [Range(0f, 1f)]
    public float smoothingFactor = 0.4f; // Factor for smoothing hand tracking points

    private Vector3[] smoothedRightHandPoints;
    private Vector3[] smoothedLeftHandPoints;

    private string gestureLeft, gestureRight;

    private GameObject heldObjectRight, heldObjectLeft;

    void Start()
    {
        // Initialize smoothed hand points
        smoothedRightHandPoints = new Vector3[pointsPerHand];
        smoothedLeftHandPoints = new Vector3[pointsPerHand];
        for (int i = 0; i < pointsPerHand; i++)
        {
            smoothedRightHandPoints[i] = Vector3.zero;
            smoothedLeftHandPoints[i] = Vector3.zero;
        }
    }

    void Update()
    {
        // Written by the receive thread; this reads whatever string arrived last, so the same
        // packet can drive several frames.
        string data = udpRecieve.data;

        if (data.Length > 0)
        {
            // Expected packet layout is "leftGesture|rightGesture|leftPoints|rightPoints", each
            // point list being comma-separated numbers.
            gestureLeft = data.Split('|')[0];
            gestureRight = data.Split('|')[1];
            string[] dataLeft = data.Split('|')[2].Split(',');
            string[] dataRight = data.Split('|')[3].Split(',');

            // Movement directions are mirrored: "forward" moves along -forward and "left" moves
            // along +right.
            if (gestureLeft == "forward")
            {
                player.transform.position += -player.transform.forward * Time.deltaTime * 2;
            }
            else if (gestureLeft == "left")
            {
                player.transform.position += player.transform.right * Time.deltaTime * 2;
            }
            else if (gestureLeft == "right")
            {
                player.transform.position += -player.transform.right * Time.deltaTime * 2;
            }

            // Pitch and yaw turn at 5 degrees per second, scaled by frame time.
            if (gestureRight == "up")
            {
                player.transform.Rotate(Time.deltaTime * 5, 0, 0);
            }
            else if (gestureRight == "left")
            {
                player.transform.Rotate(0, -Time.deltaTime * 5, 0);
            }
            else if (gestureRight == "right")
            {
                player.transform.Rotate(0, Time.deltaTime * 5, 0);
            }
            else if (gestureRight == "down")
            {
                player.transform.Rotate(-Time.deltaTime * 5,0, 0 );
            }

            // 63 values = 21 points × 3 coordinates; a hand with any other count keeps its
            // previous pose.
            if (dataRight.Length == 63)
            {
                UpdateHand(dataRight, rightHandPoints, smoothedRightHandPoints, rightHand);
            }

            if (dataLeft.Length == 63)
            {
                UpdateHand(dataLeft, leftHandPoints, smoothedLeftHandPoints, leftHand);
            }

            // Interaction runs even when a hand's points were not updated this frame, using their
            // last positions.
            HandleObjectInteraction(rightHandPoints, ref heldObjectRight, gestureRight);
            HandleObjectInteraction(leftHandPoints, ref heldObjectLeft, gestureLeft);
        }
    }

    /// <summary>
    /// points holds x,y,z triples in order; the caller guarantees 63 entries.
    /// </summary>
    void UpdateHand(string[] points, GameObject[] handPoints, Vector3[] smoothedPoints, GameObject hand)
    {
        // Indices 15-17 and 51-53 are the coordinates of points 5 and 17, so this is the distance
        // between them in input units.
        var palmX = float.Parse(points[15]) - float.Parse(points[51]);
        var palmY = float.Parse(points[16]) - float.Parse(points[52]);
        var palmZ = float.Parse(points[17]) - float.Parse(points[53]);
        float euclideanDistance = Mathf.Sqrt(Mathf.Pow(palmX, 2) + Mathf.Pow(palmY, 2) + Mathf.Pow(palmZ, 2));

        // Depth offset grows with the square of that distance, e.g. distance 150 gives
        // 0.001*22500-15 = 7.5, placed at z = -7.5.
        var scaleDistance = 0.001f * Mathf.Pow(euclideanDistance, 2) - 15;
        // Scale is inversely proportional to the distance, e.g. 200/100 = 2; a distance of zero
        // divides by zero.
        float scaleFactor = 200 / euclideanDistance;

        hand.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
        hand.transform.localPosition = new Vector3(0, 0, -scaleDistance);

        // Update hand tracking points positions with linear interpolation
        for (int i = 0; i < pointsPerHand; i++)
        {
            int index = i * 3;
            // x is flipped around 7 and all axes are divided by 100 to map input units into the
            // hand's local space.
            var x = 7 - (float.Parse(points[index]) / 100);
            var y = (float.Parse(points[index + 1]) / 100);
            var z = (float.Parse(points[index + 2]) / 100);

            // Calculate the target position
            Vector3 targetPosition = new Vector3(x, y, z);

            // Smooth the transition between old and new positions using Lerp
            smoothedPoints[i] = Vector3.Lerp(smoothedPoints[i], targetPosition, smoothingFactor);

            // Assign the smoothed position to the hand tracking point
            handPoints[i].transform.localPosition = smoothedPoints[i];

            // Scale the hand tracking point
            handPoints[i].transform.localScale = new Vector3(0.25f / scaleFactor, 0.25f / scaleFactor, 0.25f / scaleFactor);
        }
    }

    /// <summary>
    /// While the gesture is "grab", a hand holding nothing picks up the first stone whose bounds
    /// contain one of its points, and a held stone is carried at the centre of the points. Any
    /// other gesture, or a hidden hand, lets go where the stone is.
    /// </summary>
    void HandleObjectInteraction(GameObject[] handPoints, ref GameObject heldObject, string gesture)
    {
        if (gesture != "grab" || !handPoints[0].activeInHierarchy)
        {
            heldObject = null;
            return;
        }

        if (heldObject == null)
        {
            heldObject = System.Array.Find(GameObject.FindGameObjectsWithTag("Interactable"),
                stone => System.Array.Exists(handPoints, point => stone.GetComponent<Collider>().bounds.Contains(point.transform.position)));
        }

        if (heldObject != null)
        {
            Vector3 centre = Vector3.zero;
            foreach (GameObject point in handPoints)
            {
                centre += point.transform.position;
            }
            heldObject.transform.position = centre / handPoints.Length;
        }
    }
}
