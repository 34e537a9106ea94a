/*
 * Runs a turn-based capture game as a state machine driven by ChangeState: the player's turn is
 * followed by ENEMY_TURN, TRANSFERRING, UPDATING_SUSPICION, SPECIAL_ABILITIES and a new
 * PLAYER_TURN. Transfers are queued per player in mTransfers under (source, target) building
 * pairs. ProcessTransfers turns them into units animated along the paths in mPaths, and
 * mUnitsOnTheWay counts those units until the last arrival moves the turn on. Suspicion grows from
 * the player's moves and presence, and at its maximum costs the player a building. Holding the
 * last building of enough chains leads to VICTORY. mCurrentPlayer is shared state: several loops
 * use it as their counter, and CurrentPlayer reads it in two states.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Game phases; ChangeState runs the entry work for each one.
    /// </summary>
    public enum eState
    {
        PLAYER_TURN,
        ENEMY_TURN,
        TRANSFERRING,
        UPDATING_SUSPICION,
        SPECIAL_ABILITIES,
        GAME_OVER,
        VICTORY
    }

    /// <summary>
    /// Maps the state to a player index: 0 on PLAYER_TURN and 1 on ENEMY_TURN. During TRANSFERRING
    /// and UPDATING_SUSPICION it returns mCurrentPlayer. In any other state it logs an error and
    /// returns -1.
    /// </summary>
    public int CurrentPlayer
    {
        get
        {
            switch(mState)
            {
                case eState.PLAYER_TURN:
                    return 0;
                case eState.ENEMY_TURN:
                    return 1;
                case eState.TRANSFERRING:
                case eState.UPDATING_SUSPICION:
                    // Returns whatever the last loop over mCurrentPlayer left. After
                    // ProcessTransfers finishes its loop, this equals PlayerCount until
                    // PunishPlayerForSuspicion sets it back to 0.
                    return mCurrentPlayer;
                default:
                    Logger.Error("unknown player for the state " + mState);
                    return -1;
            }
        }
    }
    public int Round { get { return mRound; } }
    /// <summary>
    /// One unit prefab per player, so this count also sizes mTransfers.
    /// </summary>
    public int PlayerCount { get { return UnitPrefabs.Length; } }

    /// <summary>
    /// One flag per row of Building.Chains; CheckProperties checks the length, and
    /// UpdateCapturedLadders skips rows set to false.
    /// </summary>
    public bool[] CapturableChains;

    public GameObject[] UnitPrefabs;
    public GameObject[] FlyingUnitPrefabs;
    public GameObject[] FlagPrefabs;
    public GameObject FlyingNumberPrefab;
    public GameObject Buildings;
    public GameObject Paths;
    public GameObject Ground;
    public GameObject GUI;

    public float PathHeightAboveGround;

    /// <summary>
    /// Per-player totals rebuilt by UpdateBonuses; NonSerialized keeps Unity from saving them with
    /// the scene.
    /// </summary>
    [NonSerialized] public int[] BonusCapacity;
    [NonSerialized] public float[] BonusCaptureChance;
    [NonSerialized] public float[] BonusStrength;

    public bool Animating { get { return mAnimating; } }

    public float Suspicion { get { return mSuspicion; } }
    /// <summary>
    /// Upper bound on suspicion; reaching it makes OnSuspicionUpdated halve suspicion and take a
    /// building from the player.
    /// </summary>
    public float MaxSuspicion = 100;

    public int CapturedLadders { get { return mCapturedLadders; } }
    /// <summary>
    /// AnimationEnded declares victory once CapturedLadders reaches this number.
    /// </summary>
    public int NeededChains = 1;

    /// <summary>
    /// Movement adds ratio times cows moved, e.g. 5 cows at 2 add 10. Decay multiplies suspicion
    /// when no cows moved, e.g. 40 becomes 28 at 0.7.
    /// </summary>
    public float SuspicionMovementRatio = 2f;
    public float SuspicionPresenceRatio = 4f;
    public float SuspicionDecayRatio = 0.7f;

    /// <summary>
    /// Rises by one per spawned unit in TransferUnits and falls by one in OnUnitEnteredBuilding;
    /// reaching zero ends the transfer phase.
    /// </summary>
    private int mUnitsOnTheWay = 0;

    /// <summary>
    /// Keyed in the direction each Path was authored; ExistsPath and GetPath try both orders.
    /// </summary>
    private Dictionary<Pair<GameObject, GameObject>, GameObject> mPaths;

    private eState mState;
    /// <summary>
    /// One dictionary per player, holding queued unit counts per directed building pair;
    /// ResetTransfers replaces them all.
    /// </summary>
    private Dictionary<Pair<GameObject, GameObject>, int>[] mTransfers;
    private int mCurrentPlayer;
    private bool mAnimating = false;
    private float mSuspicion;
    private int mCapturedLadders;
    private int mRound;

    private static GameController sInstance;
    /// <summary>
    /// Found lazily with FindObjectOfType on first use and cached afterwards; the assert fires if
    /// the scene has no controller.
    /// </summary>
    public static GameController Instance
    {
        get
        {
            if (sInstance == null)
            {
                sInstance = (GameController)FindObjectOfType(typeof(GameController));
                Logger.Assert(sInstance != null);
            }
            return sInstance;
        }
    }

    /// <summary>
    /// Order matters: bonus arrays must exist before UpdateBonuses fills them, and buildings must
    /// be reset before play starts. The state is set directly rather than through ChangeState, so
    /// the round stays 1 instead of being incremented.
    /// </summary>
    void Start()
    {
        CheckProperties();

        mRound = 1;
        mSuspicion = 0;
        mUnitsOnTheWay = 0;

        mState = eState.PLAYER_TURN;
        mAnimating = false;

        ResetTransfers();
        InitPaths();

        UpdateCapturedLadders();

        InitBonuses();
        UpdateBonuses();
    }

    /// <summary>
    /// Unity calls OnEnable before Start on first activation. A null mTransfers means setup hasn't
    /// run yet, so the containers are created early for any calls that come before Start.
    /// </summary>
    void OnEnable()
    {
        if (mTransfers == null)
        {
            ResetTransfers();
            InitPaths();
            InitBonuses();
        }
    }

    private void CheckProperties()
    {
        // The first dimension of Building.Chains is the number of chain types.
        if (CapturableChains.Length != Building.Chains.GetLength(0))
        {
            Logger.Error("CapturableChains must have the same length as the number of chain types.");
        }
    }

    private void InitBonuses()
    {
        BonusCapacity = new int[2];
        BonusCaptureChance = new float[2];
        BonusStrength = new float[2];
    }

    /// <summary>
    /// Builds mPaths from each child of Paths. A second path with the same source and target would
    /// make Dictionary.Add throw.
    /// </summary>
    private void InitPaths()
    {
        mPaths = new Dictionary<Pair<GameObject, GameObject>, GameObject>();
        foreach (Transform path_transf in Paths.transform)
        {
            // compute element of dictionary
            Path path = path_transf.GetComponent<Path>();
            if (path == null)
            {
                Logger.Error("missing components in a path");
            }
            Pair<GameObject, GameObject> key = new Pair<GameObject, GameObject>(path.SourceBuilding, path.TargetBuilding);

            // store to dictionary
            mPaths.Add(key, path_transf.gameObject);

            // fix path height
            iTweenPath tpath = path_transf.GetComponent<iTweenPath>();
            // Snaps each node onto the terrain and lifts it by PathHeightAboveGround, e.g. ground
            // 12 and offset 0.5 give y 12.5. The nodes are edited in place, so GetPath later
            // returns the adjusted heights.
            for (int node = 0; node < tpath.nodeCount; node++)
            {
                Vector3 point = tpath.nodes[node];
                point.y = Ground.GetComponent<Terrain>().SampleHeight(point);
                point.y += PathHeightAboveGround;
                tpath.nodes[node] = point;
            }
        }
    }

    /// <summary>
    /// Sums the player's units in every building, including buildings owned by others.
    /// </summary>
    public int GetUnitsCount(int player)
    {
        int count = 0;
        foreach (Transform building_transf in Buildings.transform)
        {
            count += building_transf.GetComponent<Building>().StoredUnits[player];
        }
        return count;
    }

    /// <summary>
    /// Only buildings the player owns add their capacity.
    /// </summary>
    public int GetUnitsCapacity(int player)
    {
        int capacity = 0;
        foreach (Transform building_transf in Buildings.transform)
        {
            if (building_transf.GetComponent<Building>().Owner != player)
            {
                continue;
            }

            capacity += building_transf.GetComponent<Building>().Capacity;
        }
        return capacity;
    }

    public int GetCapturedBuildingsCount(int player)
    {
        int count = 0;
        foreach (Transform building_transf in Buildings.transform)
        {
            if (building_transf.GetComponent<Building>().Owner == player)
            {
                count++;
            }
        }
        return count;
    }

    public int GetBuildingsCount()
    {
        return Buildings.transform.childCount;
    }

    /// <summary>
    /// The check reads the old state before it is replaced, so the transfer sound stops whenever
    /// the game leaves TRANSFERRING. ENEMY_TURN and SPECIAL_ABILITIES recurse straight into the
    /// next state.
    /// </summary>
    public void ChangeState(eState newState)
    {
        if (mState == eState.TRANSFERRING)
        {
            Sounds.StopSound("Transfer");
        }

        mState = newState;

        switch (mState)
        {
            case eState.PLAYER_TURN:
                // Each return to the player's turn counts as a new round.
                mRound++;
                break;

            case eState.ENEMY_TURN:
                Control.Instance.DeselectAll();
                // Runs while the state is ENEMY_TURN, so CurrentPlayer reads 1 during the AI's
                // work.
                GetComponent<EnemyAI>().Work();
                ChangeState(eState.TRANSFERRING);
                break;

            case eState.TRANSFERRING:
                ClearDeltaNumbers();
                // The phase ends later, in OnAllTransfersFinished, once every unit has arrived or
                // at once if none moved.
                ProcessTransfers();
                break;

            case eState.UPDATING_SUSPICION:
                Sounds.PlaySound("Generate");
                // The coroutine ends by calling OnSuspicionUpdated.
                StartCoroutine(UpdateSuspicion());
                break;

            case eState.SPECIAL_ABILITIES:
                ProcessSpecialAbilities();
                ChangeState(eState.PLAYER_TURN);
                break;

            case eState.GAME_OVER:
                GameOver();
                break;

            case eState.VICTORY:
                GameVictory();
                break;

            default:
                // nothing happens
                break;
        }
    }



    public eState GetState()
    {
        return mState;
    }

    public void EndPlayerTurn()
    {
        ChangeState(eState.ENEMY_TURN);
    }

    /// <summary>
    /// Reached either from ProcessTransfers when no unit moved, or from the last unit entering its
    /// building.
    /// </summary>
    private void OnAllTransfersFinished()
    {
        ChangeState(eState.UPDATING_SUSPICION);
    }

    /// <summary>
    /// At the cap, suspicion is halved (100 becomes 50 by default) and a building is taken. The
    /// state then stays UPDATING_SUSPICION until PunishPlayerForSuspicion or OnCaptureEnded moves
    /// it to SPECIAL_ABILITIES.
    /// </summary>
    private void OnSuspicionUpdated()
    {
        if (Suspicion >= MaxSuspicion)
        {
            SetSuspicion(MaxSuspicion / 2);
            SuspicionMeter.AnimateSuspicion();

            // pick a random non-cowhouse building
            PunishPlayerForSuspicion();
        }
        else
        {
            ChangeState(eState.SPECIAL_ABILITIES);
        }
    }

    /// <summary>
    /// During a turn this reselects the building. During UPDATING_SUSPICION the capture that just
    /// ended was the suspicion punishment, so the turn moves on and the player is told why.
    /// </summary>
    public void OnCaptureEnded(Building building)
    {
        if ((mState == eState.PLAYER_TURN) || (mState == eState.ENEMY_TURN))
        {
            Control.Instance.SelectBuilding(building.gameObject);
        }
        else if (mState == eState.UPDATING_SUSPICION)
        {
            ChangeState(eState.SPECIAL_ABILITIES);

            GameGUI gui_comp = GUI.GetComponent<GameGUI>();
            gui_comp.ShowTextbox("People got too suspicius and took back one of your buildings! Be more careful! Mooo!");
        }
        
    }

    public bool CanPlay()
    {
        return (CanControl() && (mState == eState.PLAYER_TURN) && !mAnimating);
    }

    /// <summary>
    /// Input is blocked after the game ends and while the textbox is shown.
    /// </summary>
    public bool CanControl()
    {
        if ((mState == eState.GAME_OVER) || (mState == eState.VICTORY))
        {
            return false;
        }

        GameGUI gui_comp = GUI.GetComponent<GameGUI>();
        if (gui_comp.Textbox.active)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Uses mCurrentPlayer as its loop counter, so it leaves mCurrentPlayer equal to PlayerCount.
    /// Each total is the sum of every building's contribution for that player.
    /// </summary>
    private void UpdateBonuses()
    {
        for (mCurrentPlayer = 0; mCurrentPlayer < PlayerCount; mCurrentPlayer++)
        {
            // strength
            BonusStrength[mCurrentPlayer] = 0;
            foreach (Transform building_transf in Buildings.transform)
            {
                Building building = building_transf.GetComponent<Building>();
                BonusStrength[mCurrentPlayer] += building.BonusStrength(mCurrentPlayer);
            }

            // capacity
            BonusCapacity[mCurrentPlayer] = 0;
            BonusCaptureChance[mCurrentPlayer] = 0;
            foreach (Transform building_transf in Buildings.transform)
            {
                Building building = building_transf.GetComponent<Building>();
                BonusCapacity[mCurrentPlayer] += building.BonusCapacity(mCurrentPlayer);
                BonusCaptureChance[mCurrentPlayer] += building.BonusCaptureChance(mCurrentPlayer);
            }
        }
    }

    /// <summary>
    /// Bonuses are refreshed before units are generated.
    /// </summary>
    private void ProcessSpecialAbilities()
    {
        UpdateBonuses();
        GenerateUnits();
    }

    /// <summary>
    /// Each building generates units for its own owner. Totals are recomputed for every building,
    /// so units added earlier in the loop count against the owner's capacity.
    /// </summary>
    private void GenerateUnits()
    {
        foreach (Transform building_transf in Buildings.transform)
        {
            Building building = building_transf.GetComponent<Building>();

            // calc quantity
            int quantity = building.BonusGeneration(building.Owner);
            // An owner with no units anywhere and no generation still gets one unit.
            if ((quantity == 0) && (GetUnitsCount(building.Owner) == 0))
            {
                // handicap
                quantity = 1;
            }

            // count, note that can be negative
            int current_quantity = GetUnitsCount(building.Owner);
            int capacity = GetUnitsCapacity(building.Owner);
            // Clips generation to the free capacity, e.g. capacity 10, 8 units and 5 generated
            // give 2. When units already exceed capacity the result is negative, and the check
            // below adds nothing.
            if (quantity + current_quantity > capacity)
            {
                quantity = capacity - current_quantity;
            }

            // add units
            if (quantity > 0)
            {
                building.StoredUnits[building.Owner] += quantity;

                // number
                GameObject text = (GameObject)Instantiate(FlyingNumberPrefab, building.NumberSpawnpoint.position,
                                                          building.NumberSpawnpoint.rotation);
                text.GetComponent<FlyingNumber>().Number = quantity;
            }
        }



    }

    /// <summary>
    /// Keeps the camera's height and rotation and places it over the target, then shifts it back
    /// along the camera's view direction flattened onto the ground. With a 45° downward pitch, the
    /// 40-unit offset becomes about 28.3 horizontally.
    /// </summary>
    public void PanCamera(Transform target)
    {
        Vector3 pos = target.position;
        pos.y = Camera.main.transform.position.y;
        Vector3 off = new Vector3(0, 0, -40);
        Vector3 v = Camera.main.transform.rotation * off;
        v.y = 0;
        pos += v;
        Camera.main.transform.position = pos;
    }

    /// <summary>
    /// A transfer needs the source building to allow the count and a path in either direction.
    /// </summary>
    public bool CanPrepareTransfer(GameObject sourceBuilding, GameObject targetBuilding, int numUnits)
    {
        if (!sourceBuilding.GetComponent<Building>().CanTransfer(numUnits))
        {
            return false;
        }
        if (!ExistsPath(sourceBuilding, targetBuilding))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Marks the units on both buildings and adds them to CurrentPlayer's queue. Repeated orders on
    /// one directed pair add up, e.g. 3 then 2 give one entry of 5.
    /// </summary>
    public void PrepareTransfer(GameObject sourceBuilding, GameObject targetBuilding, int numUnits)
    {
        sourceBuilding.GetComponent<Building>().PlanOutcomingUnits(numUnits);
        targetBuilding.GetComponent<Building>().PlanIncomingUnits(numUnits);

        Pair<GameObject, GameObject> key = new Pair<GameObject, GameObject>(sourceBuilding, targetBuilding);
        if (mTransfers[CurrentPlayer].ContainsKey(key))
        {
            mTransfers[CurrentPlayer][key] += numUnits;
        }
        else
        {
            mTransfers[CurrentPlayer].Add(key, numUnits);
        }
    }

    /// <summary>
    /// Checks both directions in the current player's queue.
    /// </summary>
    public bool ExistsTransfer(GameObject building1, GameObject building2)
    {
        return mTransfers[CurrentPlayer].ContainsKey(new Pair<GameObject, GameObject>(building1, building2))
            || mTransfers[CurrentPlayer].ContainsKey(new Pair<GameObject, GameObject>(building2, building1));
    }

    /// <summary>
    /// Replaces every player's queue and clears each building's planned transfer and its delta
    /// number.
    /// </summary>
    public void ResetTransfers()
    {
        // clear
        mTransfers = new Dictionary<Pair<GameObject, GameObject>, int>[PlayerCount];
        for (int t = 0; t < mTransfers.Length; t++)
        {
            mTransfers[t] = new Dictionary<Pair<GameObject, GameObject>, int>();
        }

        // reset buildings
        foreach (Transform building_transf in Buildings.transform)
        {
            building_transf.GetComponent<Building>().ResetTransfer();
        }

        // reset GUI
        ClearDeltaNumbers();
    }

    public void ClearDeltaNumbers()
    {
        foreach (Transform building_transf in Buildings.transform)
        {
            building_transf.GetComponent<Building>().ClearDeltaNumber();
        }
    }

    /// <summary>
    /// Returns an empty string when CurrentPlayer may capture the building, otherwise a message
    /// giving the first reason found.
    /// </summary>
    public string DetectCapturability(GameObject buildingObject)
    {
        Building building = buildingObject.GetComponent<Building>();

        // if already taken
        if (building.Owner == CurrentPlayer)
        {
            return "Already taken.";
        }

        // check dependencies
        foreach (Transform anotherBuilding_transf in Buildings.transform)
        {
            if (anotherBuilding_transf.gameObject == buildingObject)
            {
                continue;
            }

            Building anotherBuilding = anotherBuilding_transf.GetComponent<Building>();

            // Every building this one requires must be owned by CurrentPlayer and hold at least
            // its own CowsNeeded of CurrentPlayer's units.
            if (building.RequiresCaptured(anotherBuilding))
            {
                if (anotherBuilding.Owner != CurrentPlayer)
                {
                    return "Capture " + anotherBuilding.TypeName + " first!";
                }

                if (anotherBuilding.StoredUnits[CurrentPlayer] < anotherBuilding.CowsNeeded)
                {
                    return anotherBuilding.TypeName.ToUpper() + "\nneeds " + anotherBuilding.CowsNeeded + " cows!";
                }
            }
        }

        // not enough cows
        if (building.StoredUnits[CurrentPlayer] - building.OutputTransferDelta[CurrentPlayer] < building.CowsNeeded)
        {
            return "Not enough cows!";
        }

        return string.Empty;
    }

    /// <summary>
    /// Compares the units that stay with all other players' units in the building. Example: 8
    /// stored, 2 leaving, 4 adversaries gives 1.5; Difficulty 0.2 gives 1.0 × 0.8 = 0.8, plus a 0.1
    /// bonus is 0.9. With no adversaries, positive strength and Difficulty below 1, the float
    /// division gives infinity, which clamps to 1.
    /// </summary>
    public float GetCaptureChance(GameObject buildingObject)
    {
        Building building = buildingObject.GetComponent<Building>();

        // calculates strength of adversaries
        int strengthOfAdversaries = 0;
        for (int player = 0; player < building.StoredUnits.Length; player++)
        {
            if (player == CurrentPlayer)
            {
                continue;
            }
            strengthOfAdversaries += building.StoredUnits[player];
        }

        // calculates own strength
        int ownStrength = building.StoredUnits[CurrentPlayer] - building.OutputTransferDelta[CurrentPlayer];

        // final chance
        float baseCaptureChance = ((float)ownStrength / strengthOfAdversaries);
        float chance = (baseCaptureChance - 0.5f) * (1 - building.Difficulty) + BonusCaptureChance[CurrentPlayer];
        chance = Mathf.Clamp01(chance);
        return chance;
    }

    /// <summary>
    /// Random.value includes both 0 and 1, and the test uses &lt;=, so a chance of 1 always
    /// succeeds. On failure, 1 - chance becomes the share of units lost. mAnimating stays true
    /// until AnimationEnded.
    /// </summary>
    public void Capture(GameObject buildingObject)
    {
        Building building = buildingObject.GetComponent<Building>();
        float dice = UnityEngine.Random.value;
        float chance = GetCaptureChance(buildingObject);
        if (dice <= chance)
        {
            CaptureSuccess(building);
        }
        else
        {
            CaptureFailure(building, 1 - chance);
        }
        Control.Instance.IgnoreNextSelect = false;
        Control.Instance.DeselectAll();
        mAnimating = true;
    }

    /// <summary>
    /// Every other player's units in the building are removed and counted as killed before
    /// ownership switches to CurrentPlayer.
    /// </summary>
    private void CaptureSuccess(Building building)
    {
        Sounds.PlaySound("CaptureSuccess");

        // switch ownership
        int killed = 0;
        for (int player = 0; player < building.StoredUnits.Length; player++)
        {
            if (player == CurrentPlayer)
            {
                continue;
            }
            killed += building.StoredUnits[player];
            building.StoredUnits[player] = 0;
        }
        building.Owner = CurrentPlayer;

        // animation
        building.CaptureSuccess(CurrentPlayer, killed);

        UpdateCapturedLadders();
    }

    /// <summary>
    /// Loses a rounded share of the units that stay, clamped to what is there, e.g. ratio 0.7 and
    /// 10 units kill 7. Ownership becomes CurrentPlayer + 1, so after player 0 fails the building
    /// belongs to player 1.
    /// </summary>
    private void CaptureFailure(Building building, float lostUnitsRatio)
    {
        Sounds.PlaySound("CaptureFailure");

        // units killed
        int usedUnits = building.StoredUnits[CurrentPlayer] - building.OutputTransferDelta[CurrentPlayer];
        int killedUnits = Mathf.RoundToInt(lostUnitsRatio * usedUnits);
        killedUnits = Mathf.Clamp(killedUnits, 0, usedUnits);
        building.StoredUnits[CurrentPlayer] -= killedUnits;

        // switch ownership
        building.Owner = CurrentPlayer + 1;

        // animation
        building.CaptureFailure(CurrentPlayer, killedUnits);

        UpdateCapturedLadders();
    }

    /// <summary>
    /// Victory is checked only here, after a capture animation finishes.
    /// </summary>
    public void AnimationEnded()
    {
        mAnimating = false;

        if (CapturedLadders >= NeededChains)
        {
            ChangeState(eState.VICTORY);
        }
    }

    // builds captured ladders from buildings
    public void UpdateCapturedLadders()
    {
        mCapturedLadders = 0;
        for (int i = 0; i < Building.Chains.GetLength(0); i++)
        {
            if (!CapturableChains[i])
            {
                // cannot capture by this chain
                continue;
            }

            // for each attribute from the last to the first
            bool found = false;
            for (int j = Building.Chains.GetLength(1) - 1; (!found && (j >= 0)); j--)
            {
                // we cannot use zero
                if (Building.Chains[i, j] == BuildingType.INVALID)
                {
                    continue;
                }

                // find a building with this attribute
                foreach (Transform building_transf in Buildings.transform)
                {
                    Building building = building_transf.GetComponent<Building>();
                    if (building.Type == Building.Chains[i, j])
                    {
                        // increment ladder count
                        if (building.Owner == 0)
                        {
                            mCapturedLadders++;
                        }

                        found = true;
                        break;
                    }
                }
            }

        }
    }

    /// <summary>
    /// Clamps only at MaxSuspicion; negative amounts are added as given.
    /// </summary>
    public void IncreaseSuspicion(float amount)
    {
        if (amount == 0)
        {
            return;
        }
        mSuspicion += amount;
        if (mSuspicion > MaxSuspicion)
        {
            mSuspicion = MaxSuspicion;
        }
    }

    /// <summary>
    /// Has the same upper clamp and no lower bound.
    /// </summary>
    public void SetSuspicion(float value)
    {
        mSuspicion = value;
        if (mSuspicion > MaxSuspicion)
        {
            mSuspicion = MaxSuspicion;
        }
    }

    /// <summary>
    /// Looked up through the GUI on every access.
    /// </summary>
    private SuspicionBar SuspicionMeter
    {
        get
        {
            return GUI.GetComponent<GameGUI>().SuspicionMeter.GetComponent<SuspicionBar>();
        }
    }

    /// <summary>
    /// Does nothing at the cap. Otherwise, a turn with no player cows sent to foreign buildings
    /// decays suspicion, and any such cows raise it.
    /// </summary>
    private void IncreaseSuspicionOfMovement(int numCows)
    {
        if (Suspicion >= MaxSuspicion)
        {
            return;
        }

        if (numCows == 0)
        {
            SetSuspicion(SuspicionDecayRatio * Suspicion);
        }
        else
        {
            IncreaseSuspicion(SuspicionMovementRatio * numCows);
        }

        SuspicionMeter.AnimateSuspicion();
    }

    /// <summary>
    /// Three steps, each waiting frame by frame until the meter stops animating: bonus reduction,
    /// presence increase, then OnSuspicionUpdated.
    /// </summary>
    private IEnumerator UpdateSuspicion()
    {
        SuspicionBar bar = SuspicionMeter;

        while (bar.Working)
        {
            yield return 0;
        }
        DecreaseSuspicionFromBonus();
        bar.AnimateSuspicion();

        while (bar.Working)
        {
            yield return 0;
        }
        IncreaseSuspicionOfPresence();
        bar.AnimateSuspicion();

        while (bar.Working)
        {
            yield return 0;
        }
        OnSuspicionUpdated();
    }

    /// <summary>
    /// Each building's reduction for player 0 multiplies the running value in turn. Example: 0.1
    /// then 0.2 turn 50 into 45, then 36.
    /// </summary>
    private void DecreaseSuspicionFromBonus()
    {
        if (Suspicion >= MaxSuspicion)
        {
            return;
        }

        foreach (Transform building_transf in Buildings.transform)
        {
            Building building = building_transf.GetComponent<Building>();

            float total = building.BonusSuspicionReduction(0);
            
            SetSuspicion((1 - total) * Suspicion);
        }
    }

    /// <summary>
    /// Player 0's units in each building it doesn't own add a squared amount, so presence grows
    /// quadratically. With ratio 4, 3 cows add 9 and 6 cows add 36, each capped at MaxSuspicion.
    /// </summary>
    private void IncreaseSuspicionOfPresence()
    {
        if (Suspicion >= MaxSuspicion)
        {
            return;
        }

        foreach (Transform building_transf in Buildings.transform)
        {
            Building building = building_transf.GetComponent<Building>();
            if (building.Owner == 0)
            {
                continue;
            }

            float amount = 0.25f * SuspicionPresenceRatio * building.StoredUnits[0];
            IncreaseSuspicion(amount * amount);
        }
    }

    private void PunishPlayerForSuspicion()
    {
        // The state is UPDATING_SUSPICION, so this makes CurrentPlayer read 0 inside
        // CaptureFailure.
        mCurrentPlayer = 0;

        // calculate if there are any player-owned buildings to take
        // other than cowhouses. if there are none, don't take any
        int buildingsPlayerOwns = 0;
        int cowhousesPlayerOwns = 0;
        foreach (Transform building_transf in Buildings.transform)
        {
            Building building = building_transf.GetComponent<Building>();
            if (building.Owner != mCurrentPlayer)
            {
                continue;
            }
            buildingsPlayerOwns++;
            if (building.Type == BuildingType.COWHOUSE)
            {
                cowhousesPlayerOwns++;
            }
        }

        // if there are only cowhouses
        if (buildingsPlayerOwns == cowhousesPlayerOwns)
        {
            ChangeState(eState.SPECIAL_ABILITIES);
            return;
        }

        // take a random building that isn't a cowhouse
        int deadman = 0;
        // At least one matching building exists because of the count above, so the loop ends. The
        // counter only logs an error and does not stop the search.
        while (true)
        {
            int target = UnityEngine.Random.Range(0, Buildings.transform.childCount);
            if (target >= Buildings.transform.childCount)
            {
                continue;
            }
            Building building = Buildings.transform.GetChild(target).GetComponent<Building>();
            if ((building.Owner == mCurrentPlayer) && (building.Type != BuildingType.COWHOUSE))
            {
                PanCamera(building.transform);
                // A ratio of 1 removes all of the player's staying units there and gives the
                // building to player 1.
                CaptureFailure(building, 1);
                break;
            }

            if (++deadman == 100000)
            {
                Debug.LogError("overflow");
            }
        }
    }

    // paths
    public bool ExistsPath(GameObject sourceBuilding, GameObject targetBuilding)
    {
        Pair<GameObject, GameObject> key1 = new Pair<GameObject, GameObject>(sourceBuilding, targetBuilding);
        Pair<GameObject, GameObject> key2 = new Pair<GameObject, GameObject>(targetBuilding, sourceBuilding);
        return (mPaths.ContainsKey(key1) || mPaths.ContainsKey(key2));
    }

    /// <summary>
    /// Copies the nodes, reversed when the path was authored the other way, e.g. [a, b, c] becomes
    /// [c, b, a]. Returns null when no path links the buildings.
    /// </summary>
    private Vector3[] GetPath(GameObject sourceBuilding, GameObject targetBuilding)
    {
        // create both keys
        Pair<GameObject, GameObject> key1 = new Pair<GameObject, GameObject>(sourceBuilding, targetBuilding);
        Pair<GameObject, GameObject> key2 = new Pair<GameObject, GameObject>(targetBuilding, sourceBuilding);

        // try going normal way
        if (mPaths.ContainsKey(key1))
        {
            iTweenPath path = mPaths[key1].GetComponent<iTweenPath>();
            Vector3[] r = new Vector3[path.nodeCount];
            int i = 0;
            foreach (Vector3 p in path.nodes)
            {
                r[i++] = p;
            }
            return r;
        }

        // try going reverse way
        if (mPaths.ContainsKey(key2))
        {
            iTweenPath path = mPaths[key2].GetComponent<iTweenPath>();

            // create a bit backwards path
            Vector3[] r = new Vector3[path.nodeCount];
            int i = r.Length - 1;
            foreach (Vector3 p in path.nodes)
            {
                r[i--] = p;
            }

            // use it
            return r;
        }

        // this should be imposible anyway :D
        return null;
    }

    /// <summary>
    /// Uses mCurrentPlayer as its loop counter, so CurrentPlayer inside TransferUnits selects that
    /// player's prefab. Every building's ProcessTransfer runs once per player. Only player 0's
    /// units sent to buildings that player doesn't own feed the movement suspicion.
    /// </summary>
    public void ProcessTransfers()
    {
        int totalPlayerTransfer = 0;

        for (mCurrentPlayer = 0; mCurrentPlayer < PlayerCount; mCurrentPlayer++)
        {
            foreach (KeyValuePair<Pair<GameObject, GameObject>, int> pair in mTransfers[CurrentPlayer])
            {
                bool enemy = (pair.Key.second.GetComponent<Building>().Owner != mCurrentPlayer);
                if ((mCurrentPlayer == 0) && enemy)
                {
                    totalPlayerTransfer += pair.Value;
                }
                TransferUnits(pair.Key.first, pair.Key.second, pair.Value);
            }

            foreach (Transform building_transf in Buildings.transform)
            {
                building_transf.GetComponent<Building>().ProcessTransfer();
            }
        }

        // Queues are cleared once all of them have been processed.
        ResetTransfers();
        IncreaseSuspicionOfMovement(totalPlayerTransfer);

        // if all are only stored, next turn
        if (mUnitsOnTheWay == 0)
        {
            OnAllTransfersFinished();
        }
        else
        {
            // ChangeState stops this sound when the state leaves TRANSFERRING.
            Sounds.PlaySound("Transfer");
        }
    }

    /// <summary>
    /// Each unit spawns hidden at the source door and is shown when its tween starts. Units leave
    /// one delay apart, and each player is shifted by half a delay, e.g. player 1's third unit
    /// waits 2.5 delays.
    /// </summary>
    private void TransferUnits(GameObject building1, GameObject building2, int numCows)
    {
        for (int n = 0; n < numCows; n++)
        {
            Transform spawnpoint = building1.GetComponent<Building>().Door;
            GameObject obj = (GameObject)Instantiate(UnitPrefabs[CurrentPlayer], spawnpoint.position, spawnpoint.rotation);

            Cow cow = obj.GetComponent<Cow>();
            cow.Hide();
            cow.HomeBuilding = building2;

            Hashtable args = new Hashtable();
            args.Add("path", GetPath(building1, building2));
            args.Add("speed", Cow.MOVEMENT_SPEED);
            args.Add("easetype", iTween.EaseType.linear);
            args.Add("orienttopath", true);
            args.Add("delay", n * Cow.DELAY_BETWEEN_COWS + CurrentPlayer * 0.5f * Cow.DELAY_BETWEEN_COWS);
            args.Add("onstart", "Show");
            args.Add("onstarttarget", obj);
            args.Add("oncomplete", "OnUnitCompletedPath");
            args.Add("oncompletetarget", gameObject);
            args.Add("oncompleteparams", obj);
            iTween.MoveTo(obj.gameObject, args);

            mUnitsOnTheWay++;
        }
    }

    /// <summary>
    /// Second leg: from the end of the path to the target building's door.
    /// </summary>
    private void OnUnitCompletedPath(System.Object args)
    {
        GameObject cow = (GameObject)args;
        Hashtable anim = new Hashtable();
        anim.Add("position", cow.GetComponent<Cow>().HomeBuilding.GetComponent<Building>().Door);
        anim.Add("speed", Cow.MOVEMENT_SPEED);
        anim.Add("easetype", iTween.EaseType.linear);
        anim.Add("orienttopath", true);
        anim.Add("oncomplete", "OnUnitEnteredBuilding");
        anim.Add("oncompletetarget", gameObject);
        anim.Add("oncompleteparams", cow);
        iTween.MoveTo(cow.gameObject, anim);
    }

    /// <summary>
    /// The last unit to arrive finishes the transfer phase.
    /// </summary>
    private void OnUnitEnteredBuilding(System.Object args)
    {
        GameObject cow = (GameObject)args;
        Destroy(cow);
        mUnitsOnTheWay--;
        if (mUnitsOnTheWay == 0)
        {
            OnAllTransfersFinished();
        }
    }

    /// <summary>
    /// Victory reuses the same panel with different text.
    /// </summary>
    public void GameOver()
    {
        GameGUI gui_comp = GUI.GetComponent<GameGUI>();
        GameObject go = gui_comp.GameOver;
        go.transform.FindChild("Text").guiText.text = "GAME OVER DAISY";
        go.SetActiveRecursively(true);
    }

    public void GameVictory()
    {
        GameGUI gui_comp = GUI.GetComponent<GameGUI>();
        GameObject go = gui_comp.GameOver;
        go.transform.FindChild("Text").guiText.text = "MOO TAKE OVER THE WORLD";
        go.SetActiveRecursively(true);
    }
}
