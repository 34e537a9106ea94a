/*
 * Each test loads the example level through Play.Start, drives it with text commands sent to
 * Player.Do, and then checks the screen text from Player.Screen, the sound sources under the
 * "Sounds" object, or fields on GameController, Control and Building. Do treats any reply from
 * Player.Do as a failure, so every command in a test must be accepted. Time moves only through
 * "wait" and "hold" commands or through Engine.Run and Engine.Frame, so a test reads timed results
 * such as transfers, flags and tweens only after it has run enough frames. Every test starts from
 * a newly loaded level, and the assembly attribute in Play.cs keeps the tests from running in
 * parallel.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// One test per job the game offers: each plays the example level as the start does and checks
/// what the player sees or what the job changed.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Finds a named child of the "Sounds" object and returns its AudioSource, so tests can check
    /// isPlaying or volume; if either object is missing, the chained calls throw and the test
    /// fails.
    /// </summary>
    private static AudioSource Sound(string name)
    {
        return GameObject.Find("Sounds").transform.FindChild(name).audio;
    }

    /// <summary>
    /// Sends each command in order and expects an empty reply; the first rejected line fails the
    /// assertion, and its reply text shows in the failure message.
    /// </summary>
    private static void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.Equal(string.Empty, Player.Do(line));
        }
    }

    [Fact]
    public void StartLevel()
    {
        Play.Start();
        string screen = Player.Screen();
        Assert.Contains("BottomBar/CowCount: 6/10", screen);
        Assert.Contains("BottomBar/BuildingsCount: 1/6", screen);
        Assert.Contains("BottomBar/LaddersCount: 0/2", screen);
        Assert.Contains("GUI/Turns: ROUND 1", screen);
        Assert.Contains("BonusEnemy/BonusCapacity: Capacity Bonus: 3", screen);
        Assert.Contains("Flags: Cowhouse=CowFlag(Clone) Farmhouse=HumanFlag(Clone)", screen);
        Assert.Equal(0, GameController.Instance.Suspicion);
        // The second node of the Cowhouse-Farmhouse path must sit one unit above the terrain
        // height sampled at its own position, to three decimal places.
        Vector3 node = GameObject.Find("Cowhouse-Farmhouse").GetComponent<iTweenPath>().nodes[1];
        Assert.Equal(GameObject.Find("Ground").GetComponent<Terrain>().SampleHeight(node) + 1, node.y, 3);
        // The hover overlay already exists as a child of Control after the first frame, before
        // anything is hovered.
        Assert.NotNull(Control.Instance.transform.FindChild("BuildingOverlay(Clone)"));
    }

    [Fact]
    public void HoverBuilding()
    {
        Play.Start();
        Do("hover School");
        string screen = Player.Screen();
        Assert.Contains("BuildingOverlay(Clone)/Type: SCHOOL", screen);
        Assert.Contains("BuildingOverlay(Clone)/Owner: (enemy)", screen);
        Assert.Contains("BuildingOverlay(Clone)/Cows: Cows:  0 +0 -0", screen);
        Assert.Contains("BuildingOverlay(Clone)/People: People: 3", screen);
        Assert.Contains("BuildingOverlay(Clone)/Bonus: Strength Inc: ", screen);
        Assert.Contains("BuildingOverlay(Clone)/Ladder (icon): EducationIcon", screen);
        // Hovering also starts the shared hover sound.
        Assert.True(Sound("Hover").isPlaying);
        Do("leave");
        Assert.DoesNotContain("BuildingOverlay(Clone)", Player.Screen());
    }

    [Fact]
    public void SelectDeselect()
    {
        Play.Start();
        Do("click Cowhouse");
        // Clicking the player's own building selects it, and its capture label explains why it
        // cannot be captured.
        Assert.Contains("BuildingOverlay/LabelCapture: Already taken.", Player.Screen());
        Assert.True(Play.Building("Cowhouse").audio.isPlaying);
        Transform orbit = GameObject.Find("SelectionCamera").transform;
        Vector3 before = orbit.position;
        Do("wait 0.5");
        // After half a second the selection camera is 30 units (to one decimal) from the selected
        // building and has moved from where it started.
        Assert.Equal(30, (orbit.position - Play.Building("Cowhouse").transform.position).magnitude, 1);
        Assert.NotEqual(before, orbit.position);
        Do("click Cathedral");
        Assert.Contains("BuildingOverlay/LabelCapture: Capture church first!", Player.Screen());
        // Selecting another building stops the previous building's own sound.
        Assert.False(Play.Building("Cowhouse").audio.isPlaying);
        Do("click Ground");
        Assert.Null(Control.Instance.SelectedBuilding);
        Assert.DoesNotContain("BuildingOverlay/", Player.Screen());
    }

    [Fact]
    public void PlanMoves()
    {
        Play.Start();
        Do("click Cowhouse", "hover Farmhouse");
        // Holding the right button over the farmhouse for one second while the cowhouse is
        // selected plans a move, and the moo sound plays only while the button is held.
        Input.SetMouseButton(1, true);
        Engine.Run(1);
        Assert.True(Sound("Moo").isPlaying);
        Input.SetMouseButton(1, false);
        Engine.Frame();
        Assert.False(Sound("Moo").isPlaying);
        string screen = Player.Screen();
        // One second of holding plans 5 cows, shown as -5 on the source and +5 on the target.
        Assert.Contains("Cowhouse/DeltaNumber (3D text): -5", screen);
        Assert.Contains("Farmhouse/DeltaNumber (3D text): +5", screen);
        // Holding over the church plays the error sound and plans nothing there; RuleTests shows
        // no path from the cowhouse to the church.
        Do("hold Church 0.5");
        Assert.True(Sound("Error").isPlaying);
        Assert.DoesNotContain("Church/DeltaNumber", Player.Screen());
        // Resetting clears both the shown deltas and the stored InputTransferDelta.
        Do("click ButtonResetPlan");
        Assert.DoesNotContain("DeltaNumber", Player.Screen());
        Assert.Equal(0, Play.Building("Farmhouse").InputTransferDelta[0]);
    }

    [Fact]
    public void EndTurn()
    {
        Play.Start();
        // The one-second hold plans 5 cows into the enemy's farmhouse, as in PlanMoves; ending the
        // turn starts the transfer sound.
        Do("click Cowhouse", "hold Farmhouse 1", "leave", "click ButtonEndTurn");
        Assert.True(Sound("Transfer").isPlaying);
        Do("wait 6");
        string screen = Player.Screen();
        Assert.Contains("GUI/Turns: ROUND 2", screen);
        // The cowhouse keeps 1 cow and grows by round((1+2)/3) = 1 to 2, and the 5 in the
        // farmhouse bring the total to 7.
        Assert.Contains("BottomBar/CowCount: 7/10", screen);
        Assert.Contains("Suspicion bottle: 35% full", screen);
        Assert.Equal(5, Play.Building("Farmhouse").StoredUnits[0]);
        // Suspicion starts at 0, so decay adds nothing: 2 * 5 for moving plus (0.25 * 4 * 5)^2 =
        // 25 for staying in an enemy building gives 35, the same formula as the SuspicionFollows
        // rows in RuleTests.
        Assert.Equal(35, GameController.Instance.Suspicion, 3);
        Assert.True(GameController.Instance.CanPlay());

        // asked again while its tween runs, the bottle still ends at the suspicion
        SuspicionBar bar = GameController.Instance.GUI.GetComponent<GameGUI>().SuspicionMeter.GetComponent<SuspicionBar>();
        GameController.Instance.SetSuspicion(70);
        bar.AnimateSuspicion();
        Engine.Run(0.1f);
        bar.AnimateSuspicion();
        Engine.Run(1);
        Assert.Contains("Suspicion bottle: 70% full", Player.Screen());
        // Working must also be back to false once the last tween has ended.
        Assert.False(bar.Working);
    }

    [Fact]
    public void SuspicionPunishment()
    {
        Play.Start();
        // A maximum of 10 is small enough that sending 5 cows into the enemy's school reaches it
        // in one turn.
        GameController.Instance.MaxSuspicion = 10;
        Building farmhouse = Play.Building("Farmhouse");
        // The farmhouse is handed to the player with 2 cows, so it is the only non-cowhouse
        // building the punishment can take.
        farmhouse.Owner = 0;
        farmhouse.StoredUnits = new int[] { 2, 0 };
        Do("click Cowhouse", "hold School 1", "leave", "click ButtonEndTurn", "wait 8");
        // Reaching the maximum halves it to 5, and the farmhouse returns to the enemy with no cows
        // left.
        Assert.Equal(5, GameController.Instance.Suspicion);
        Assert.Equal(1, farmhouse.Owner);
        Assert.Equal(0, farmhouse.StoredUnits[0]);
        // The camera ends at x 100, between 1 and 40 units below z 30, which is the framing Info
        // checks around a building it centres on.
        Assert.Equal(100, Camera.main.transform.position.x, 1);
        Assert.InRange(30 - Camera.main.transform.position.z, 1, 40);
        Assert.Contains("Textbox: People got too suspicius", Player.Screen());
        Assert.Contains("Farmhouse=HumanFlag(Clone)", Player.Screen());
    }

    [Fact]
    public void Capture()
    {
        Play.Start();
        // With 6 cows against the farmhouse's 2 defenders, the chance is (6/2 - 0.5) * 0.9 = 2.25,
        // which is clamped to 100%.
        Play.Building("Farmhouse").StoredUnits[0] = 6;
        Do("click Farmhouse");
        Assert.Contains("BuildingOverlay/LabelCaptureChance: 100% success", Player.Screen());
        Do("click ButtonCapture");
        Assert.True(Sound("CaptureSuccess").isPlaying);
        Assert.Equal(0, Play.Building("Farmhouse").Owner);
        // A successful capture flips the owner at once and clears the defenders; the flag, the
        // count and the selection follow after the two-second wait.
        Assert.Equal(0, Play.Building("Farmhouse").StoredUnits[1]);
        Do("wait 2");
        Assert.Contains("Farmhouse=CowFlag(Clone)", Player.Screen());
        Assert.Contains("BottomBar/BuildingsCount: 2/6", Player.Screen());
        Assert.Equal(Play.Building("Farmhouse").gameObject, Control.Instance.SelectedBuilding);
    }

    [Fact]
    public void Win()
    {
        Play.Start();
        foreach (string name in new string[] { "School", "Barracks" })
        {
            // Ten cows make each capture certain, and capturing both buildings ends the game in a
            // win.
            Play.Building(name).StoredUnits[0] = 10;
            Do("click " + name, "click ButtonCapture", "wait 2");
        }
        Assert.Contains("GameOver/Text: MOO TAKE OVER THE WORLD", Player.Screen());
        Do("click Cowhouse");
        // After the game is over, clicks select nothing.
        Assert.Null(Control.Instance.SelectedBuilding);
    }

    [Fact]
    public void Retry()
    {
        Play.Start();
        GameController old = GameController.Instance;
        // Forcing GAME_OVER without a win shows the losing text after a short wait.
        old.ChangeState(GameController.eState.GAME_OVER);
        Do("wait 0.1");
        Assert.Contains("GameOver/Text: GAME OVER DAISY", Player.Screen());
        Do("click ButtonRetry");
        Engine.Frame();
        Assert.Contains("GUI/Turns: ROUND 1", Player.Screen());
        Assert.DoesNotContain("GameOver/Text", Player.Screen());
        // Retry builds a new GameController instance, the round counter returns to 1, and clicks
        // select buildings again.
        Assert.NotSame(old, GameController.Instance);
        Do("click Cowhouse");
        Assert.Equal(Play.Building("Cowhouse").gameObject, Control.Instance.SelectedBuilding);
    }

    [Fact]
    public void Help()
    {
        Play.Start();
        Do("click Cowhouse", "click ButtonBuildingHelp");
        Assert.Contains("Textbox: COWHOUSE", Player.Screen());
        Vector3 camera = Camera.main.transform.position;
        // While a help textbox is open, clicks do not select anything and arrow keys do not move
        // the camera.
        Do("click Farmhouse", "keys up 1");
        Assert.Null(Control.Instance.SelectedBuilding);
        Assert.Equal(camera, Camera.main.transform.position);
        Do("close");
        Assert.DoesNotContain("Textbox:", Player.Screen());
        Do("click ButtonHelp");
        Assert.Contains("Textbox: MOOO!", Player.Screen());
    }

    [Fact]
    public void Info()
    {
        Play.Start();
        Vector3 cowhouse = Play.Building("Cowhouse").transform.position;
        float height = Camera.main.transform.position.y;
        Do("click Cowhouse", "click ButtonInfo");
        Vector3 camera = Camera.main.transform.position;
        // ButtonInfo keeps the camera's height, moves it to the building's x, puts it 1 to 40
        // units in front of the building in z, and leaves the building horizontally centred on
        // screen.
        Assert.Equal(cowhouse.x, camera.x, 3);
        Assert.Equal(height, camera.y, 3);
        Assert.InRange(cowhouse.z - camera.z, 1, 40);
        Vector3 seen = Camera.main.WorldToScreenPoint(cowhouse);
        Assert.Equal(Screen.width / 2, seen.x, 1);
        Assert.InRange(seen.y, 0, Screen.height);
    }

    [Fact]
    public void MoveCamera()
    {
        Play.Start();
        Transform camera = Camera.main.transform;
        Do("keys right 1");
        // One second of the right key moves the camera to x 140, and ctrl+left turns it to a yaw
        // of 315 degrees.
        Assert.Equal(140, camera.position.x, 1);
        Do("keys ctrl+left 1");
        Assert.Equal(315, camera.eulerAngles.y, 1);
        float pitch = camera.eulerAngles.x;
        Do("wheel 2");
        // Scrolling in brings the camera down to a height of 20 and tilts it flatter than before.
        Assert.Equal(20, camera.position.y, 1);
        Assert.True(camera.eulerAngles.x < pitch);
        Do("keys pageup 10", "keys left 20");
        // Ten seconds of pageup and twenty of left leave the camera at these fixed values, which
        // the test treats as the limits of movement.
        Assert.Equal(100, camera.position.y, 1);
        Assert.Equal(-20, camera.position.x, 1);
        Assert.Equal(-60, camera.position.z, 1);
    }

    [Fact]
    public void PlaySounds()
    {
        Play.Start();
        Do("click Cowhouse", "hold Farmhouse 0.5", "leave", "click ButtonEndTurn");
        // Ending the turn lists the transfer sound as playing and also plays the confirm sound.
        Assert.Contains("Sounds playing: Transfer", Player.Screen());
        Assert.True(Sound("Confirm").isPlaying);
        // Frames run until the state leaves TRANSFERRING; the cap of 500 frames keeps a stuck
        // state from hanging the test.
        for (int i = 0; i < 500 && GameController.Instance.GetState() == GameController.eState.TRANSFERRING; i++)
        {
            Engine.Frame();
        }
        Engine.Frame();
        Assert.True(Sound("Transfer").isPlaying);
        // One frame later the transfer sound is still playing but at a lower volume, and it stops
        // within 0.6 seconds.
        Assert.True(Sound("Transfer").volume < 1);
        Do("wait 0.6");
        Assert.False(Sound("Transfer").isPlaying);
    }
}
