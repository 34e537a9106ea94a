/*
 * Each frame, rewrites three child GUIText labels, found by name, with this Player's strength,
 * capacity and capture-chance bonuses from GameController.
 */
using UnityEngine;

public class BonusGUI : MonoBehaviour
{
  public int Player;

	void Update ()
  {
    GetText("BonusStrength").text = "Strength Bonus: " +
      GameController.Instance.BonusStrength[Player];

    GetText("BonusCapacity").text = "Capacity Bonus: " +
      GameController.Instance.BonusCapacity[Player];

    GetText("BonusCaptureChance").text = "Capture Bonus: " +
      GameController.Instance.BonusCaptureChance[Player];
	}

  GUIText GetText(string name)
  {
    return transform.FindChild(name).GetComponent<GUIText>();
  }
}
