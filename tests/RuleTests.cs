/*
 * Each test loads the example level, sets owners, unit counts and bonuses straight on Building and
 * GameController fields, and then either calls a single rule method or plays a whole turn through
 * EndTurn. The result is compared with numbers worked out by hand in the InlineData comments. In
 * every unit array, slot 0 holds the player's cows and slot 1 the enemy's people. Random.seed is
 * fixed before any capture roll or punishment so outcomes repeat, and tests that depend on the
 * random choice loop over several seeds. Count and the door check read spawned objects from
 * Engine.Objects to see what a rule created.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on, played on the example level: expected numbers are worked out by hand
/// from the formulas in src/.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// The six buildings in the index order the enemy's distance matrix uses, as listed in
    /// EnemyHopDistancesAreTheShortest.
    /// </summary>
    private static readonly string[] Names = { "Cowhouse", "Farmhouse", "School", "Barracks", "Church", "Cathedral" };

    private static GameController GC
    {
        get { return GameController.Instance; }
    }

    /// <summary>Gives a building an owner and the units of each player it holds.</summary>
    private static Building Set(string name, int owner, int cows, int people)
    {
        Building building = Play.Building(name);
        building.Owner = owner;
        // Replaces the whole array, so both counts are set at once and anything the level gave the
        // building before is discarded.
        building.StoredUnits = new int[] { cows, people };
        return building;
    }

    /// <summary>Ends the player's turn and lets the frames run until the player's turn is back.</summary>
    private static void EndTurn()
    {
        GC.EndPlayerTurn();
        // Runs at most 300 steps of 0.1 s, which is 30 s of game time, so a turn that never
        // returns fails the assertion below instead of hanging.
        for (int step = 0; step < 300 && GC.GetState() != GameController.eState.PLAYER_TURN; step++)
        {
            Engine.Run(0.1f);
        }
        Assert.Equal(GameController.eState.PLAYER_TURN, GC.GetState());
    }

    private static int Count(string name)
    {
        int count = 0;
        // Matches exact names, so "Human(Clone)" and "FlyingHuman(Clone)" are counted separately.
        foreach (GameObject go in Engine.Objects)
        {
            if (go.name == name)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// The chance is (committed cows / defenders - 0.5) * (1 - difficulty) + bonus, clamped to
    /// 0..1. From the rows, the defenders are 2 for the farmhouse, 3 for the school and 4 for the
    /// barracks and cathedral. For the school: (3/3 - 0.5) * 0.75 = 0.375, and adding 0.1 gives
    /// 0.475.
    /// </summary>
    [Theory]
    [InlineData("Farmhouse", 3, 0, 0f, 0.9f)]   // (3/2 - 0.5) * (1 - 0.1)
    [InlineData("School", 3, 0, 0.1f, 0.475f)]  // (3/3 - 0.5) * (1 - 0.25) + 0.1
    [InlineData("Cathedral", 6, 2, 0f, 0.35f)]  // planned out not counted: (4/4 - 0.5) * (1 - 0.3)
    [InlineData("Barracks", 1, 0, 0f, 0f)]      // (1/4 - 0.5) * 0.6 < 0, clamped
    [InlineData("Farmhouse", 10, 0, 0f, 1f)]    // (10/2 - 0.5) * 0.9 > 1, clamped
    public void CaptureChanceWeighsCowsAgainstDefendersAndDifficulty(string name, int cows, int plannedOut,
                                                                     float bonus, float expected)
    {
        Play.Start();
        Building building = Play.Building(name);
        building.StoredUnits[0] = cows;
        // Planned outgoing cows are taken away before dividing, so 6 cows with 2 planned out count
        // as 4.
        building.OutputTransferDelta[0] = plannedOut;
        GC.BonusCaptureChance[0] = bonus;

        Assert.Equal(expected, GC.GetCaptureChance(building.gameObject), 4);
    }

    [Fact]
    public void CapturabilityNamesWhatIsMissing()
    {
        Play.Start();
        Building church = Play.Building("Church");
        Building cathedral = Play.Building("Cathedral");
        // Lowers the chain requirements so that small counts can pass or fail them.
        church.CowsNeeded = 3;
        cathedral.CowsNeeded = 5;
        cathedral.StoredUnits[0] = 6;

        // The player's own building and a building whose earlier chain link is still the enemy's
        // each give their own message.
        Assert.Equal("Already taken.", GC.DetectCapturability(Play.Building("Cowhouse").gameObject));
        Assert.Equal("Capture church first!", GC.DetectCapturability(cathedral.gameObject));

        Set("Church", 0, 2, 0);
        // Owning the church is not enough: it must hold CowsNeeded cows, and the message names the
        // building and the number.
        Assert.Equal("CHURCH\nneeds 3 cows!", GC.DetectCapturability(cathedral.gameObject));

        church.StoredUnits[0] = 3;
        // An empty result means nothing blocks the capture.
        Assert.Equal("", GC.DetectCapturability(cathedral.gameObject));

        cathedral.OutputTransferDelta[0] = 2;
        // Two cows planned out of the cathedral leave 4 of its 6, below the 5 it needs.
        Assert.Equal("Not enough cows!", GC.DetectCapturability(cathedral.gameObject));

        // a building outside any chain depends on no other
        Play.Building("Farmhouse").StoredUnits[0] = 2;
        Assert.Equal("", GC.DetectCapturability(Play.Building("Farmhouse").gameObject));
    }

    [Fact]
    public void CaptureSuccessTakesTheBuildingKillsDefendersAndCountsTheChain()
    {
        Play.Start();
        // The seed is fixed before Capture so its roll repeats, even though a chance of 1 cannot
        // fail.
        UnityEngine.Random.seed = 1;
        Building school = Set("School", 1, 10, 3); // (10/3 - 0.5) * 0.75 > 1: chance 1

        GC.Capture(school.gameObject);

        Assert.Equal(0, school.Owner);
        Assert.Equal(new int[] { 10, 0 }, school.StoredUnits);
        // Each of the 3 defenders is killed as a FlyingHuman clone, no cow is lost, and the school
        // counts as one captured chain.
        Assert.Equal(3, Count("FlyingHuman(Clone)"));
        Assert.Equal(0, Count("FlyingCow(Clone)"));
        Assert.Equal(1, GC.CapturedLadders);

        // the shake lasts 1 s; play is blocked until it ends, then the building is selected
        Assert.True(GC.Animating);
        // Animating is still true at 0.9 s and false after 1.1 s.
        Engine.Run(0.9f);
        Assert.True(GC.Animating);
        Engine.Run(0.2f);
        Assert.False(GC.Animating);
        Assert.True(Control.Instance.SelectedBuilding == school.gameObject);
    }

    [Fact]
    public void CaptureFailureKillsTheCommittedCowsOnly()
    {
        Play.Start();
        UnityEngine.Random.seed = 1;
        Building barracks = Set("Barracks", 1, 3, 4);
        // One cow planned out leaves 2 committed, and 2/4 - 0.5 = 0 gives a chance of 0, so the
        // capture must fail.
        barracks.OutputTransferDelta[0] = 1; // 2 committed: (2/4 - 0.5) * 0.6 = 0: chance 0

        GC.Capture(barracks.gameObject);

        // the share killed is the failure chance 1 of the 2 committed cows
        Assert.Equal(1, barracks.Owner);
        // Both committed cows die as FlyingCow clones: 3 - 2 leaves the 1 planned cow, and the 4
        // people are untouched.
        Assert.Equal(new int[] { 1, 4 }, barracks.StoredUnits);
        Assert.Equal(2, Count("FlyingCow(Clone)"));
    }

    /// <summary>
    /// Generation is round((units + 2) / 3) * (1 + strength bonus), with at least 1 when there are
    /// any units. The player generates only in a cowhouse and the enemy only in barracks, and only
    /// for the building's owner. For example, 5 cows give 7/3 = 2.33, which rounds to 2.
    /// </summary>
    [Theory]
    [InlineData("Cowhouse", 0, 6, 0f, 0, 3)]      // (6+2)/3 = 2.67 rounds to 3
    [InlineData("Cowhouse", 0, 5, 0f, 0, 2)]      // (5+2)/3 = 2.33 rounds to 2
    [InlineData("Cowhouse", 0, 4, 0.5f, 0, 3)]    // (4+2)/3 * 1.5 = 3
    [InlineData("Cowhouse", 0, 1, -0.9f, 0, 1)]   // 1 * 0.1 rounds to 0, at least 1
    [InlineData("Cowhouse", 0, 0, 0f, 0, 0)]      // empty
    [InlineData("Farmhouse", 0, 6, 0f, 0, 0)]     // player 0 only in a cowhouse
    [InlineData("Barracks", 1, 4, 0f, 1, 2)]      // the enemy in barracks: (4+2)/3 = 2
    [InlineData("Cowhouse", 1, 6, 0f, 1, 0)]      // the enemy not in a cowhouse
    [InlineData("Barracks", 1, 4, 0f, 0, 0)]      // not the owner
    public void GenerationGroupsUnitsInThreesForTheRightBuilding(string name, int owner, int units,
                                                                 float strengthBonus, int player, int expected)
    {
        Play.Start();
        // Both counts are cleared first, and only the owner's slot is filled.
        Building building = Set(name, owner, 0, 0);
        building.StoredUnits[owner] = units;
        GC.BonusStrength[player] = strengthBonus;

        Assert.Equal(expected, building.BonusGeneration(player));
    }

    /// <summary>
    /// The farmhouse gives capacity 1.5 * cows * (1 + strength), rounded. The barracks gives
    /// capture chance 0.01 * cows * (1 + strength) * level. The church and cathedral give a
    /// suspicion reduction of 0.05 + 0.04 * cows * level, with level 2 for the cathedral. The
    /// school gives strength 0.05 * cows * level, and the cowhouse gives nothing.
    /// </summary>
    [Theory]
    [InlineData("Farmhouse", 3, 0.2f, 5, 0, 0, 0)]      // 1.5 * 3 * 1.2 = 5.4 rounds to 5
    [InlineData("Barracks", 10, 0.5f, 0, 0.15, 0, 0)]   // chance 0.01 * 10 * 1.5 * level 1
    [InlineData("Church", 0, 0f, 0, 0, 0.05, 0)]        // flat 0.05 even when empty
    [InlineData("Church", 3, 0f, 0, 0, 0.17, 0)]        // 0.05 + 0.04 * 3 * level 1
    [InlineData("Cathedral", 3, 0f, 0, 0, 0.29, 0)]     // 0.05 + 0.04 * 3 * level 2
    [InlineData("School", 4, 0f, 0, 0, 0, 0.2)]         // strength 0.05 * 4 * level 1
    [InlineData("Cowhouse", 6, 0f, 0, 0, 0, 0)]
    public void EachTypeGivesOnlyItsOwnBonusToItsOwner(string name, int cows, float strengthBonus, int capacity,
                                                       double captureChance, double suspicion, double strength)
    {
        Play.Start();
        Building building = Set(name, 0, cows, 0);
        GC.BonusStrength[0] = strengthBonus;
        // The enemy's strength is cleared so that only the player's own bonus can affect the
        // player-0 figures.
        GC.BonusStrength[1] = 0;

        Assert.Equal(capacity, building.BonusCapacity(0));
        Assert.Equal(captureChance, building.BonusCaptureChance(0), 4);
        Assert.Equal(suspicion, building.BonusSuspicionReduction(0), 4);
        Assert.Equal(strength, building.BonusStrength(0), 4);
        // Capacity adds this building's capacity bonus for its owner to BaseCapacity.
        Assert.Equal(building.BaseCapacity + capacity, building.Capacity);

        // A building owned by the player gives the enemy nothing, whatever it holds.
        Assert.Equal(0, building.BonusCapacity(1));
        Assert.Equal(0, building.BonusCaptureChance(1));
        Assert.Equal(0, building.BonusSuspicionReduction(1));
        Assert.Equal(0, building.BonusStrength(1));
    }

    /// <summary>
    /// New cows go into the cowhouse, but the player's total cows may not exceed the summed
    /// capacity of the player's buildings. With 6 cows and 3 in the enemy's farmhouse, 6 + 3 = 9
    /// grows by 3 to 12, which is cut to 10, so the cowhouse ends with 7.
    /// </summary>
    [Theory]
    [InlineData(6, 1, 0, 9)]    // 6 + round(8/3)
    [InlineData(9, 1, 0, 10)]   // 9 + round(11/3) = 13 is cut to the cowhouse's capacity 10
    [InlineData(6, 1, 3, 7)]    // cows in the enemy's farmhouse count: 9 + 3 is cut to 10
    [InlineData(9, 0, 4, 13)]   // your farmhouse with 4 cows: capacity 10 + 5 + 6 = 21
    [InlineData(0, 1, 0, 1)]    // no cows at all: the handicap gives 1
    public void UnitsAreGeneratedAtTheEndOfTheTurnUpToTheCapacity(int cows, int farmhouseOwner, int farmhouseCows,
                                                                 int expected)
    {
        Play.Start();
        Set("Cowhouse", 0, cows, 0);
        // An enemy farmhouse gets 2 defenders, and one owned by the player gets none.
        Set("Farmhouse", farmhouseOwner, farmhouseCows, farmhouseOwner == 1 ? 2 : 0);

        EndTurn();

        Assert.Equal(expected, Play.Building("Cowhouse").StoredUnits[0]);
        // The farmhouse's cows are unchanged, because only the cowhouse generates.
        Assert.Equal(farmhouseCows, Play.Building("Farmhouse").StoredUnits[0]);
    }

    /// <summary>
    /// Suspicion after a turn is start * 0.7, plus 2 per cow moved into an enemy building, plus
    /// (0.25 * 4 * cows in enemy buildings)^2. An owned church then multiplies it by 1 - 0.05 -
    /// 0.04 * cows. For the last row: 10 * 0.7 = 7, and 7 * 0.87 = 6.09.
    /// </summary>
    [Theory]
    [InlineData(0f, 1, 0, 3, -1, 15f)]    // 3 cows sent into the enemy's farmhouse: 2 * 3, then (0.25 * 4 * 3)^2
    [InlineData(10f, 0, 0, 3, -1, 7f)]    // sent into your own farmhouse: no movement, 10 * 0.7
    [InlineData(10f, 1, 0, 0, -1, 7f)]    // nothing sent: 10 * 0.7
    [InlineData(0f, 1, 2, 0, -1, 4f)]     // 2 cows staying in the enemy's farmhouse: (0.25 * 4 * 2)^2
    [InlineData(10f, 1, 0, 0, 2, 6.09f)]  // your church with 2 cows: 10 * 0.7 * (1 - 0.05 - 0.04 * 2)
    public void SuspicionFollowsMovementDecayChurchAndPresence(float start, int farmhouseOwner, int farmhouseCows,
                                                               int sent, int churchCows, float expected)
    {
        Play.Start();
        Set("Farmhouse", farmhouseOwner, farmhouseCows, farmhouseOwner == 1 ? 2 : 0);
        // A value of -1 leaves the church with the enemy, so it gives no reduction.
        if (churchCows >= 0)
        {
            Set("Church", 0, churchCows, 0);
        }
        GC.SetSuspicion(start);
        if (sent > 0)
        {
            // The cows are planned from the cowhouse, and they move during the transfer that
            // EndTurn runs.
            GC.PrepareTransfer(Play.Building("Cowhouse").gameObject, Play.Building("Farmhouse").gameObject, sent);
        }

        EndTurn();

        Assert.Equal(expected, GC.Suspicion, 3);
    }

    [Fact]
    public void SuspicionAtMaximumHalvesAndTakesARandomNonCowhouseBuilding()
    {
        bool farmhouseTaken = false;
        bool schoolTaken = false;
        // The building taken back is chosen at random, so eight seeds are tried and both outcomes
        // must appear at least once.
        for (int seed = 1; seed <= 8; seed++)
        {
            Play.Start();
            UnityEngine.Random.seed = seed;
            Building farmhouse = Set("Farmhouse", 0, 2, 0);
            Building school = Set("School", 0, 2, 0);
            GC.SetSuspicion(GC.MaxSuspicion);
            // Recounts the chains after the school was set directly, so CapturedLadders counts it
            // before the turn.
            GC.UpdateCapturedLadders();

            EndTurn();

            // exactly one of the two is taken back, with every cow in it; the cowhouse never
            Assert.Equal(GC.MaxSuspicion / 2, GC.Suspicion);
            Assert.Equal(0, Play.Building("Cowhouse").Owner);
            Assert.Equal(1, farmhouse.Owner + school.Owner);
            Building taken = farmhouse.Owner == 1 ? farmhouse : school;
            Building kept = farmhouse.Owner == 1 ? school : farmhouse;
            Assert.Equal(0, taken.StoredUnits[0]);
            Assert.Equal(2, kept.StoredUnits[0]);
            // The chain count follows whether the school survived.
            Assert.Equal(school.Owner == 0 ? 1 : 0, GC.CapturedLadders);
            Assert.True(GC.GUI.GetComponent<GameGUI>().Textbox.active);
            farmhouseTaken |= taken == farmhouse;
            schoolTaken |= taken == school;
        }
        Assert.True(farmhouseTaken && schoolTaken);

        // with only the cowhouse nothing is taken
        Play.Start();
        // With only the cowhouse owned, suspicion is still halved, but nothing is taken and no
        // textbox appears.
        GC.SetSuspicion(GC.MaxSuspicion);

        EndTurn();

        Assert.Equal(GC.MaxSuspicion / 2, GC.Suspicion);
        Assert.Equal(0, Play.Building("Cowhouse").Owner);
        // 6 + round(8/3) = 9 cows, so the punishment did not touch the cowhouse.
        Assert.Equal(9, Play.Building("Cowhouse").StoredUnits[0]);
        Assert.False(GC.GUI.GetComponent<GameGUI>().Textbox.active);
    }

    [Theory]
    [InlineData("School", "111", 1)]
    [InlineData("Church", "111", 0)]                     // the cathedral, the last link, is the enemy's
    [InlineData("Church,Cathedral", "111", 1)]
    [InlineData("School,Barracks,Church,Cathedral", "111", 3)]
    [InlineData("School,Barracks", "011", 1)]            // education is not capturable
    public void ChainsCountByTheirLastLink(string owned, string capturable, int expected)
    {
        Play.Start();
        foreach (string name in owned.Split(','))
        {
            // Each listed building goes to the player with one cow.
            Set(name, 0, 1, 0);
        }
        for (int chain = 0; chain < capturable.Length; chain++)
        {
            // Each character switches one chain's capturable flag by its index.
            GC.CapturableChains[chain] = capturable[chain] == '1';
        }

        GC.UpdateCapturedLadders();

        // A chain counts only when its last link is owned and the chain is capturable.
        Assert.Equal(expected, GC.CapturedLadders);
    }

    [Fact]
    public void EnemySendsOnlyPeopleItHasFromItsOwnBuildings()
    {
        // Ten seeds vary the enemy's random moves, and the rules must hold for every one of them.
        for (int seed = 1; seed <= 10; seed++)
        {
            Play.Start();
            UnityEngine.Random.seed = seed;
            Set("Farmhouse", 0, 0, 3); // people in your building stay there
            // The enemy's buildings hold 1, 0 and 9 people, and the school keeps the 3 people the
            // level gives it.
            Set("Barracks", 1, 0, 1);
            Set("Church", 1, 0, 0);
            Set("Cathedral", 1, 0, 9);
            int[] before = new int[Names.Length];
            int total = 0;
            for (int i = 0; i < Names.Length; i++)
            {
                before[i] = Play.Building(Names[i]).StoredUnits[1];
                total += before[i];
            }

            GC.EndPlayerTurn(); // the moves are applied as the people set off

            // People walking between buildings still count toward the enemy's total.
            Assert.Equal(total, GC.GetUnitsCount(1));
            int walking = 0;
            for (int i = 0; i < Names.Length; i++)
            {
                Building building = Play.Building(Names[i]);
                int sent = 0;
                foreach (GameObject go in Engine.Objects)
                {
                    // A Human clone standing at a building's door counts as sent from that
                    // building.
                    if (go.name == "Human(Clone)" && (go.transform.position - building.Door.position).magnitude < 0.01f)
                    {
                        sent++;
                    }
                }
                walking += sent;
                Assert.True(sent <= before[i], Names[i] + " sent " + sent + " of " + before[i]);
                if (building.Owner != 1)
                {
                    Assert.Equal(0, sent);
                    // Buildings the enemy does not own send no one and keep their people.
                    Assert.Equal(before[i], building.StoredUnits[1]);
                }
            }
            // Every walker is matched to one door, and each seed sends at least one.
            Assert.Equal(Count("Human(Clone)"), walking);
            Assert.True(walking > 0);
        }
    }

    [Fact]
    public void PairsAreKeysByValueAndOrder()
    {
        Play.Start();
        GameObject a = Play.Building("Cowhouse").gameObject;
        GameObject b = Play.Building("Farmhouse").gameObject;
        Dictionary<Pair<GameObject, GameObject>, int> map = new Dictionary<Pair<GameObject, GameObject>, int>();

        // Pair keys compare both elements in order, so (a, b) and (b, a) are separate keys and (a,
        // a) is not found.
        map.Add(new Pair<GameObject, GameObject>(a, b), 1);
        map.Add(new Pair<GameObject, GameObject>(b, a), 2);

        Assert.Equal(1, map[new Pair<GameObject, GameObject>(a, b)]);
        Assert.Equal(2, map[new Pair<GameObject, GameObject>(b, a)]);
        Assert.False(map.ContainsKey(new Pair<GameObject, GameObject>(a, a)));
        // the game's paths are stored one way and found both ways
        Assert.True(GC.ExistsPath(b, a));
        // The cowhouse and the church are not linked.
        Assert.False(GC.ExistsPath(a, Play.Building("Church").gameObject));
    }

    [Fact]
    public void EnemyHopDistancesAreTheShortest()
    {
        Play.Start();
        // Ending the turn makes the enemy fill its distance matrix.
        GC.EndPlayerTurn();

        // Reads the private mDistanceMatrix field through reflection, indexed in the order of
        // Names.
        int[,] distance = (int[,])typeof(EnemyAI)
            .GetField("mDistanceMatrix", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(GC.GetComponent<EnemyAI>());

        Assert.Equal(1, distance[4, 5]); // Church-Cathedral
        Assert.Equal(2, distance[1, 5]); // Farmhouse-Cathedral
        Assert.Equal(3, distance[0, 5]); // Cowhouse-Cathedral
        // the ring, in building order: Cowhouse, Farmhouse, School, Barracks, Church, Cathedral
        int[] ring = { 0, 1, 5, 4, 2, 3 };
        for (int i = 0; i < ring.Length; i++)
        {
            for (int j = 0; j < ring.Length; j++)
            {
                int hops = System.Math.Abs(ring[i] - ring[j]);
                // The distance is the shorter way around the ring: for the barracks (4) and the
                // cowhouse (0), the two ways are 4 and 2 hops, so it is 2.
                Assert.Equal(System.Math.Min(hops, ring.Length - hops), distance[i, j]);
            }
        }
    }
}
