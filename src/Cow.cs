using UnityEngine;
using System;

/// <summary>
/// Runs in place at its start spot, shifted sideways by one random offset fixed at Start.
/// </summary>
public class Cow : MonoBehaviour
{
	public GameObject HomeBuilding;
	public GameObject MainMesh;
	public float MaxDisplaceX = 2.0f;
	
	float mDisplacement;
	Vector3 mInitPosition;
	public const float MOVEMENT_SPEED = 30.0f;
	public const float DELAY_BETWEEN_COWS = 0.05f;

	// Use this for initialization
	void Start()
	{
		// Uniform in [-MaxDisplaceX, MaxDisplaceX); with the default 2.0, Random.value 0.25 gives
		// -1.0.
		mDisplacement = -MaxDisplaceX + 2.0f * MaxDisplaceX * UnityEngine.Random.value;
		// We store the initial position of the cow
		mInitPosition = transform.FindChild("Positioner").transform.localPosition;

		//Make the cow start jumping already
		Animation animation = MainMesh.GetComponent<Animation>();
		if (animation)
		{
			// Plays the default clip, then every state is sped up threefold.
			animation.Play();
			// Make it run like mad
			foreach (AnimationState state in animation)
			{
				state.speed = 3.0f;
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		// Rebuilt from the stored start each frame, so the offset never accumulates.
		Vector3 currentPosition = mInitPosition;
		currentPosition.x += mDisplacement;

		transform.FindChild("Positioner").transform.localPosition = currentPosition;
	}

	/// <summary>
	/// Hides this cow. For now this completely hides it.
	/// </summary>
	public void Hide()
	{
		// This hides it in a WEIRD way, but much more elegant than doing it recursively.
		gameObject.SetActiveRecursively(false);
		// Make it active again
		this.gameObject.active = true;
	}
	
	/// <summary>
	/// Shows this cow. For now this makes it appear.
	/// </summary>
	public void Show()
	{
		gameObject.SetActiveRecursively(true);		
	}
	

}
