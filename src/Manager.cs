using System;
using System.Text;
using System.Threading;
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Receives hand data over UDP and runs the round: countdown, timer, stone counting, win/fail
/// screens and reset.
/// </summary>
public class Manager : MonoBehaviour
{
    Thread receiveThread;
    UdpClient client;
    public int port = 5053;
    public bool startRecieving = true;
    public bool printToConsole = true;
    public string data;

    [SerializeField] private Text countdown;
    [SerializeField] private GameObject rightHand;
    [SerializeField] private GameObject leftHand;
    [SerializeField] private Text counter;
    [SerializeField] private GameObject instructions;
    [SerializeField] private Text endText;
    [SerializeField] private Text failText;

    [SerializeField] private GameObject retry;
    float timer = 0f;
    private int totalInteractables = 0;
    private int objectsInBox = 0;
    private bool isGameRunning = false;

    // Store the initial positions and rotations of interactables and the camera
    private Vector3[] initialPositions;
    private Quaternion[] initialRotations;
    private Vector3 cameraInitialPosition;
    private Quaternion cameraInitialRotation;

    public void Start()
    {
        // Save initial positions and rotations of interactables and camera
        SaveInitialPositionsAndRotations();

        receiveThread = new Thread(new ThreadStart(ReceiveData));
        receiveThread.IsBackground = true;
        receiveThread.Start();
    }

    private void Update()
    {
        if (isGameRunning)
        {
            // Update the timer
            timer += Time.deltaTime;

            // Update the counter text
            UpdateCounterDisplay();
        }
    }

    /// <summary>
    /// Must run before any interactable moves; restore relies on FindGameObjectsWithTag returning
    /// the same objects in the same order.
    /// </summary>
    private void SaveInitialPositionsAndRotations()
    {
        GameObject[] interactables = GameObject.FindGameObjectsWithTag("Interactable");
        initialPositions = new Vector3[interactables.Length];
        initialRotations = new Quaternion[interactables.Length];

        for (int i = 0; i < interactables.Length; i++)
        {
            initialPositions[i] = interactables[i].transform.position;
            initialRotations[i] = interactables[i].transform.rotation;
        }

        // Save initial camera position and rotation
        Camera mainCamera = Camera.main;
        cameraInitialPosition = mainCamera.transform.position;
        cameraInitialRotation = mainCamera.transform.rotation;
    }

    /// <summary>
    /// Restores by array index, so adding or removing tagged objects after Start misaligns or
    /// overruns the saved arrays.
    /// </summary>
    private void ResetInteractablesToInitialPositions()
    {
        GameObject[] interactables = GameObject.FindGameObjectsWithTag("Interactable");
        for (int i = 0; i < interactables.Length; i++)
        {
            interactables[i].transform.position = initialPositions[i];
            interactables[i].transform.rotation = initialRotations[i];
        }

        // Reset camera to initial position and rotation
        Camera mainCamera = Camera.main;
        mainCamera.transform.position = cameraInitialPosition;
        mainCamera.transform.rotation = cameraInitialRotation;
    }

    private void UpdateCounterDisplay()
    {
        // Calculate the time in minutes, seconds, and milliseconds
        int minutes = (int)(timer % 3600) / 60;
        int seconds = (int)(timer % 60);
        int milliseconds = (int)((timer * 1000) % 1000) / 10;

        // Count the objects inside the box
        GameObject[] interactables = GameObject.FindGameObjectsWithTag("Interactable");
        // Recounted from scratch every frame by bounds overlap, so a stone lifted back out lowers
        // the count.
        objectsInBox = 0;
        GameObject[] boxes = GameObject.FindGameObjectsWithTag("Box"); // Assuming the box has this tag
        GameObject[] floors = GameObject.FindGameObjectsWithTag("Floor"); // Assuming the floor has this tag

        foreach (GameObject interactable in interactables)
        {
            Collider collider = interactable.GetComponent<Collider>();
            foreach (GameObject box in boxes)
            {
                Collider boxCollider = box.GetComponent<Collider>();
                // Axis-aligned bounds overlap, so a stone touching the box's outside also counts
                // as in.
                if (boxCollider.bounds.Intersects(collider.bounds))
                {
                    objectsInBox++;
                    break; // Break out of the loop if the object is inside the box
                }
            }
        }
        foreach (GameObject interactable in interactables)
        {
            Collider collider = interactable.GetComponent<Collider>();
            foreach (GameObject floor in floors)
            {
                Collider floorCollider = floor.GetComponent<Collider>();
                // Any stone touching a floor bounds ends the round; the text shows the count taken
                // just above.
                if (floorCollider.bounds.Intersects(collider.bounds))
                {
                    failText.gameObject.SetActive(true);
                    retry.gameObject.SetActive(true);
                    failText.text = string.Format("YOU FAILED!\n\nYou dropped a stone. You have succesfully collected {0} / {1} stones. Do you want to improve your score?", objectsInBox, interactables.Length);
                    isGameRunning = false;
                    countdown.gameObject.SetActive(false);
                    counter.gameObject.SetActive(false);
                    rightHand.SetActive(false);
                    leftHand.SetActive(false);
                    Camera.main.GetComponent<PostProcessVolume>().enabled = true;
                    return; // The round is lost: show no win screen as well
                }
            }
        }
        // Update the counter text
        counter.text = string.Format("{0} / {1}  {2:00}:{3:00}:{4:00}", objectsInBox, interactables.Length, minutes, seconds, milliseconds);

        // Check if all interactables are inside the box
        if (objectsInBox == interactables.Length || Input.GetKeyDown("p"))
        {
            endText.gameObject.SetActive(true);
            retry.gameObject.SetActive(true);
            endText.text = "Congratulations!\n\n" + $"You finished the game in:\n{minutes:00}:{seconds:00}:{milliseconds:00}";
            isGameRunning = false;
            countdown.gameObject.SetActive(false);
            counter.gameObject.SetActive(false);
            rightHand.SetActive(false);
            leftHand.SetActive(false);
            Camera.main.GetComponent<PostProcessVolume>().enabled = true;
        }
    }

    /// <summary>
    /// Runs on a background thread; only assigns the string field and prints, touching no Unity
    /// objects.
    /// </summary>
    private void ReceiveData()
    {
        client = new UdpClient(port);
        while (startRecieving)
        {
            try
            {
                IPEndPoint anyIP = new IPEndPoint(IPAddress.Any, 0);
                // Blocks until a datagram arrives; exceptions are logged and the loop keeps
                // listening.
                byte[] data = client.Receive(ref anyIP);
                this.data = Encoding.UTF8.GetString(data);
                if (printToConsole) { print(this.data); }
            }
            catch (Exception e)
            {
                print(e.ToString());
            }
        }
    }

    void OnApplicationQuit()
    {
        // The receive thread blocks in Receive, so it is ended here rather than by clearing
        // startRecieving; closing the socket frees the port for the next start.
        receiveThread.Abort();
        client?.Close();
    }

    public void StartGame()
    {
        Debug.Log("start game");
        instructions.SetActive(false);
        StartCoroutine(StartCountdown());
    }

    IEnumerator StartCountdown()
    {
        countdown.gameObject.SetActive(true);

        // Taken at countdown start; the display itself uses the live tagged count each frame.
        totalInteractables = GameObject.FindGameObjectsWithTag("Interactable").Length;

        for (int i = 3; i > 0; i--)
        {
            countdown.text = i.ToString();
            // Each step lasts one second, so the whole countdown takes three seconds.
            yield return new WaitForSeconds(1f);
        }

        countdown.gameObject.SetActive(false);
        // Post-processing is on for menus and end screens and off only during play.
        Camera.main.GetComponent<PostProcessVolume>().enabled = false;
        rightHand.SetActive(true);
        leftHand.SetActive(true);
        counter.gameObject.SetActive(true);

        // Start the game
        isGameRunning = true;
        timer = 0f; // Reset timer
        objectsInBox = 0; // Reset count of objects in box
        // Immediate call so the counter shows 0 and 00:00:00 before the first Update.
        UpdateCounterDisplay(); // Update the display immediately
    }

    /// <summary>
    /// Returns to the instructions screen; also used as the retry path, restoring stones and camera
    /// from Start.
    /// </summary>
    public void Quit()
    {
        Debug.Log("Quit game");

        // Stop the game
        isGameRunning = false;
        timer = 0f; // Reset timer
        objectsInBox = 0; // Reset count of objects in box

        // Reset interactables and camera to the initial positions and rotations
        ResetInteractablesToInitialPositions();

        // Hide all UI elements
        countdown.gameObject.SetActive(false);
        counter.gameObject.SetActive(false);
        rightHand.SetActive(false);
        leftHand.SetActive(false);

        // Show instructions 
        instructions.SetActive(true);

        Camera.main.GetComponent<PostProcessVolume>().enabled = true;
        endText.gameObject.SetActive(false);
        failText.gameObject.SetActive(false);
        retry.gameObject.SetActive(false);

        Debug.Log("Game reset to initial state");
    }
}
