using UnityEngine;

public class Flag : MonoBehaviour
{
  // Update is called once per frame
  void Update()
  {
    Vector3 euler = transform.eulerAngles;
    // Keeps the flag 90 degrees off the camera's yaw so its face turns toward the view. Pitch and
    // roll are left as they are.
    euler.y = Camera.main.transform.rotation.eulerAngles.y + 90;
    transform.eulerAngles = euler;
  }
}
