using UnityEngine;

/// <summary>
/// Behaviour of every GUITexture button: a click on an enabled button sends "OnButton" with the
/// button itself to the GUI object. Hovering shifts the texture a little, and a disabled button is
/// dimmed and ignores clicks.
/// </summary>
public class GenericGUIMethods : MonoBehaviour
{
  public bool ButtonEnabled = true;
  public float HoverOffset = 2;
  public float DisabledAlpha = 0.3f;

  private Rect mOriginalInset;
  private float mOriginalAlpha;

  void Awake()
  {
    mOriginalInset = guiTexture.pixelInset;
    mOriginalAlpha = guiTexture.color.a;
  }

  void Update()
  {
    Color c = guiTexture.color;
    c.a = ButtonEnabled ? mOriginalAlpha : DisabledAlpha * mOriginalAlpha;
    guiTexture.color = c;
  }

  void OnMouseEnter()
  {
    Rect inset = mOriginalInset;
    inset.x += HoverOffset;
    inset.y -= HoverOffset;
    guiTexture.pixelInset = inset;
  }

  public void OnMouseExit()
  {
    guiTexture.pixelInset = mOriginalInset;
  }

  void OnMouseDown()
  {
    if(ButtonEnabled)
      GameController.Instance.GUI.SendMessage("OnButton", gameObject);
  }
}
