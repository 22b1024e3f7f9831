/*
 * Builds the example scene fresh for each test and drives it with UDP packets, direct stone moves,
 * key presses and fixed 0.25 s frames. The tests then check positions, label texts and visibility.
 * Game time moves only through Engine.Frame, so 4 frames make one second; only Send waits on real
 * time.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

// Each test plays in a scene of its own, the example's, on a port of its own.
public class GameTests : IDisposable
{
    static int port = 5150;
    readonly Game game;
    readonly Transform player;
    readonly GameObject[] stones;

    /// <summary>
    /// NewScene empties the object list first, so the tag search sees only this scene's three
    /// stones. The one frame runs Start on the live scripts before the test body.
    /// </summary>
    public GameTests()
    {
        Engine.NewScene();
        game = new Game(++port);
        player = game.Tracking.player.transform;
        stones = GameObject.FindGameObjectsWithTag("Interactable");
        Engine.Frame(0.25f);
    }

    public void Dispose() => Application.Quit();

    /// <summary>
    /// Resends every 20 ms until Manager.data equals the packet, in case a datagram is lost or
    /// arrives before the socket listens. After 5 s it returns either way.
    /// </summary>
    void Send(string packet)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(packet);
        using (UdpClient client = new UdpClient())
        {
            for (Stopwatch clock = Stopwatch.StartNew(); game.Manager.data != packet && clock.ElapsedMilliseconds < 5000; Thread.Sleep(20))
            {
                client.Send(bytes, bytes.Length, "127.0.0.1", port);
            }
        }
    }

    // All 21 points at (x, y, z) but points 5 and 17, 50 either side: a palm 100 wide.
    static string Hand(int x, int y) => string.Join(",", Enumerable.Range(0, 21).Select(i => $"{(i == 5 ? x - 50 : i == 17 ? x + 50 : x)},{y},0"));

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame(0.25f);
        }
    }

    /// <summary>
    /// The 12 frames cover the 3 s countdown, 4 frames each for 3, 2 and 1.
    /// </summary>
    void StartRound()
    {
        game.Manager.StartGame();
        Frames(12);
    }

    /// <summary>
    /// Sums the absolute differences on the three axes, so errors of 0.003 on each axis (0.009 in
    /// total) still pass.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Vector3 d = expected - actual;
        Assert.True(Math.Abs(d.x) + Math.Abs(d.y) + Math.Abs(d.z) < 0.01f, $"expected {expected}, got {actual}");
    }

    [Fact]
    public void PacketEndsUpInData()
    {
        Send("none|none||");
        Assert.Equal("none|none||", game.Manager.data);
    }

    [Fact]
    public void GesturesMoveAndTurnThePlayer()
    {
        // The packet stays in data and acts on every frame. Each 0.25 s frame moves the player
        // 0.5, so two frames take z from -10 to -11.
        Send("forward|none||");
        Frames(2);
        Near(new Vector3(0, 2, -11), player.position);
        Send("left|none||");
        Frames(1);
        Near(new Vector3(0.5f, 2, -11), player.position);
        Send("none|right||");
        // Two frames of turning give 2.5 degrees about y, 1.25 per frame. The check compares
        // strings rounded to three decimals.
        Frames(2);
        Assert.Equal(Quaternion.Euler(0, 2.5f, 0).ToString(), player.rotation.ToString());
    }

    [Fact]
    public void PointsPoseTheHand()
    {
        Transform hand = game.Tracking.rightHand.transform, point = game.Tracking.rightHandPoints[0].transform;
        // Hand(800, 100) puts 19 points at (800, 100, 0), point 5 at x 750 and point 17 at x 850.
        // The hand is then expected at scale 2 and depth 5.
        Send("none|none||" + Hand(800, 100));
        Frames(1);
        Near(new Vector3(2, 2, 2), hand.localScale);
        Near(new Vector3(0, 0, 5), hand.localPosition);
        Near(new Vector3(-0.4f, 0.4f, 0), point.localPosition);
        // A 22-point list is not applied: point 0 keeps the pose from the 21-point packet.
        Send("none|none||" + Hand(700, 0) + ",0,0,0");
        Frames(1);
        Near(new Vector3(-0.4f, 0.4f, 0), point.localPosition);
    }

    [Fact]
    public void GrabCarriesAStoneUntilLetGo()
    {
        // Point 17 is over the first stone, the centre of the points 1 to its right.
        Send("none|grab||" + Hand(750, 0));
        // Before the round starts, ten frames of grabbing leave the stone at its start.
        Frames(10);
        Near(new Vector3(-2, 2, -5), stones[0].transform.position);
        StartRound();
        Frames(1);
        Near(new Vector3(-1, 2, -5), stones[0].transform.position);
        Send("none|grab||" + Hand(550, 0));
        Frames(20);
        Near(new Vector3(3, 2, -5), stones[0].transform.position);
        Send("none|none||" + Hand(700, 0));
        Frames(20);
        Send("none|grab||" + Hand(700, 0));
        Frames(1);
        Near(new Vector3(3, 2, -5), stones[0].transform.position);
    }

    [Fact]
    public void LinesJoinTheirPoints()
    {
        StartRound();
        Send("none|none||" + Hand(800, 0));
        Frames(1);
        // Bone 4 joins points 0 and 5, and its line holds their local positions, not their world
        // ones.
        LineRenderer line = game.RightBones[4].GetComponent<LineRenderer>();
        Assert.Equal(game.Tracking.rightHandPoints[0].transform.localPosition, line.GetPosition(0));
        Assert.Equal(game.Tracking.rightHandPoints[5].transform.localPosition, line.GetPosition(1));
    }

    [Fact]
    public void StartCountsDownThenShowsTheCounter()
    {
        game.Manager.StartGame();
        foreach (string step in new[] { "3", "2", "1" })
        {
            Assert.Equal(step, game.Countdown.text);
            Assert.False(game.Tracking.rightHand.activeSelf);
            Frames(4);
        }
        Assert.False(game.Countdown.gameObject.activeSelf);
        Assert.Equal("0 / 3  00:00:00", game.Counter.text);
        Assert.True(game.Tracking.rightHand.activeSelf && game.Tracking.leftHand.activeSelf);
        Assert.False(player.GetComponent<PostProcessVolume>().enabled);
    }

    [Fact]
    public void StonesInTheBoxAreCountedUntilAllAreIn()
    {
        StartRound();
        stones[0].transform.position = new Vector3(3, 2, -5);
        // With the countdown done, two frames show 0.5 s as 00:00:50. A third frame shows
        // 00:00:75, and a fourth shows 00:01:00.
        Frames(2);
        Assert.Equal("1 / 3  00:00:50", game.Counter.text);
        // The count drops back to 0 once the stone leaves the box, so it is recounted each frame
        // rather than kept.
        stones[0].transform.position = new Vector3(0, 2, -5);
        Frames(1);
        Assert.Equal("0 / 3  00:00:75", game.Counter.text);
        Assert.False(game.EndText.gameObject.activeSelf);
        foreach (GameObject stone in stones)
        {
            stone.transform.position = new Vector3(3, 2, -5);
        }
        Frames(1);
        Assert.Equal("Congratulations!\n\nYou finished the game in:\n00:01:00", game.EndText.text);
        Assert.True(game.EndText.gameObject.activeSelf && game.Retry.gameObject.activeSelf);
        Assert.True(player.GetComponent<PostProcessVolume>().enabled);
    }

    [Fact]
    public void PEndsTheRound()
    {
        StartRound();
        Input.PressKey("p");
        Frames(1);
        Assert.True(game.EndText.gameObject.activeSelf);
        Assert.False(game.Counter.gameObject.activeSelf);
    }

    [Fact]
    public void AStoneOnTheFloorFails()
    {
        StartRound();
        stones[0].transform.position = new Vector3(3, 2, -5);
        // A unit stone centred at height 0.5 spans y 0 to 1 and meets the floor's top at 0.1. The
        // fail text still reports the one stone already in the box.
        stones[1].transform.position = new Vector3(-3.5f, 0.5f, -5);
        Frames(1);
        Assert.True(game.FailText.gameObject.activeSelf && game.Retry.gameObject.activeSelf);
        Assert.Contains("YOU FAILED!", game.FailText.text);
        Assert.Contains("collected 1 / 3 stones", game.FailText.text);
        Assert.False(game.Tracking.rightHand.activeSelf);
    }

    [Fact]
    public void QuitPutsEverythingBack()
    {
        StartRound();
        Send("forward|right||");
        Frames(2);
        stones[2].transform.position = new Vector3(0, 0, 0);
        Frames(1);
        game.Manager.Quit();
        Near(new Vector3(-5, 2, -5), stones[2].transform.position);
        Assert.Equal(new Vector3(0, 2, -10), player.position);
        Assert.Equal(Quaternion.identity, player.rotation);
        Assert.True(game.Instructions.gameObject.activeSelf);
        Assert.False(game.FailText.gameObject.activeSelf || game.Retry.gameObject.activeSelf || game.Counter.gameObject.activeSelf);
    }

    [Fact]
    public void QuittingEndsTheReceiveThread()
    {
        // Reads Manager's private receiveThread by reflection before quitting, so the thread can
        // be joined after Quit has run.
        Thread thread = (Thread)typeof(Manager).GetField("receiveThread", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(game.Manager);
        Send("none|none||");
        Application.Quit();
        Assert.True(thread.Join(5000));
        // The port is free again: a socket that must have it to itself can bind it.
        using (UdpClient later = new UdpClient { ExclusiveAddressUse = true })
        {
            later.Client.Bind(new IPEndPoint(IPAddress.Any, port));
        }
    }
}
