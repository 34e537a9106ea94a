/*
 * Moves a top-down camera each frame. Arrow keys, and the mouse near the screen edges when
 * MouseControl is on, slide it across the ground plane. The scroll wheel and PageUp/PageDown raise
 * or lower it. Ctrl with Left/Right orbits it about a point ahead instead of sliding. The result
 * is clamped to the LimitA–LimitB box and the height range, and pitch is then set from height.
 * Nothing moves while GameController.Instance.CanControl() is false.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
	public Transform LimitA;
	public Transform LimitB;
	public float LowerAngle;
	public float MaxHeight = 100.0f;
	public float MinHeight = 1.0f;
	public float MouseBorderSize;
	public bool MouseControl = false;
	public float UpperAngle = 90.0f;
	public float MouseMovementSpeed = 1.0f;
	public float KeyboardMovementSpeed = 1.0f;
	public float ZoomSpeed = 1.0f;
	public float RotationSpeed = 1.0f;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (!GameController.Instance.CanControl())
		{
			return;
		}

		// Both axes are flattened to y = 0 and normalized, so panning never changes height and its
		// speed does not depend on pitch. Scaling by deltaTime makes speed per second rather than
		// per frame.
		Vector3 cameraDisplacementRight = transform.right;
		cameraDisplacementRight.y = 0;
		cameraDisplacementRight.Normalize();
		cameraDisplacementRight *= Time.deltaTime;
		Vector3 cameraDisplacementForward = transform.forward;
		cameraDisplacementForward.y = 0;
		cameraDisplacementForward.Normalize();
		cameraDisplacementForward *= Time.deltaTime;

		// While orbiting, edge and arrow panning are skipped, so Ctrl+arrow only rotates.
		bool orbiting = false;

		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
		{
			if(Input.GetKey(KeyCode.LeftArrow))
			{
				orbiting = true;
				OrbitRotateAroundY((-Time.deltaTime*RotationSpeed));
			}
		}
		
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
		{
			if(Input.GetKey(KeyCode.RightArrow))
			{
				orbiting = true;
				OrbitRotateAroundY(Time.deltaTime*RotationSpeed);
			}
		}

		// Read after any orbit, so the orbited position is also clamped below.
		Vector3 newPosition = transform.position;
		if(MouseControl && !orbiting)
		{
			// MouseBorderSize is a fraction of the screen. For example, 0.05 on a 1920-pixel-wide
			// screen pans left when x is under 96 pixels. The >= 0 and <= Screen.width tests
			// ignore a cursor outside the window.
			if (Input.mousePosition.x >= 0.0f && Input.mousePosition.x < MouseBorderSize * Screen.width)
			{
				newPosition -= cameraDisplacementRight * MouseMovementSpeed;
			}

			if (Input.mousePosition.x <= Screen.width && Input.mousePosition.x > Screen.width - MouseBorderSize * Screen.width)
			{
				newPosition += cameraDisplacementRight * MouseMovementSpeed;
			}

			if (Input.mousePosition.y >= 0.0f && Input.mousePosition.y < MouseBorderSize * Screen.height)
			{
				newPosition -= cameraDisplacementForward * MouseMovementSpeed;
			}

			if (Input.mousePosition.y <= Screen.height && Input.mousePosition.y > Screen.height - MouseBorderSize * Screen.height)
			{
				newPosition += cameraDisplacementForward * MouseMovementSpeed;
			}
		}

		if (!orbiting)
		{
			if (Input.GetKey(KeyCode.LeftArrow))
			{
				newPosition -= cameraDisplacementRight * KeyboardMovementSpeed;
			}

			if (Input.GetKey(KeyCode.RightArrow))
			{
				newPosition += cameraDisplacementRight * KeyboardMovementSpeed;
			}

			if (Input.GetKey(KeyCode.DownArrow))
			{
				newPosition -= cameraDisplacementForward * KeyboardMovementSpeed;
			}

			if (Input.GetKey(KeyCode.UpArrow))
			{
				newPosition += cameraDisplacementForward * KeyboardMovementSpeed;
			}
		}
		
		// Not scaled by deltaTime. Scrolling forward lowers the camera.
		newPosition.y -= ZoomSpeed*Input.GetAxis("Mouse ScrollWheel");

		if(Input.GetKey(KeyCode.PageUp))
			newPosition.y += ZoomSpeed*Time.deltaTime;
		if(Input.GetKey(KeyCode.PageDown))
			newPosition.y -= ZoomSpeed*Time.deltaTime;

		// LimitA acts as the minimum x/z corner and LimitB as the maximum.
		if (newPosition.x < LimitA.position.x) 
		{
			newPosition.x = LimitA.position.x;
		}

		if (newPosition.x > LimitB.position.x) 
		{
			newPosition.x = LimitB.position.x;
		}

		if (newPosition.z < LimitA.position.z) 
		{
			newPosition.z = LimitA.position.z;
		}

		if (newPosition.z > LimitB.position.z) 
		{
			newPosition.z = LimitB.position.z;
		}

		if (newPosition.y < MinHeight) 
		{
			newPosition.y = MinHeight;
		}

		if (newPosition.y > MaxHeight) 
		{
			newPosition.y = MaxHeight;
		}

		transform.position = newPosition;

		// MaxHeight must exceed MinHeight. With the defaults 1 and 100 and y = 50.5, heightPercent
		// is 0.5. With LowerAngle 30 the pitch is 0.5·90 + 0.5·30 = 60.
		float heightPercent = (newPosition.y - MinHeight) / (MaxHeight - MinHeight);
		float angle = heightPercent * UpperAngle + (1.0f - heightPercent) * LowerAngle;
		// Only pitch is replaced, so the yaw from orbiting is kept.
		Vector3 euler = transform.eulerAngles;
		euler.x = angle;
		transform.eulerAngles = euler;
	}
	
	/// <summary>
	/// Turns yaw by amount degrees while keeping fixed the point 50 units along the current view
	/// ray. The new position is that point minus 50 units along the new forward.
	/// </summary>
	private void OrbitRotateAroundY(float amount) 
	{
		Quaternion destRotation = transform.rotation;
		Vector3 destPosition = transform.position;
		Vector3 euler = transform.rotation.eulerAngles;
		
		euler.y += amount;
		Quaternion qt = Quaternion.Euler(euler);
		
		destPosition = destPosition + destRotation*Vector3.forward*50 - qt*Vector3.forward*50;
		
		transform.position = destPosition;
		transform.rotation = qt;
	}
}
