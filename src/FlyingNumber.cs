/*
 * Floating signed number that faces the camera, rises 5 units a second, shakes, fades to
 * transparent over one second, and then destroys itself.
 */
using UnityEngine;
using System.Collections;

public class FlyingNumber : MonoBehaviour
{
  private int mNumber;

  public int Number
  {
    get { return mNumber; }
    set {
      mNumber = value;
      // Zero is shown as "+0".
      GetComponent<TextMesh>().text = (mNumber < 0 ? "-" : "+")
          + Mathf.Abs(mNumber);
    }
  }

  // Use this for initialization
  void Start ()
  {
    Hashtable h = new Hashtable();
    h.Add("alpha", 0f);
    h.Add("time", 1f);
    h.Add("oncomplete", "Die");
    h.Add("oncompletetarget", gameObject);
    iTween.FadeTo(gameObject, h);
    iTween.ShakeScale(gameObject, 0.2f * Vector3.one, 1);
  }
  
  // Update is called once per frame
  void Update ()
  {
    transform.rotation = Camera.main.transform.rotation;
    transform.Translate(0, 5 * Time.deltaTime, 0, Space.World);
  }

  public void Die()
  {
    Destroy(gameObject);
  }
}
