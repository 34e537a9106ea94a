using UnityEngine;

public class Control : MonoBehaviour
{
    public GameObject SelectionCamera;
    public GameObject BuildingOverlay;

    private GameObject mSelectedBuilding = null;                // The currently selected building
    private GameObject mSelectedBuildingOverlay;                // The overlay associated with it
    private GameObject mHoveredBuildingOverlay;                 // The overlay for the hovered building.

    static private Control sInstance = null;
    public bool IgnoreNextSelect = false;


    public Control()
    {
    }

    static public Control Instance
    {
        get
        {
            if (sInstance == null)
            {
                // Looked up lazily on first access and cached; assumes exactly one Control exists
                // in the scene.
                sInstance = (Control)FindObjectOfType(typeof(Control));

                Logger.Assert(sInstance != null);
            }

            return sInstance;
        }
    }

    /// <summary>
    /// Get the currently selected building.
    /// </summary>
    public GameObject SelectedBuilding
    {
        get
        {
            return mSelectedBuilding;
        }
    }

    // Use this for initialization
    void Start()
    {
        // Cleared every frame in Update, so a flag set during one frame only suppresses selection
        // calls made in that same frame.
        IgnoreNextSelect = false;

        mSelectedBuildingOverlay = BuildingOverlay;
        // The serialized BuildingOverlay is used as the selection overlay, and a clone of it
        // serves as the hover overlay, so both can be shown at once.
        mHoveredBuildingOverlay = (GameObject)Instantiate(mSelectedBuildingOverlay);
        mHoveredBuildingOverlay.transform.parent = transform;
        mHoveredBuildingOverlay.GetComponent<BuildingOverlay>().Selected = false;
        // Runs after the hover clone exists and while IgnoreNextSelect is false, otherwise it
        // would return early and leave the selection overlay visible.
        DeselectAll();
        mHoveredBuildingOverlay.SetActiveRecursively(false);
    }

    void Update()
    {
        IgnoreNextSelect = false;
    }


    /// <summary>
    /// Selects a building.
    /// </summary>
    /// <param name="toSelect">Building to select.</param>
    public void SelectBuilding(GameObject toSelect)
    {
        // Both this and DeselectAll honour the flag, so a click that set it cannot also change the
        // selection in the same frame.
        if (IgnoreNextSelect) return;

        if (!GameController.Instance.CanPlay())
            return;

        if (mSelectedBuilding)
        {
            // Deselect currently selected building
            mSelectedBuilding.GetComponent<Building>().Deselect();
        }

        mSelectedBuilding = toSelect;
        // The previous building is deselected before mSelectedBuilding is overwritten, so at most
        // one building is in the selected state.
        mSelectedBuilding.GetComponent<Building>().Select();

        // Update selection camera
        SelectionCamera.GetComponent<SelectionCamera>().Target = mSelectedBuilding.transform;
        SelectionCamera.active = true;

        // Set selected building overlay
        mSelectedBuilding.GetComponent<Building>().MainMesh.layer
            = LayerMask.NameToLayer("SelectedBuilding");
        mSelectedBuildingOverlay.GetComponent<BuildingOverlay>().Building = mSelectedBuilding;
        mSelectedBuildingOverlay.SetActiveRecursively(true);
        // Hides the hover overlay, so a newly selected building is not drawn with both overlays.
        BuildingUnhovered(toSelect);
    }


    /// <summary>
    /// Deselects all buildings.
    /// </summary>
    public void DeselectAll()
    {
        if (IgnoreNextSelect) return;

        SelectionCamera.active = false;
        mSelectedBuildingOverlay.SetActiveRecursively(false);

        if (mSelectedBuilding)
        {
            mSelectedBuilding.GetComponent<Building>().Deselect();
            mSelectedBuilding = null;
        }
    }


    /// <summary>
    /// Let the Control know that a buildings was hovered.
    /// </summary>
    /// <param name="building">Hovered building.</param>
    public void BuildingHovered(GameObject building)
    {
        mHoveredBuildingOverlay.GetComponent<BuildingOverlay>().Building = building;
        mHoveredBuildingOverlay.SetActiveRecursively(true);
    }


    /// <summary>
    /// Let the Control know that no building is beeing hovered anymore.
    /// </summary>
    /// <param name="building">The Building that was hovered before.</param>
    public void BuildingUnhovered(GameObject building)
    {
        // The argument is ignored; there is a single hover overlay, so any unhover hides it.
        mHoveredBuildingOverlay.SetActiveRecursively(false);
    }


    /// <summary>
    /// Let the currently selected building plan a transfer +1 to a target
    /// building.
    /// </summary>
    /// <param name="targetBuilding">Building to transfer to.</param>
    public void IncreaseTransferTo(GameObject targetBuilding)
    {
        if (!GameController.Instance.CanPlay())
            return;

        // Clicks on a target with nothing selected plan no transfer.
        if (!mSelectedBuilding)
            return;

        // Each call plans exactly one unit; repeated clicks add up.
        if (GameController.Instance.CanPrepareTransfer(mSelectedBuilding, targetBuilding, 1))
            GameController.Instance.PrepareTransfer(
                    mSelectedBuilding, targetBuilding, 1);
    }

}
