/*
 * Launches a spawned unit with a random upward velocity and spin. When it hits anything or drops
 * to y = 0, it stops physics, shrinks and destroys itself.
 */
using UnityEngine;
using System.Collections;

public class FlyingUnit : MonoBehaviour
{
  private const float HORIZ_VELOCITY_RATIO = 15f;
  private const float VERT_VELOCITY_RATIO = 25f;
  private const float MIN_VERT_VELOCITY = 20f;
  private const float ANGULAR_VELOCITY_RATIO = 20f;

  // Use this for initialization
  void Start()
  {
    Vector3 velocity;
    // Horizontal speeds fall in [-15, 15], vertical speed in [20, 45], and each spin axis in [-20,
    // 20].
    velocity.x = -HORIZ_VELOCITY_RATIO + 2 * HORIZ_VELOCITY_RATIO
        * Random.value;
    velocity.z = -HORIZ_VELOCITY_RATIO + 2 * HORIZ_VELOCITY_RATIO
        * Random.value;
    velocity.y = MIN_VERT_VELOCITY + VERT_VELOCITY_RATIO * Random.value;

    rigidbody.velocity = velocity;

    Vector3 angularVelocity;
    angularVelocity.x = -ANGULAR_VELOCITY_RATIO + 2 * ANGULAR_VELOCITY_RATIO
        * Random.value;
    angularVelocity.y = -ANGULAR_VELOCITY_RATIO + 2 * ANGULAR_VELOCITY_RATIO
        * Random.value;
    angularVelocity.z = -ANGULAR_VELOCITY_RATIO + 2 * ANGULAR_VELOCITY_RATIO
        * Random.value;

    rigidbody.angularVelocity = angularVelocity;
  }

  void Update()
  {
    if(transform.position.y <= 0)
      Die();
  }

  void OnCollisionEnter(Collision collision)
  {
    Die();
  }

  void Die()
  {
    // Kinematic mode freezes the body so the 0.4 s shrink plays in place before DieEnded removes
    // the object.
    rigidbody.isKinematic = true;
    Hashtable h = new Hashtable();
    h.Add("scale", 0.15f * Vector3.one);
    h.Add("time", 0.4f);
    h.Add("oncomplete", "DieEnded");
    h.Add("oncompletetarget", gameObject);
    iTween.ScaleTo(gameObject, h);
  }

  public void DieEnded()
  {
    gameObject.active = false;
    Destroy(gameObject);
  }
}
