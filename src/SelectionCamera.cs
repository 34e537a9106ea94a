/*
 * Circles Target endlessly, advancing yaw by Speed degrees per second at Distance, while keeping
 * the camera's current pitch.
 */
using UnityEngine;

public class SelectionCamera : MonoBehaviour
{
	public float Distance = 5.0f;
	public float Speed = 4.0f;
	public Transform Target = null;
	public Vector3 TargetOffset = new Vector3();

	private float mAngle;

	// Use this for initialization
	void Start ()
	{
		mAngle = 0.0f;
	}
	
	// Update is called once per frame
	void Update ()
	{
		mAngle += Time.deltaTime * Speed;
		Quaternion q = transform.rotation;
		Quaternion q2 = Quaternion.Euler(q.eulerAngles.x, mAngle, 0.0f);
		// TargetOffset is subtracted too, so it shifts the camera opposite to its sign.
		Vector3 position = Target.position - (q2 * Vector3.forward * Distance + TargetOffset);
		transform.position = position;
		transform.rotation = q2;
	}
}
