/*
 * Animates a suspicion meter by tweening the filler's height toward GameController.Suspicion as a
 * fraction of MaxSuspicion, keeping the filler's bottom edge fixed. Working marks a tween in
 * progress, and the completion callback clears it.
 */
using UnityEngine;
using System.Collections;

public class SuspicionBar : MonoBehaviour
{
  public GameObject Filler;
  public bool Working;

  private float mDisplayedSuspicion;

  private float mOriginalScale;
  private float mOriginalY;

	void Start()
	{
    Working = false;
    mDisplayedSuspicion = 0;

    Vector3 scale = Filler.transform.localScale;
    // Saves the full-height scale and centre position so later heights are measured from them; the
    // meter starts empty.
    mOriginalScale = scale.y;
    scale.y = 0;
    Filler.transform.localScale = scale;
    mOriginalY = Filler.transform.localPosition.y;
  }

  public void AnimateSuspicion()
  {
    if(Working)
    {
      iTween.Stop(gameObject);
      Logger.Error("Starting new suspicion animation while another is still running.");
    }

    // Does nothing when the value is unchanged and no tween was stopped, so Working is not set.
    if(Working || GameController.Instance.Suspicion != mDisplayedSuspicion)
    {
      Working = true;
      mDisplayedSuspicion = GameController.Instance.Suspicion;
      // Suspicion 30 of 100 with an original scale of 2 gives a target of 0.6.
      float targetScale = mDisplayedSuspicion * mOriginalScale / 
        GameController.Instance.MaxSuspicion;

      Hashtable h = new Hashtable();
      h.Add("from", Filler.transform.localScale.y);
      h.Add("to", targetScale);
      h.Add("time", 0.3f);
      h.Add("onupdate", "OnScaleUpdated");
      h.Add("oncomplete", "OnSuspicionAnimated");
      iTween.ValueTo(gameObject, h);
    }
  }

  private void OnScaleUpdated(float value)
  {
    Vector3 scale = Filler.transform.localScale;
    scale.y = value;
    Filler.transform.localScale = scale;

    Vector3 pos = Filler.transform.localPosition;
    // Keeps the bottom edge fixed when the pivot is centred: a value equal to mOriginalScale
    // returns to mOriginalY, and 0 sits at the bottom.
    pos.y = mOriginalY - 0.5f * mOriginalScale + 0.5f * value;
    Filler.transform.localPosition = pos;
  }

  private void OnSuspicionAnimated()
  {
    Working = false;
  }
}
