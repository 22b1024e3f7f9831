/*
 * Builds the round's objects in code, each registered with the stub engine as it is made, and puts
 * one Manager and one HandTracking on a single object. The labels and hands reach the Manager's
 * private fields by reflection. Nothing moves until the host calls Engine.Frame; Print then reads
 * back what a player would see.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// The game's scene, built in code as Unity would load it: the camera that is also the player,
/// the hands under it, three stones, the box, the floor and the UI.
/// </summary>
public class Game
{
    // Pairs of landmarks joined by a bone in the 21-landmark hand skeleton.
    static readonly int[] bones = { 0, 1, 1, 2, 2, 3, 3, 4, 0, 5, 5, 6, 6, 7, 7, 8, 5, 9, 9, 10, 10, 11, 11, 12, 9, 13, 13, 14, 14, 15, 15, 16, 13, 17, 0, 17, 17, 18, 18, 19, 19, 20 };

    public Manager Manager;
    public HandTracking Tracking;
    public Text Countdown, Counter, EndText, FailText, Instructions, Retry;
    public Lines[] RightBones, LeftBones;

    public Game(int port)
    {
        // Tagged so that Camera.main finds it. The same object is both Tracking.player and
        // Tracking.camera below and is the parent of both hands, so moving it carries the view and
        // the hands together.
        GameObject player = new GameObject("Main Camera") { tag = "MainCamera" };
        player.AddComponent<Camera>();
        player.AddComponent<PostProcessVolume>();
        player.transform.position = new Vector3(0, 2, -10);

        GameObject game = new GameObject("Game");
        Manager = game.AddComponent<Manager>();
        Manager.port = port;
        Manager.data = "";
        Tracking = game.AddComponent<HandTracking>();
        Tracking.udpRecieve = Manager;
        Tracking.player = player;
        Tracking.camera = player;
        Tracking.rightHand = Hand("Right Hand", player, out Tracking.rightHandPoints, out RightBones);
        Tracking.leftHand = Hand("Left Hand", player, out Tracking.leftHandPoints, out LeftBones);

        for (int i = 0; i < 3; i++)
        {
            // The stones go at x = -2, -3.5 and -5 (i = 2 gives -2 - 3), at height 2 and depth -5.
            // FindGameObjectsWithTag returns them in this order, so stones[0] in the tests is
            // Stone 1.
            Solid("Stone " + (i + 1), "Interactable", new Vector3(-2 - 1.5f * i, 2, -5), Vector3.one);
        }
        // The box spans x 2 to 4, y 1 to 3 and z -6 to -4, so a unit stone centred at (3, 2, -5)
        // lies wholly inside it.
        Solid("Box", "Box", new Vector3(3, 2, -5), new Vector3(2, 2, 2));
        // The floor spans only y -0.1 to 0.1, so a unit stone touches it once its centre is below
        // 0.6.
        Solid("Floor", "Floor", Vector3.zero, new Vector3(40, 0.2f, 40));

        Countdown = Label("Countdown", "", false);
        Counter = Label("Counter", "", false);
        EndText = Label("End Text", "", false);
        FailText = Label("Fail Text", "", false);
        Retry = Label("Retry", "[retry]", false);
        Instructions = Label("Instructions", "Collect the three stones into the box with your hands, without dropping one. [start]", true);
        // Each name must match a private instance field of Manager that accepts the value's type.
        // A missing name makes GetField return null, and SetValue then throws, so construction
        // fails. Instructions and Retry go in as GameObjects, the other labels as Text.
        Serialize("countdown", Countdown);
        Serialize("counter", Counter);
        Serialize("endText", EndText);
        Serialize("failText", FailText);
        Serialize("rightHand", Tracking.rightHand);
        Serialize("leftHand", Tracking.leftHand);
        Serialize("instructions", Instructions.gameObject);
        Serialize("retry", Retry.gameObject);
    }

    // Sets a [SerializeField] field, as Unity's serializer does.
    void Serialize(string field, object value) => typeof(Manager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Manager, value);

    /// <summary>
    /// Bone i joins points bones[2i] and bones[2i+1]. For i = 4 that is bones[8] = 0 and bones[9] =
    /// 5, the pair the bone test checks.
    /// </summary>
    static GameObject Hand(string name, GameObject player, out GameObject[] points, out Lines[] lines)
    {
        GameObject hand = new GameObject(name);
        hand.transform.parent = player.transform;
        // Hiding the hand also hides every point and bone, since activeInHierarchy follows the
        // parents. It also keeps their scripts out of the engine's updates.
        hand.SetActive(false);
        points = new GameObject[21];
        for (int i = 0; i < points.Length; i++)
        {
            points[i] = new GameObject(name + " Point " + i);
            points[i].transform.parent = hand.transform;
        }
        lines = new Lines[bones.Length / 2];
        for (int i = 0; i < lines.Length; i++)
        {
            GameObject bone = new GameObject(name + " Bone " + i);
            bone.transform.parent = hand.transform;
            bone.AddComponent<LineRenderer>();
            lines[i] = bone.AddComponent<Lines>();
            lines[i].origin = points[bones[2 * i]].transform;
            lines[i].destination = points[bones[2 * i + 1]].transform;
        }
        return hand;
    }

    static void Solid(string name, string tag, Vector3 position, Vector3 scale)
    {
        GameObject solid = new GameObject(name) { tag = tag };
        solid.AddComponent<Collider>();
        solid.transform.position = position;
        solid.transform.localScale = scale;
    }

    static Text Label(string name, string text, bool shown)
    {
        Text label = new GameObject(name).AddComponent<Text>();
        label.text = text;
        label.gameObject.SetActive(shown);
        return label;
    }

    /// <summary>
    /// Prints what the screen shows.
    /// </summary>
    public void Print()
    {
        foreach (Text text in new[] { Instructions, Countdown, Counter, EndText, FailText, Retry })
        {
            if (text.gameObject.activeInHierarchy)
            {
                Console.WriteLine(text.text);
            }
        }
        Transform player = Tracking.player.transform;
        Console.WriteLine("post-processing " + (player.GetComponent<PostProcessVolume>().enabled ? "on" : "off"));
        Console.WriteLine($"player {player.position} {player.rotation}");
        foreach (GameObject stone in GameObject.FindGameObjectsWithTag("Interactable"))
        {
            Console.WriteLine($"{stone.name} {stone.transform.position}");
        }
        foreach (Lines[] lines in new[] { RightBones, LeftBones })
        {
            // The hand is found as the parent of the first bone, and only that bone's two
            // endpoints are printed.
            Transform hand = lines[0].transform.parent;
            LineRenderer line = lines[0].GetComponent<LineRenderer>();
            if (hand.gameObject.activeInHierarchy)
            {
                Console.WriteLine($"{hand.gameObject.name} scale {hand.localScale.x:F2} depth {hand.localPosition.z:F2} line {line.GetPosition(0)} {line.GetPosition(1)}");
            }
        }
    }
}
