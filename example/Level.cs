/*
 * Builds the whole example scene when Load hands Build to Engine.LoadLevel, which runs it now and
 * again whenever the level is reloaded. Build creates the prefabs, then the terrain, then the
 * buildings, paths, camera, GUI, controls, game controller and sounds, wiring each created object
 * into the fields of the scripts that use it. The small helpers Child, Text and Button wrap object
 * creation, and Building, Path, Unit, FlyingUnit and Flag each assemble one kind of object.
 * Building reads two static fields, sTerrain and sSmoke, so Build must set both before its first
 * Building call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The example level, built in code as the engine would load it from a scene: six buildings on a
/// ring of paths, the camera, the controls, the GUI, the sounds and the prefabs, each with the name
/// that the scripts look up. Art and sounds are blank placeholders.
/// </summary>
public static class Level
{
    /// <summary>
    /// Engine.LoadLevel records this name, and Application.loadedLevelName reports it afterwards.
    /// </summary>
    public const string Name = "Example";
    /// <summary>
    /// The Filler's starting y scale; Player.Screen divides the filler's current y scale by this,
    /// so a scale of 0.15 prints as 50% full.
    /// </summary>
    public const float BottleHeight = 0.3f;

    /// <summary>
    /// Build turns each name into a child of "Sounds" with its own AudioSource and SoundEffect; of
    /// these, only Transfer and Moo loop.
    /// </summary>
    public static readonly string[] Sounds =
        { "Transfer", "Generate", "CaptureSuccess", "CaptureFailure", "Moo", "Error", "Hover", "Confirm" };

    /// <summary>
    /// Set by Build before any building exists; Building samples it for ground height, so calling
    /// Building before the terrain is made would dereference null.
    /// </summary>
    private static Terrain sTerrain;
    /// <summary>
    /// Smoke prefab given to every building as its SmokePrefab; it is reassigned on each rebuild.
    /// </summary>
    private static GameObject sSmoke;

    public static void Load()
    {
        // Build is passed as a delegate rather than run here, so the engine can run it again on a
        // reload, and the static fields are then overwritten with the new objects.
        Engine.LoadLevel(Name, Build);
    }

    /// <summary>
    /// A null parent makes a root object; x, y and z are local, so they are offsets from the
    /// parent.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent == null ? null : parent.transform;
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    private static GameObject Text(GameObject parent, string name, string text = "")
    {
        GameObject go = Child(parent, name);
        go.AddComponent<GUIText>().text = text;
        return go;
    }

    private static GameObject Button(GameObject parent, string name, float x, float y)
    {
        GameObject go = Child(parent, name);
        // A 32 by 32 pixel button whose lower-left corner is at x, y; GenericGUIMethods keeps this
        // inset as its rest position for the hover shift.
        go.AddComponent<GUITexture>().pixelInset = new Rect(x, y, 32, 32);
        go.AddComponent<GenericGUIMethods>();
        return go;
    }

    private static GameObject Building(GameObject buildings, BuildingType type, string name, float x, float z,
                                       int owner, int units, int cowsNeeded, Material selected)
    {
        // Parented at y 0 first, then lifted onto the ground: for the Cowhouse at (40, 40), the
        // grid point is (20, 20), and the height is 4 · sin 0.6 · sin 0.6 ≈ 1.28.
        GameObject go = Child(buildings, name, x, 0, z);
        go.transform.position = new Vector3(x, sTerrain.SampleHeight(go.transform.position), z);
        Building b = go.AddComponent<Building>();
        b.Type = type;
        b.Owner = owner;
        // Only the owner's slot receives the starting units.
        b.StoredUnits[owner] = units;
        b.CowsNeeded = cowsNeeded;
        b.MainMesh = Child(go, "MainMesh");
        // One material per building, named after it, e.g. "Cowhouse walls".
        b.MainMesh.AddComponent<MeshRenderer>().materials = new Material[] { new Material(name + " walls") };
        b.MaterialSelected = selected;
        // Spawn points sit above the building at heights 12, 8 and 10; the door is 6 units toward
        // -z.
        b.NumberSpawnpoint = Child(go, "NumberSpawnpoint", 0, 12, 0).transform;
        b.SmokeSpawnpoint = Child(go, "SmokeSpawnpoint", 0, 8, 0).transform;
        b.FlagSpawnpoint = Child(go, "FlagSpawnpoint", 0, 10, 0).transform;
        b.Door = Child(go, "Door", 0, 0, -6).transform;
        b.DeltaNumber = Child(go, "DeltaNumber", 0, 14, 0);
        b.DeltaNumber.AddComponent<TextMesh>();
        b.SmokePrefab = sSmoke;
        go.AddComponent<AudioSource>().loop = true;
        return go;
    }

    private static void Path(GameObject paths, GameObject source, GameObject target)
    {
        // The object is named source-target, e.g. "Cowhouse-Farmhouse", and units travel from
        // SourceBuilding to TargetBuilding.
        GameObject go = Child(paths, source.name + "-" + target.name);
        Path path = go.AddComponent<Path>();
        path.SourceBuilding = source;
        path.TargetBuilding = target;
        iTweenPath nodes = go.AddComponent<iTweenPath>();
        // Each end is 10 units toward -z of its building, and the middle node is the midpoint
        // pushed 5 along x. For Cowhouse (40, 40) to Farmhouse (100, 30), this gives (40, 30),
        // (75, 25) and (100, 20) in x and z.
        Vector3 from = source.transform.position + new Vector3(0, 0, -10);
        Vector3 to = target.transform.position + new Vector3(0, 0, -10);
        nodes.nodes = new List<Vector3> { from, (from + to) / 2 + new Vector3(5, 0, 0), to };
        // The node count is kept equal to the list length.
        nodes.nodeCount = nodes.nodes.Count;
    }

    private static GameObject Unit(string name, float x)
    {
        // Marked as a prefab, so neither it nor its children take part in the level; it is parked
        // at y -100.
        GameObject go = Engine.Prefab(Child(null, name, x, -100, 0));
        // The mesh sits two levels down, Unit/Positioner/MainMesh, with one "run" clip for Cow to
        // play.
        GameObject mesh = Child(Child(go, "Positioner"), "MainMesh");
        mesh.AddComponent<Animation>().AddClip("run");
        go.AddComponent<Cow>().MainMesh = mesh;
        return go;
    }

    private static GameObject FlyingUnit(string name)
    {
        GameObject go = Engine.Prefab(Child(null, name));
        go.AddComponent<Rigidbody>();
        go.AddComponent<FlyingUnit>();
        return go;
    }

    private static GameObject Flag(string name)
    {
        GameObject go = Engine.Prefab(Child(null, name));
        go.AddComponent<Flag>();
        return go;
    }

    /// <summary>
    /// The order matters: prefabs and the smoke come first, and the terrain comes before any
    /// Building call, because Building reads sSmoke and sTerrain.
    /// </summary>
    private static void Build()
    {
        // prefabs
        GameObject[] units = { Unit("Cow", 0), Unit("Human", 0) };
        GameObject[] flying = { FlyingUnit("FlyingCow"), FlyingUnit("FlyingHuman") };
        GameObject[] flags = { Flag("CowFlag"), Flag("HumanFlag") };
        // Prefab for the floating numbers, with its text mesh, a "Number" material and the
        // FlyingNumber script.
        GameObject number = Engine.Prefab(Child(null, "FlyingNumber"));
        number.AddComponent<TextMesh>();
        number.AddComponent<MeshRenderer>().materials = new Material[] { new Material("Number") };
        number.AddComponent<FlyingNumber>();
        sSmoke = Engine.Prefab(Child(null, "Smoke"));

        // ground, with a gentle hill
        GameObject ground = Child(null, "Ground");
        Terrain terrain = sTerrain = ground.AddComponent<Terrain>();
        terrain.cellSize = 2;
        // 101 × 101 points at 2 units apart cover 0 to 200 in x and z. The hill peaks near grid
        // point 52, where 52 · 0.03 ≈ π/2; at (50, 50), the height is 4 · sin²1.5 ≈ 3.98.
        terrain.heights = new float[101, 101];
        for (int x = 0; x <= 100; x++)
            for (int z = 0; z <= 100; z++)
                terrain.heights[x, z] = 4 * Mathf.Sin(x * 0.03f) * Mathf.Sin(z * 0.03f);
        ground.AddComponent<Ground>();

        // buildings, in the order of the ring: the child order is the enemy's building order
        Material outline = new Material("Outline");
        GameObject buildings = Child(null, "Buildings");
        // The Cowhouse is the only building of player 0, with 6 units and no cows needed; every
        // other building belongs to player 1.
        GameObject cowhouse = Building(buildings, BuildingType.COWHOUSE, "Cowhouse", 40, 40, 0, 6, 0, outline);
        GameObject farmhouse = Building(buildings, BuildingType.FARMHOUSE, "Farmhouse", 100, 30, 1, 2, 2, outline);
        GameObject school = Building(buildings, BuildingType.SCHOOL, "School", 40, 110, 1, 3, 3, outline);
        GameObject barracks = Building(buildings, BuildingType.BARRACKS, "Barracks", 60, 170, 1, 4, 4, outline);
        GameObject church = Building(buildings, BuildingType.CHURCH, "Church", 150, 80, 1, 2, 3, outline);
        GameObject cathedral = Building(buildings, BuildingType.CATHEDRAL, "Cathedral", 150, 160, 1, 4, 5, outline);

        GameObject paths = Child(null, "Paths");
        // These six one-way paths join the buildings in the order Cowhouse, Farmhouse, Church,
        // Cathedral, Barracks, School and back to Cowhouse.
        Path(paths, cowhouse, farmhouse);
        Path(paths, cowhouse, school);
        Path(paths, farmhouse, church);
        Path(paths, church, cathedral);
        Path(paths, school, barracks);
        Path(paths, barracks, cathedral);

        // camera
        GameObject camera = Child(null, "Main Camera", 100, 60, -20);
        // Camera.main finds the camera by this tag.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        PlayerCamera view = camera.AddComponent<PlayerCamera>();
        // Two corner markers bound camera movement from (-20, -60) to (220, 200) in x and z.
        view.LimitA = Child(null, "LimitA", -20, 0, -60).transform;
        view.LimitB = Child(null, "LimitB", 220, 0, 200).transform;
        view.MinHeight = 10;
        view.MaxHeight = 100;
        view.LowerAngle = 20;
        view.UpperAngle = 70;
        view.KeyboardMovementSpeed = 40;
        view.ZoomSpeed = 20;
        view.RotationSpeed = 45;

        // GUI
        GameObject gui = Child(null, "GUI");
        GameGUI gameGUI = gui.AddComponent<GameGUI>();
        gameGUI.BottomBar = Child(gui, "BottomBar");
        foreach (string name in new string[] { "CowCount", "BuildingsCount", "LaddersCount" })
            Text(gameGUI.BottomBar, name);
        string[] buttons = { "ButtonEndTurn", "ButtonResetPlan", "ButtonHelp", "ButtonInfo" };
        for (int i = 0; i < buttons.Length; i++)
            Button(gameGUI.BottomBar, buttons[i], 800 + 40 * i, 8);
        Text(gui, "Turns");
        gameGUI.SuspicionMeter = Child(gui, "SuspicionMeter");
        gameGUI.SuspicionMeter.AddComponent<GUITexture>();
        GameObject filler = Child(gameGUI.SuspicionMeter, "Filler");
        filler.AddComponent<GUITexture>();
        // The filler starts at BottleHeight.
        filler.transform.localScale = new Vector3(1, BottleHeight, 1);
        gameGUI.SuspicionMeter.AddComponent<SuspicionBar>().Filler = filler;
        gameGUI.GameOver = Child(gui, "GameOver");
        Text(gameGUI.GameOver, "Text");
        Button(gameGUI.GameOver, "ButtonRetry", 480, 300);
        // GameOver and its children, and below it Textbox, are inactive when the load ends, so
        // their scripts do not Awake until they are activated.
        gameGUI.GameOver.SetActiveRecursively(false);
        gameGUI.Textbox = Child(gui, "Textbox");
        gameGUI.Textbox.AddComponent<Textbox>();
        gameGUI.Textbox.active = false;
        for (int player = 0; player < 2; player++)
        {
            // Player 0 gets the "BonusYou" panel and player 1 the "BonusEnemy" panel.
            GameObject panel = Child(gui, player == 0 ? "BonusYou" : "BonusEnemy");
            panel.AddComponent<BonusGUI>().Player = player;
            foreach (string name in new string[] { "BonusStrength", "BonusCapacity", "BonusCaptureChance" })
                Text(panel, name);
        }

        // the controls, with the overlay that Control clones for hovering
        GameObject control = Child(null, "Control");
        Control controlComp = control.AddComponent<Control>();
        controlComp.SelectionCamera = Child(control, "SelectionCamera");
        controlComp.SelectionCamera.AddComponent<Camera>();
        controlComp.SelectionCamera.AddComponent<SelectionCamera>().Distance = 30;
        GameObject overlay = Child(control, "BuildingOverlay");
        overlay.AddComponent<GUITexture>().pixelInset = new Rect(0, 0, 200, 120);
        controlComp.BuildingOverlay = overlay;
        BuildingOverlay o = overlay.AddComponent<BuildingOverlay>();
        o.Type = Text(overlay, "Type");
        o.Cows = Text(overlay, "Cows");
        o.People = Text(overlay, "People");
        o.Owner = Text(overlay, "Owner");
        o.Bonus = Text(overlay, "Bonus");
        o.Ladder = Child(overlay, "Ladder");
        o.Ladder.AddComponent<GUITexture>();
        o.LabelCapture = Text(overlay, "LabelCapture");
        o.LabelCaptureChance = Text(overlay, "LabelCaptureChance");
        o.ButtonCapture = Button(overlay, "ButtonCapture", 10, 10);
        o.ButtonHelp = Button(overlay, "ButtonBuildingHelp", 50, 10);
        // The three icons follow ChainType order: education, military, religion.
        o.ChainIcons = new Texture[] { new Texture2D(), new Texture2D(), new Texture2D() };
        o.ChainIcons[0].name = "EducationIcon";
        o.ChainIcons[1].name = "MilitaryIcon";
        o.ChainIcons[2].name = "ReligionIcon";

        // the game
        GameObject game = Child(null, "GameController");
        GameController gc = game.AddComponent<GameController>();
        game.AddComponent<EnemyAI>();
        // One entry per chain, in ChainType order; here every chain can be captured, and two are
        // needed.
        gc.CapturableChains = new bool[] { true, true, true };
        gc.NeededChains = 2;
        gc.UnitPrefabs = units;
        gc.FlyingUnitPrefabs = flying;
        gc.FlagPrefabs = flags;
        gc.FlyingNumberPrefab = number;
        gc.Buildings = buildings;
        gc.Paths = paths;
        gc.Ground = ground;
        gc.GUI = gui;
        gc.PathHeightAboveGround = 1;

        GameObject sounds = Child(null, "Sounds");
        sounds.AddComponent<Sounds>();
        foreach (string name in Sounds)
        {
            GameObject sound = Child(sounds, name);
            // Only Transfer and Moo loop; the other sounds play once.
            sound.AddComponent<AudioSource>().loop = name == "Transfer" || name == "Moo";
            sound.AddComponent<SoundEffect>();
        }
    }
}
