/*
 * Draws a modal text panel with immediate-mode GUI. It covers 60% of the screen, centred
 * horizontally, with its centre at 40% of the height. The text sits in a scroll view, and a close
 * button below deactivates the object. Styles are built once, while textures and the font are
 * reapplied each frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Textbox : MonoBehaviour
{
  public Texture2D Background;

  public Texture2D CloseButtonNormal;
  public Texture2D CloseButtonHover;

  public Font TextFont;

  public string Text;

  private GUIStyle mBoxStyle;
  private GUIStyle mLabelStyle;
  private GUIStyle mButtonStyle;

  private Vector2 mScrollPosition = new Vector2();

  // Activated when object is recompiled from editor
  void OnEnable() {
    // Clearing this forces InitStyles to rebuild every style on the next OnGUI.
    mBoxStyle = null;
  }

  void InitStyles()
  {
    // Built lazily inside OnGUI because GUI.skin can only be read during a GUI call.
    if(mBoxStyle != null)
      return;

    mBoxStyle = new GUIStyle();
    mBoxStyle.padding = new RectOffset(10, 10, 10, 10);

    mLabelStyle = new GUIStyle(GUI.skin.label);

    mButtonStyle = new GUIStyle();
    mButtonStyle.fixedWidth = 35;
    mButtonStyle.fixedHeight = 30;
    mButtonStyle.margin = new RectOffset(5, 5, 5, 5);
  }

  void OnGUI()
  {
    InitStyles();

    // Reassigned every frame so inspector changes show immediately, including in edit mode.
    mBoxStyle.normal.background = Background;
    mLabelStyle.font = TextFont;

    mButtonStyle.normal.background = CloseButtonNormal;
    mButtonStyle.hover.background = CloseButtonHover;

    float width = 0.6f * Screen.width;
    float height = 0.6f * Screen.height;

    // Remove tint
    GUI.color = new Color(1, 1, 1, 1);

    // On a 1000x800 screen, the area is 600x480 at x = 200, y = 80.
    GUILayout.BeginArea(new Rect(0.5f * Screen.width - width / 2,
        0.4f * Screen.height - height / 2, width, height),
        mBoxStyle);

    GUI.color = new Color(1, 1, 1, 1);

    GUILayout.BeginVertical();
    GUILayout.FlexibleSpace();

    GUILayout.BeginHorizontal();
    GUILayout.FlexibleSpace();

    // I had to do it manually, because without it, it somehow didnt
    // wanted to scroll with scrollwheel.
    mScrollPosition = GUILayout.BeginScrollView(mScrollPosition);
    GUILayout.Label(Text, mLabelStyle);
    GUILayout.EndScrollView();

    GUILayout.FlexibleSpace();

    GUILayout.EndHorizontal();

    GUILayout.FlexibleSpace();

    GUILayout.EndVertical();

    GUILayout.BeginHorizontal();
    GUILayout.FlexibleSpace();

    // Deactivating the object stops OnGUI, which hides the panel until ShowTextbox activates it
    // again.
    if(GUILayout.Button(string.Empty, mButtonStyle, GUILayout.ExpandWidth(false)))
      gameObject.active = false;

    GUILayout.FlexibleSpace();
    GUILayout.EndHorizontal();

    GUILayout.EndArea();


  }
}
