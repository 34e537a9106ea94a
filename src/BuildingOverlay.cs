/*
 * Shows a screen-space panel above one building with its type, owner, unit counts, planned moves,
 * bonus and chain icon, and moves the panel off screen while GameController is animating. When
 * Selected, it also shows either a capture button with the success chance or the reason capture is
 * blocked, plus a help button.
 */
using UnityEngine;

public class BuildingOverlay : MonoBehaviour
{
  public GameObject Building;
  public GameObject Type;
  public GameObject Cows;
  public GameObject People;
  public GameObject Owner;
  public GameObject Ladder;
  public GameObject ButtonCapture;
  public GameObject ButtonHelp;
  public GameObject LabelCapture;
  public GameObject LabelCaptureChance;

  public GameObject Bonus;

  public Texture[] ChainIcons;

  public bool Selected = true;
  public float SelectedAlpha = 0.5f;
  public float HoveredAlpha = 0.3f;

  public float YOffset = 30;

  void OnEnable()
  {
    // Fix offset after being reenabled
    ButtonCapture.GetComponent<GenericGUIMethods>().OnMouseExit();
  }
	
	// Update is called once per frame
	void Update () {
    // An x of -100 in normalized screen coordinates puts the panel far off the left edge.
    if(GameController.Instance.Animating) {
      Vector3 pos = Vector3.zero;
      pos.x = -100;
      transform.position = pos;
      return;
    }

    // Converts the building's pixel position into the 0..1 viewport space that GUITexture
    // positions use, after centring the panel horizontally and raising it by YOffset pixels.
    Vector3 actualPos = Camera.main.WorldToScreenPoint(
        Building.transform.position);
    actualPos.x -= 0.5f * guiTexture.pixelInset.width;
    actualPos.y += YOffset;

    actualPos.x /= Screen.width;
    actualPos.y /= Screen.height;
    actualPos.z = 0;
    transform.position = actualPos;

    Building building = Building.GetComponent<Building>();
    Type.GetComponent<GUIText>().text = building.TypeName.ToUpper();
    Owner.GetComponent<GUIText>().text = "(" + building.OwnerName + ")";

    // Only player 0's planned moves are shown, for example "+2 -1".
    string planText = "+" + building.InputTransferDelta[0] + " -" +
        building.OutputTransferDelta[0];
    Cows.GetComponent<GUIText>().text = "Cows:  " + building.StoredUnits[0] +
        " " + planText;
    People.GetComponent<GUIText>().text = "People: " + building.StoredUnits[1];
    Bonus.GetComponent<GUIText>().text = building.BonusText;

    Ladder.active = building.Chain != ChainType.NONE;
    if(building.Chain != ChainType.NONE)
      Ladder.guiTexture.texture = ChainIcons[(int)building.Chain];

    if(Selected)
    {
      SetAlpha(SelectedAlpha);

      string captureable = GameController.Instance.DetectCapturability(
          Building);
      // An empty string from DetectCapturability means capture is possible; any other text is
      // shown as the reason. A chance of 0.437 is displayed as "44% success".
      if(captureable == string.Empty) {
        ButtonCapture.active = true;
        LabelCapture.active = false;

        LabelCaptureChance.active = true;
        LabelCaptureChance.guiText.text = 
          Mathf.Round(100 * GameController.Instance.GetCaptureChance(Building)) +
          "% success";
      } else {
        ButtonCapture.active = false;
        LabelCapture.active = true;
        LabelCapture.guiText.text = captureable;

        LabelCaptureChance.active = false;
      }

      ButtonHelp.active = true;
    }
    else
    {
      SetAlpha(HoveredAlpha);
      ButtonCapture.active = false;
      ButtonHelp.active = false;
      LabelCapture.active = false;
      LabelCaptureChance.active = false;
    }
  }

  /// <summary>
  /// A click on the selected panel marks the next selection for Control to ignore.
  /// </summary>
  void OnMouseDown()
  {
    if(Selected)
      Control.Instance.IgnoreNextSelect = true;
  }

  void SetAlpha(float alpha)
  {
    Color c = guiTexture.color;
    c.a = alpha;
    guiTexture.color = c;
  }
}
