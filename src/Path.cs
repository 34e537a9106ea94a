/*
 * Ties a path to its two required buildings and names its iTweenPath from their instance IDs.
 */
using UnityEngine;

public class Path : MonoBehaviour
{
    public GameObject SourceBuilding;
    public GameObject TargetBuilding;

    void Awake()
    {
        Logger.Assert(SourceBuilding
                      && TargetBuilding);

        GetComponent<iTweenPath>().pathName = SourceBuilding.GetInstanceID() + "->" + TargetBuilding.GetInstanceID();
    }
}
