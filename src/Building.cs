/*
 * Models one capturable building: its per-player unit counts, owner, chain membership, the bonuses
 * its units give, its selection visuals and its mouse input. Moves are planned through
 * CanTransfer, PlanIncomingUnits and PlanOutcomingUnits, which add to per-player delta arrays;
 * ProcessTransfer later applies those deltas to StoredUnits. Chain, ChainLevel and the Bonus
 * methods all read the static Chains table, and every bonus scales with StrengthForPlayer. A
 * capture starts a shake, smoke and flying-unit animation, and its iTween completion calls
 * OnCaptureEnded, which reports back to GameController.
 */
using UnityEngine;
using System.Collections;

public class Building : MonoBehaviour
{
  public int CowsNeeded;

  public GameObject MainMesh;
  public Transform NumberSpawnpoint;
  public Transform SmokeSpawnpoint;
  public Transform FlagSpawnpoint;
  public Transform Door;

  public GameObject DeltaNumber;
  public GameObject SmokePrefab;

  /// <summary>
  /// Slot in each renderer's materials array that SetMaterial swaps and that Start reads as the
  /// normal material.
  /// </summary>
  public int MaterialIndex;
  public Material MaterialSelected;

  public float BaseStrength = 1f;

  /// <summary>
  /// Player index that picks the flag prefab in UpdateFlag and the label in OwnerName.
  /// </summary>
  public int Owner;
  /// <summary>
  /// Units per player; BuildingOverlay shows index 0 as cows and index 1 as people.
  /// </summary>
  public int[] StoredUnits = new int[2];

  public BuildingType Type;

  // Indexed by player
  // Planned transfers during the current turn
  public int[] InputTransferDelta;
  public int[] OutputTransferDelta;
  
  private bool mSelected;
  
  private float mTransferTimer;
  private bool mFirstTimer;

  private GameObject mFlag;
  private Material mNormalMaterial;
  
  /// <summary>
  /// Each row is a chain and each column a level, lowest first. The row index becomes ChainType and
  /// the column index plus one becomes ChainLevel, with INVALID padding the shorter rows.
  /// </summary>
  public static readonly BuildingType[,] Chains =
    new BuildingType[,]
      {{BuildingType.SCHOOL  , BuildingType.INVALID },
       {BuildingType.BARRACKS, BuildingType.INVALID },
       {BuildingType.CHURCH  , BuildingType.CATHEDRAL},};

  public int BaseCapacity
  {
    get
    {
      switch(Type)
      {
        case BuildingType.COWHOUSE:
          return 10;
        case BuildingType.BARRACKS:
          return 10;

        case BuildingType.FARMHOUSE:
          return 5;

        case BuildingType.CHURCH:
          return 3;
        case BuildingType.CATHEDRAL:
          return 6;

        case BuildingType.SCHOOL:
          return 3;

        default:
          return 0;
      }
    }
  }

  /// <summary>
  /// Only farmhouses add to this, because BonusCapacity returns 0 for every other type.
  /// </summary>
  public int Capacity
  {
    get
    {
      return BaseCapacity + BonusCapacity(Owner);
    }
  }

  public int Generation
  {
    get { return BonusGeneration(Owner); }
  }

  /// <summary>
  /// Scans Chains for Type and returns the first row that holds it, cast to ChainType; for example,
  /// CATHEDRAL gives row 2.
  /// </summary>
  public ChainType Chain
  {
    get
    {
      for(int i = 0; i < Chains.GetLength(0); ++i)
        for(int j = 0; j < Chains.GetLength(1); ++j)
          if(Chains[i, j] == Type)
            return (ChainType)i;
      return ChainType.NONE;
    }
  }

  /// <summary>
  /// Column of Type in Chains plus one, so SCHOOL and CHURCH are level 1, CATHEDRAL is level 2, and
  /// a type outside the table is 0.
  /// </summary>
  public int ChainLevel
  {
    get
    {
      for(int i = 0; i < Chains.GetLength(0); ++i)
        for(int j = 0; j < Chains.GetLength(1); ++j)
          if(Chains[i, j] == Type)
            return j + 1;
      return 0;
    }
  }

  /// <summary>
  /// True when other's type comes before this type in this building's chain row. For example, a
  /// CATHEDRAL requires a CHURCH, but a CHURCH requires nothing, because its own type is found
  /// first.
  /// </summary>
  public bool RequiresCaptured(Building other)
  {
    int chain = (int)Chain;
    if(chain == -1)
      return false;

    for(int i = 0; i < Chains.GetLength(1); ++i)
    {
      if(Chains[chain, i] == Type)
        return false;
      if(Chains[chain, i] == other.Type)
        return true;
    }

    return false;
  }

  public string TypeName
  {
    get
    {
      switch(Type)
      {
        case BuildingType.COWHOUSE:
          return "cowhouse";
        case BuildingType.BARRACKS:
          return "barracks";
        case BuildingType.CHURCH:
          return "church";
        case BuildingType.CATHEDRAL:
          return "cathedral";
        case BuildingType.FARMHOUSE:
          return "farmhouse";
        case BuildingType.SCHOOL:
          return "school";

        default:
          return "unknown";
      }
    }
  }

  /// <summary>
  /// Types without a description return just "unknown", with no header or base stats.
  /// </summary>
  public string HelpText
  {
    get
    {
      string s = TypeName.ToUpper() + "\n\n";
      switch(Type)
      {
        case BuildingType.FARMHOUSE:
          s += "Increases the maximum capacity of units depending on how many cows ";
          s += "are present in the house. ";
          break;
        case BuildingType.COWHOUSE:
          s += "Produces cows up to the maximum capacity. The amount of cows generated ";
          s += "depend on the number of cows present in the building. ";
          break;
        case BuildingType.SCHOOL:
          s += "Increases strength of all captured buildings depending on how many cows ";
          s += "are present in the house. ";
          break;
        case BuildingType.BARRACKS:
          s += "Increases the chance of successful capture for every cow in this house. ";
          s += "If humans are in possession of the building it produces human units. ";
          break;
        case BuildingType.CHURCH:
        case BuildingType.CATHEDRAL:
          s += "Reduces suspicion at the end of each turn depending on the number of cows ";
          s += "praying. ";
          break;

        default:
          return "unknown";
      }
      s += "\n";
      s += "\nBase Capacity: " + BaseCapacity;
      s += "\nBase Strength: " + BaseStrength;
      s += "\nMinimum Cows Needed: " + CowsNeeded;

      return s;
    }
  }
  
  public float Difficulty
  {
    get
    {
      switch(Type)
      {
        case BuildingType.COWHOUSE:
          return 0.4f;
        case BuildingType.BARRACKS:
          return 0.4f;

        case BuildingType.CHURCH:
          return 0.2f;
        case BuildingType.CATHEDRAL:
          return 0.3f;

        case BuildingType.FARMHOUSE:
          return 0.1f;

        case BuildingType.SCHOOL:
          return 0.25f;

        default:
          return -1;
      }
    }
  }

  public string OwnerName
  {
    get
    {
      switch(Owner)
      {
        case 0:
          return "you";
        case 1:
          return "enemy";
        default:
          return "unknown";
      }
    }
  }

  public string BonusText
  {
    get
    {
      switch(Type)
      {
        case BuildingType.COWHOUSE:
          return "Unit Generation: " + BonusGeneration(Owner);
        case BuildingType.BARRACKS:
          return "Capture Chance Inc: " + BonusCaptureChance(Owner);

        case BuildingType.CHURCH:
        case BuildingType.CATHEDRAL:
          return "Suspicion Reduction: " + BonusSuspicionReduction(Owner);

        case BuildingType.FARMHOUSE:
          return "Capacity Inc: " + BonusCapacity(Owner);

        case BuildingType.SCHOOL:
          return "Strength Inc: " + BonusStrength(Owner);

        default:
          return string.Empty;
      }
    }
  }

  /// <summary>
  /// Gated first by owner and stored units, then by side: player 0 gains only from cowhouses, and
  /// higher players only from barracks.
  /// </summary>
  public int BonusGeneration(int player)
  {
    if(Owner != player || StoredUnits[player] == 0)
      return 0;
    if(player == 0 && Type != BuildingType.COWHOUSE)
      return 0;
    if(player > 0 && Type != BuildingType.BARRACKS)
      return 0;

    // Adding 2 before dividing by 3 lifts small counts: 1 unit at strength 1 gives exactly 1, and
    // 4 units at strength 1.1 give 6/3*1.1 = 2.2, rounded to 2; the line below raises any 0 to 1.
    int new_units = Mathf.RoundToInt(
        (StoredUnits[player] + 2) / 3f * StrengthForPlayer(player));
    new_units = Mathf.Max(1, new_units);
    return new_units;
  }

  public int BonusCapacity(int player)
  {
    if(Owner != player)
      return 0;
    if(Type != BuildingType.FARMHOUSE)
      return 0;

    // For example, 2 cows at strength 1.2 give 1.5*2*1.2 = 3.6, rounded to 4 extra capacity.
    return Mathf.RoundToInt(1.5f * StoredUnits[player] * StrengthForPlayer(player));
  }

  public float BonusCaptureChance(int player)
  {
    if(Owner != player)
      return 0;
    if(Chain != ChainType.MILITARY)
      return 0;

    // Higher chain levels multiply the effect; for example, 5 units in a level-1 building at
    // strength 1 add 0.05.
    return 0.01f * StoredUnits[player] * StrengthForPlayer(player) * ChainLevel;
  }

  public float BonusSuspicionReduction(int player)
  {
    if(Owner != player)
      return 0;
    if(Chain != ChainType.RELIGION)
      return 0;

    // Keeps a 0.05 floor once the building is owned and in the chain, even with no units; for
    // example, 3 units in a CATHEDRAL (level 2) at strength 1 give 0.05 + 0.24 = 0.29.
    return 0.05f + 0.04f * StoredUnits[player] * StrengthForPlayer(player) * ChainLevel;
  }

  public float BonusStrength(int player)
  {
    if(Owner != player)
      return 0;
    if(Chain != ChainType.EDUCATION)
      return 0;

    return 0.05f * StoredUnits[player] * StrengthForPlayer(player) * ChainLevel;
  }

  /// <summary>
  /// Every bonus formula above multiplies by this, so raising GameController.BonusStrength for a
  /// player lifts all of that player's building bonuses.
  /// </summary>
  public float StrengthForPlayer(int player)
  {
    return BaseStrength + GameController.Instance.BonusStrength[player];
  }
	
	void Start()
	{
    mSelected = false;
    // Saved before any selection so that Deselect can restore it.
    mNormalMaterial = transform.GetComponentInChildren<MeshRenderer>()
      .materials[MaterialIndex];
    // Reads both delta arrays at CurrentPlayer, so they must already be sized when Start runs; an
    // empty plan shows "+0".
    UpdateDeltaNumber();
    UpdateFlag();

    // We consider the path to the door a valid place for units to be.
    Door.Translate(0, GameController.Instance.PathHeightAboveGround, 0);
  }

	/// <summary>
	/// While the building is selected, pulses the outline width between 0 and 0.01 and its alpha
	/// between 0.3 and 0.7.
	/// </summary>
	void Update()
  {
    if(mSelected)
    {
      MaterialSelected.SetFloat("_Outline", 0.005f +
          0.005f * Mathf.Sin(Time.time * 10));
      Color c = MaterialSelected.GetColor("_OutlineColor");
      c.a = 0.5f + 0.2f * Mathf.Sin(Time.time * 10);
      MaterialSelected.SetColor("_OutlineColor", c);
    }
  }

  void OnMouseOver()
  {
    // Selecting a building
    if(Input.GetMouseButtonDown(0))
    {
      Control.Instance.SelectBuilding(gameObject);
      return;
    }

    // Deselecting intended transfer
    if(Input.GetMouseButtonDown(1))
      if(Control.Instance.SelectedBuilding)
      {
        // This check only picks the sound; the unit itself is added in the same frame by the
        // held-button block below.
        if(GameController.Instance.CanPrepareTransfer(
            Control.Instance.SelectedBuilding, gameObject, 1))
          Sounds.PlaySound("Moo");
        else
          Sounds.PlaySound("Error");
      }

    // Releasing deselection
    if(Input.GetMouseButtonUp(1))
      Sounds.StopSound("Moo");

    // Increasing intended transfer
    if(Input.GetMouseButton(1))
    {
      mTransferTimer += Time.deltaTime;
      // mFirstTimer lets the first frame of a hold add a unit at once; after that, one unit is
      // added every 0.2 s, so a one-second hold plans about 6.
      if(mFirstTimer || mTransferTimer >= 0.2f)
      {
        mFirstTimer = false;
        mTransferTimer = 0;
        Control.Instance.IncreaseTransferTo(gameObject);
      }
    }
    else // Reset timer
    {
      mTransferTimer = 0;
      mFirstTimer = true;
    }
  }

  void OnMouseEnter()
  {
    if(!mSelected && GameController.Instance.CanControl()) {
      Control.Instance.BuildingHovered(gameObject);
      Sounds.PlaySound("Hover");
    }
  }

  void OnMouseExit()
  {
    Control.Instance.BuildingUnhovered(gameObject);
  }

  public void Select()
  {
    mSelected = true;
    SetMaterial(MaterialSelected);
    audio.Play();
  }

  public void Deselect()
  {
    mSelected = false;
    SetMaterial(mNormalMaterial);
    
    // Disable looping moo
    audio.Stop();

    // Disable shimmer
    MainMesh.layer = 0;
  }

  private void SetMaterial(Material toSet)
  {
    foreach(MeshRenderer render in
        MainMesh.transform.GetComponentsInChildren<MeshRenderer>())
    {
      // Renderer.materials returns a copy of the array, so the edited copy must be assigned back
      // for the change to show. Every renderer under MainMesh needs more than MaterialIndex slots.
      Material[] materials = render.materials;
      materials[MaterialIndex] = toSet;
      render.materials = materials;
    }
  }

  public void UpdateFlag()
  {
    if(mFlag)
      Destroy(mFlag);
    mFlag = (GameObject)Instantiate(
        GameController.Instance.FlagPrefabs[Owner],
        FlagSpawnpoint.position, FlagSpawnpoint.rotation);
    mFlag.transform.parent = transform;
    iTween.PunchScale(mFlag, new Vector3(0.25f, -0.1f, 0.25f), 1.5f);
  }

  /// <summary>
  /// The flying units belong to the defeated side: on success that is index player + 1, so player 0
  /// winning throws FlyingUnitPrefabs[1]; on failure it is the attacker's own index.
  /// </summary>
  public void CaptureSuccess(int player, int unitsLost)
  {
    CaptureAnim(player + 1, unitsLost);
  }

  public void CaptureFailure(int player, int unitsLost)
  {
    CaptureAnim(player, unitsLost);
  }

  void CaptureAnim(int defeatedPlayer, int numUnits)
  {
    Hashtable h = new Hashtable();
    h.Add("amount", new Vector3(0.2f, 1f, 0.2f));
    h.Add("speed", 100f);
    h.Add("time", 1f);
    // iTween calls OnCaptureEnded on this object after the one-second shake; that call is what
    // hands control back to GameController.
    h.Add("oncomplete", "OnCaptureEnded");
    h.Add("oncompletetarget", gameObject);
    iTween.ShakeScale(gameObject, h);

    Instantiate(SmokePrefab, SmokeSpawnpoint.position, SmokeSpawnpoint.rotation);

    for(int i = 0; i < numUnits; ++i)
      Instantiate(GameController.Instance.FlyingUnitPrefabs[defeatedPlayer],
          SmokeSpawnpoint.position, SmokeSpawnpoint.rotation);
  }

  /// <summary>
  /// Redraws the flag first so it shows the Owner as it stands once the animation ends, then
  /// reports to GameController.
  /// </summary>
  public void OnCaptureEnded()
  {
    UpdateFlag();

    GameController.Instance.AnimationEnded();
    GameController.Instance.OnCaptureEnded(this);
  }

  /// <summary>
  /// Counts units already planned to leave but not planned arrivals; for example, 5 stored with 4
  /// planned out allows 1 more but not 2.
  /// </summary>
  public bool CanTransfer(int numUnits)
  {
    return StoredUnits[GameController.Instance.CurrentPlayer] -
           OutputTransferDelta[GameController.Instance.CurrentPlayer]
           - numUnits >= 0;
  }

  public bool CanTransferOne()
  {
    return CanTransfer(1);
  }

  public void PlanIncomingUnits(int numUnits)
  {
    InputTransferDelta[GameController.Instance.CurrentPlayer] += numUnits;
    UpdateDeltaNumber();
  }

	public void PlanOutcomingUnits(int numUnits)
	{
		OutputTransferDelta[GameController.Instance.CurrentPlayer] += numUnits;
    UpdateDeltaNumber();
	}

  /// <summary>
  /// Shows incoming minus outgoing for the current player with an explicit sign (2 in and 5 out
  /// give "-3"), and reactivates the label.
  /// </summary>
  private void UpdateDeltaNumber()
  {
    int delta = InputTransferDelta[GameController.Instance.CurrentPlayer] -
                OutputTransferDelta[GameController.Instance.CurrentPlayer];
    DeltaNumber.active = true;
    DeltaNumber.GetComponent<TextMesh>().text = (delta < 0 ? "-" : "+")
        + Mathf.Abs(delta);
  }

  public void ClearDeltaNumber()
  {
    DeltaNumber.active = false;
  }

	/// <summary>
	/// The fresh arrays, one slot per StoredUnits entry, drop every player's plan; the delta label
	/// is not refreshed here.
	/// </summary>
	public void ResetTransfer()
	{
    InputTransferDelta = new int[StoredUnits.Length];
    OutputTransferDelta = new int[StoredUnits.Length];
    for(int i = 0; i < StoredUnits.Length; ++i)
    {
      InputTransferDelta[i] = 0;
      OutputTransferDelta[i] = 0;
    }
  }

	/// <summary>
	/// Applies only the current player's plan, outgoing then incoming, and clears only that
	/// player's slots.
	/// </summary>
	public void ProcessTransfer()
	{
    StoredUnits[GameController.Instance.CurrentPlayer] -=
      OutputTransferDelta[GameController.Instance.CurrentPlayer];
    StoredUnits[GameController.Instance.CurrentPlayer] +=
      InputTransferDelta[GameController.Instance.CurrentPlayer];

    InputTransferDelta[GameController.Instance.CurrentPlayer] = 0;
    OutputTransferDelta[GameController.Instance.CurrentPlayer] = 0;
  }
}
