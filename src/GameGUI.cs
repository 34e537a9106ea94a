/*
 * Runs the main HUD. OnGUI refreshes the bottom-bar counters, the round label and the enabled
 * state of the turn buttons from GameController. OnButton dispatches GUI button presses by the
 * pressed object's name to GameController, Control, a scene reload or the help textbox.
 * ShowTextbox is the shared path that opens the Textbox with a given text.
 */
using UnityEngine;

public class GameGUI : MonoBehaviour
{
  /// <summary>
  /// Shown as-is by ShowTextbox when the help button is pressed.
  /// </summary>
  const string HELP_TEXT = "MOOO!\n\n"
    + "Take control of the cows and help them to take over the world!\n\n"
    + "Your objective is to capture all buildings in a number of chains "
    + "(education, religion, etc.). To do so click at one of your buildings "
    + "(with a white cow flag) to select it and then hold the right mouse "
    + "button at another building to plan movement there. "
    + "When you're ready click the cross button at the bottom right corner "
    + "of the screen to end the turn. All units will move and you're turn "
    + "begins again. You can also select an enemy building and if you have "
    + "enough cows there you can try to take over it by pressing the red "
    + "button on the building overlay.\n\n"
    + "While performing actions the enemy can get suspicious. You can see "
    + "that as the milk in the bottle on the right side of the screen. If the "
    + "suspicion gets too high something bad might happen, so be careful!\n\n"
    + "At the bottom bar you can see the number of cows (and the maximum "
    + "capacity), the number of captured buildings and the number of "
    + "building chains captured (and the number of chains needed). On the "
    + "right hand side the buttons end the current turn reset your planning "
    + "and display this help.\n\n"
    + "Every building has a unique ability which is active only when you "
    + "have cows in the house. To see what a certain building does click "
    + "on the help button on the building overlay while it is selected.\n\n"
    + "project.example/game \n"
    + "author@mail.example";

  public GameObject BottomBar;
  public GameObject SuspicionMeter;
  public GameObject GameOver;
  public GameObject Textbox;

	void OnGUI ()
  {
    // Counts are for player 0 only and are shown as "current/maximum", for example "12/20".
    GetElement("CowCount").GetComponent<GUIText>().text =
      GameController.Instance.GetUnitsCount(0) + "/" +
      GameController.Instance.GetUnitsCapacity(0);

    GetElement("BuildingsCount").GetComponent<GUIText>().text =
      GameController.Instance.GetCapturedBuildingsCount(0) + "/" +
      GameController.Instance.GetBuildingsCount();

    GetElement("LaddersCount").GetComponent<GUIText>().text =
      GameController.Instance.CapturedLadders + "/" +
      GameController.Instance.NeededChains;

    // End turn and reset plan are both gated by GameController.CanPlay.
    GetElement("ButtonEndTurn").GetComponent<GenericGUIMethods>().ButtonEnabled =
      GameController.Instance.CanPlay();
    GetElement("ButtonResetPlan").GetComponent<GenericGUIMethods>().ButtonEnabled =
      GameController.Instance.CanPlay();

    transform.FindChild("Turns").GetComponent<GUIText>().text = "ROUND " +
      GameController.Instance.Round;
	}

  /// <summary>
  /// The switch matches target.name, so each button object must be named exactly as a case; presses
  /// from any other name do nothing.
  /// </summary>
  void OnButton(GameObject target)
  {
    switch(target.name)
    {
      case "ButtonEndTurn":
        Sounds.PlaySound("Confirm");
        GameController.Instance.EndPlayerTurn();
        break;

      case "ButtonResetPlan":
        Sounds.PlaySound("Confirm");
        GameController.Instance.ResetTransfers();
        break;

      case "ButtonInfo":
        Sounds.PlaySound("Confirm");
        // Pans the camera only when a building is selected, but always asks Control to skip the
        // next selection so the click does not reselect.
        GameObject sb = Control.Instance.SelectedBuilding;
        if(sb != null)
          GameController.Instance.PanCamera(sb.transform);
        Control.Instance.IgnoreNextSelect = true;
        break;

      case "ButtonCapture":
        Control.Instance.IgnoreNextSelect = true;
        GameController.Instance.Capture(Control.Instance.SelectedBuilding);
        break;

      case "ButtonRetry":
        // Reloads the scene that is currently loaded, restarting the game.
        Application.LoadLevel(Application.loadedLevelName);
        break;

      case "ButtonHelp":
        Control.Instance.DeselectAll();
        ShowTextbox(HELP_TEXT);
        break;

      case "ButtonBuildingHelp":
        Control.Instance.DeselectAll();
        Control.Instance.IgnoreNextSelect = true;
        // The pressed button must be a child of a BuildingOverlay; its Building supplies the help
        // text.
        Building building = target.transform.parent
          .GetComponent<BuildingOverlay>().Building.GetComponent<Building>();
        ShowTextbox(building.HelpText);
        break;
    }
  }

  GameObject GetElement(string name)
  {
    return BottomBar.transform.FindChild(name).gameObject;
  }

  /// <summary>
  /// Activating the object first lets the Textbox draw again after its close button has deactivated
  /// it.
  /// </summary>
  public void ShowTextbox(string text)
  {
    Textbox.active = true;
    Textbox.GetComponent<Textbox>().Text = text;
  }
}
