/*
 * Scores each building for the current player and moves that player's units toward higher-scoring
 * neighbors. Work runs the steps in a fixed order. Arrays, neighbor lists and a hop-distance table
 * are built on the first call and kept until Clear drops them. Each call then rebuilds scores from
 * four terms: distance to the player's generating buildings, enemy units present, neighbors the
 * player does not hold, and noise. Buildings the player does not hold are marked invalid, and the
 * rest are rescaled. Owned buildings are then visited in shuffled order and prepare transfers to
 * neighbors that hold fewer units than their share of the local score.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyAI : MonoBehaviour {

    // Constants
    private const float INVALID_SCORE = float.NegativeInfinity;

    private int mCount;
    private Building[] mBuildings;
    private float[] mScore;
    /// <summary>
    /// Hop counts between building indices along neighbor links, with int.MaxValue where no path
    /// was found.
    /// </summary>
    private int[,] mDistanceMatrix;

    /// <summary>
    /// For each building index, the indices of other buildings that GC.ExistsPath reports a path
    /// to.
    /// </summary>
    private int[][] mNeighbors;
    /// <summary>
    /// Scratch flags marking the nodes on the path currently being walked by ComputeDistancesFrom.
    /// </summary>
    private bool[] mVisited;

    /// <summary>
    /// Randomness scales a Random.value in [0,1]. GuessCorrectness scales the pending transfer
    /// counts that are added to the enemy unit estimate.
    /// </summary>
    public float GeneratorDistanceWeight = 1.0f;
    public float EnemyPresenceWeight = 1.0f;
    public float DefenseWeight = 1.0f;
    public float Randomness = 0.5f;
    public float GuessCorrectness = 0.3f;

    private GameController GC
    {
        get
        {
            return GameController.Instance;
        }
    }

    void OnGUI()
    {
        if (mScore == null) return;
    }

    /// <summary>
    /// Run the computation.
    /// </summary>
    public void Work()
    {
        // NullEnemyBuildings runs after every additive term so nothing is added on top of the
        // marker. It also runs before NormalizeScore and MoveUnits, which both skip marked
        // buildings.
        InitArrays();
        ResetScore();
        ComputeGeneratorDistanceScore();
        ComputeEnemyPresenceScore();
        ComputeDefenseScore();
        ComputeRandomScore();
        NullEnemyBuildings();
        NormalizeScore();
        MoveUnits();
    }

    private void ComputeRandomScore()
    {
        for (int first = 0; first < mCount; ++first)
        {
            mScore[first] += Randomness * Random.value;
        }
    }

    private void ComputeDefenseScore()
    {
        
        for(int first = 0; first < mCount; ++first)
        {
            // Counts neighbors not held by the current player, plus one, so a building with two
            // such neighbors scores 3 times DefenseWeight.
            int defScore = 0;
            for (int secondII = 0; secondII < mNeighbors[first].Length; ++secondII)
            {
                int second = mNeighbors[first][secondII];
                if (mBuildings[second].Owner != GC.CurrentPlayer){
                    ++defScore;
                }
            }
            ++defScore;

            mScore[first] += DefenseWeight * defScore;
        }
    }

    private void ComputeEnemyPresenceScore()
    {
        for (int first = 0; first < mCount; ++first)
        {
            Building firstScript = mBuildings[first].GetComponent<Building>();

            int numEnemyUnits = 0;
            for(int player = 0; player < firstScript.StoredUnits.Length; player++)
            {
                if(player != GC.CurrentPlayer)
                {
                    numEnemyUnits += firstScript.StoredUnits[player];
                    // Pending transfers count only partly and are rounded; with GuessCorrectness
                    // 0.3, ten incoming units add 3.
                    numEnemyUnits += (int)Mathf.Round(GuessCorrectness *firstScript.InputTransferDelta[player]);
                    numEnemyUnits -= (int)Mathf.Round(GuessCorrectness *firstScript.OutputTransferDelta[player]);
                }
            }

            mScore[first] += EnemyPresenceWeight * numEnemyUnits;
        }
    }

    private void ComputeGeneratorDistanceScore()
    {
        for (int first = 0; first < mCount; ++first)
        {
            for (int second = 0; second < mCount; ++second)
            {
                if (first == second)
                    continue;

                // Only other buildings held by the current player with nonzero Generation count.
                // Each one subtracts weight times hop distance, so buildings far from generators
                // score lower.
                if (mBuildings[second].GetComponent<Building>().Owner != GC.CurrentPlayer)
                    continue;

                if (mBuildings[second].GetComponent<Building>().Generation == 0)
                    continue;

                mScore[first] -= GeneratorDistanceWeight * mDistanceMatrix[first, second];
            }
        }
    }
    
    private void NullEnemyBuildings()
    {
        for (int i = 0; i < mCount; ++i)
        {
            if (mBuildings[i].GetComponent<Building>().Owner != GC.CurrentPlayer)
                mScore[i] = INVALID_SCORE;
        }
    }

    private void NormalizeScore()
    {
        float minScore = Mathf.Infinity;
        float maxScore = float.NegativeInfinity;

        for (int first = 0; first < mCount; ++first)
        {
            if (mScore[first] == INVALID_SCORE)
                continue;

            if (mScore[first] < minScore)
                minScore = mScore[first];
            if (mScore[first] > maxScore)
                maxScore = mScore[first];
        }
        // goalMax is taken from the maximum before the shift below. For example, valid scores -2
        // and 3 give goalMax 10/3 and a shift of 3, so they become 1 and 6, then about 3.33 and
        // 20.
        float goalMax = 1.0f;
        if(maxScore > float.Epsilon)
            goalMax = 10.0f / maxScore;

        for (int first = 0; first < mCount; ++first)
        {
            if (mScore[first] == INVALID_SCORE)
                continue;

            // If no score is valid, minScore stays infinite and the loop changes nothing.
            if (minScore < 1)
            {
                mScore[first] += 1 - minScore;
            }
            mScore[first] *= goalMax;
        }
    }

    private void MoveUnits()
    {
        for (int iterations = 0; iterations < 1; ++iterations)
        {
            // Each index gets a random key and the list is sorted by it, giving a shuffled
            // visiting order.
            List<KeyValuePair<float, int>> randomIndices = new List<KeyValuePair<float, int>>(mCount);
            for (int i = 0; i < mCount; ++i)
            {
                randomIndices.Add(new KeyValuePair<float, int>(Random.value, i));
            }
            randomIndices.Sort(FloatIntComparison);

            foreach (KeyValuePair<float, int> kvp in randomIndices)
            {
                int current = kvp.Value;
                if (mBuildings[current].GetComponent<Building>().Owner == GC.CurrentPlayer)
                {
                    MoveUnitsFrom(current);
                }
            }
        }
    }

    private void MoveUnitsFrom(int current)
    {
        // Units the building can still send: those stored minus those already scheduled to leave.
        int numUnits = (mBuildings[current].StoredUnits[GC.CurrentPlayer] 
                        - mBuildings[current].OutputTransferDelta[GC.CurrentPlayer]);
        int numTotalUnits = GetNumUnits(current);

        // The totals cover this building and its valid neighbors, using GetNumUnits so that
        // pending transfers count.
        float scoreSum = mScore[current];
        for (int neighborII = 0; neighborII < mNeighbors[current].Length; ++neighborII)
        {
            int neighbor = mNeighbors[current][neighborII];
            if (mScore[neighbor] == INVALID_SCORE)
                continue;
            numTotalUnits += GetNumUnits(neighbor);
            scoreSum += mScore[neighbor];
        }

        if (numUnits == 0 || numTotalUnits == 0 || scoreSum <= float.Epsilon)
            return;

        Logger.Assert(numTotalUnits >= 0);
        Logger.Assert(numUnits >= 0);

        float[] desiredUnits = new float[mNeighbors[current].Length];

        // desiredSum starts with this building's own share, so part of numUnits is treated as
        // staying here.
        float desiredSum = mScore[current] / scoreSum;
        for (int neighborII = 0; neighborII < mNeighbors[current].Length; ++neighborII)
        {
            desiredUnits[neighborII] = 0;
            int neighbor = mNeighbors[current][neighborII];
            if (mScore[neighbor] == INVALID_SCORE)
                continue;
            float relScore = mScore[neighbor] / scoreSum;
            // A neighbor's desire is its score share of all local units minus what it will already
            // have. With scoreSum 20, a neighbor score of 10, 30 total units and 5 already there,
            // it desires 10. A negative desire is clipped to 0.
            desiredUnits[neighborII] = relScore * numTotalUnits
                                    - GetNumUnits(neighbor);
            if (desiredUnits[neighborII] < 0)
                desiredUnits[neighborII] = 0;

            desiredSum += desiredUnits[neighborII];
        }

        Logger.Assert(desiredSum >= 0);
        int numMoved = 0;
        for (int neighborII = 0; neighborII < mNeighbors[current].Length; ++neighborII)
        {

            if (desiredUnits[neighborII] == 0)
                continue;

            int neighbor = mNeighbors[current][neighborII];
            // Each neighbor gets numUnits times its desire over desiredSum, capped at its desire
            // and rounded. The running total is kept from passing numUnits.
            float optimalAmount = numUnits * desiredUnits[neighborII] / desiredSum;
            if (optimalAmount > desiredUnits[neighborII])
                optimalAmount = desiredUnits[neighborII];
            int moveAmount = (int)Mathf.Round(optimalAmount);
            if (numMoved + moveAmount > numUnits)
                moveAmount = numUnits - numMoved;
            numMoved += moveAmount;
            GC.PrepareTransfer(mBuildings[current].gameObject, mBuildings[neighbor].gameObject, moveAmount);
        }
    }

    private static int FloatIntComparison(KeyValuePair<float, int> a, KeyValuePair<float, int> b)
    {
        return a.Key.CompareTo(b.Key);
    }

    private int GetNumUnits(int node)
    {
        int player = GC.CurrentPlayer;
        // Units the current player will have at the node once pending transfers complete.
        return mBuildings[node].StoredUnits[player] 
            + mBuildings[node].InputTransferDelta[player] 
            - mBuildings[node].OutputTransferDelta[player];
    }

    private void ComputeDistances()
    {
        // int.MaxValue is infinity, ie. unreachable.
        for (int first = 0; first < mCount; ++first)
        {
            for (int second = 0; second < mCount; ++second)
                mDistanceMatrix[first, second] = int.MaxValue;
        }

        for (int source = 0; source < mCount; ++source)
        {
            for (int node = 0; node < mCount; ++node)
                mVisited[node] = false;
            ComputeDistancesFrom(source, source, 0);
        }
    }

    private void ComputeDistancesFrom(int from, int current, int currentDistance)
    {
        // Paths are explored depth-first and a node is let go when the walk returns from it, so
        // every path without a loop is tried and the shortest distance is kept.
        if (mVisited[current])
            return;
        mVisited[current] = true;

        // The walk from each source writes both directions of the matrix and keeps the smaller
        // distance.
        if (currentDistance < mDistanceMatrix[from, current])
        {
            mDistanceMatrix[from, current] = currentDistance;
            mDistanceMatrix[current, from] = currentDistance;
        }

        for (int i = 0; i < mNeighbors[current].Length; ++i)
        {
            int neighbor = mNeighbors[current][i];
            ComputeDistancesFrom(from, neighbor, currentDistance + 1);
        }
        // Clearing the flag on return lets other paths through this node be tried.
        mVisited[current] = false;
    }

    private void InitArrays()
    {
        if(mBuildings == null)
        {
            // Building indices follow the child order of GC.Buildings, and both loops below walk
            // that same order.
            mCount = GC.Buildings.transform.childCount;
            mBuildings = new Building[mCount];
            mScore = new float[mCount];
            mVisited = new bool[mCount];
            mDistanceMatrix = new int[mCount, mCount];
            mNeighbors = new int[mCount][];

            int index = 0;
            foreach(Transform t in GC.Buildings.transform)
            {
                mBuildings[index] = t.GetComponent<Building>();
                ++index;
            }

            List<int> neighbors = new List<int>();
            index = 0;
            foreach(Transform t in GC.Buildings.transform)
            {
                mBuildings[index] = t.GetComponent<Building>();

                neighbors.Clear();
                for(int other = 0; other < mCount; ++other)
                {
                    if (other == index)
                        continue;

                    // A building is a neighbor only if GC.ExistsPath reports a path to it. The
                    // list is copied out and reused for each building.
                    if(!GC.ExistsPath(mBuildings[index].gameObject, mBuildings[other].gameObject))
                        continue;

                    neighbors.Add(other);
                }
                mNeighbors[index] = neighbors.ToArray();
                ++index;
            }

            // Distances are computed once here because neighbor lists are fixed until Clear is
            // called.
            ComputeDistances();
        }
    }

    private void ResetScore()
    {
        for(int i = 0; i < mCount; ++i)
        {
            mScore[i] = 0.0f;
        }
    }

    public void Clear()
    {
        // With mBuildings null, the next Work call rebuilds all arrays, neighbors and distances.
        mBuildings = null;
        mScore = null;
        mDistanceMatrix = null;
        mVisited = null;
        mNeighbors = null;
    }
}
