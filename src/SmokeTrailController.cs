using UnityEngine;

public class SmokeTrailController : MonoBehaviour {

	/// <summary>
	/// Shared by every trail; setting it moves all of them.
	/// </summary>
	public static Transform target;

	private Transform lastTarget;

	private ParticleSystem myPS;

	// Use this for initialization
	void Start () {
		myPS = GetComponent<ParticleSystem>();
		myPS.emissionRate = 0;
	}
	
	void FixedUpdate () {

		if(target != null && target.gameObject.activeSelf)
		{
			// Emission is zeroed before jumping to a new target, then turned back on below in the
			// same step.
			if(target != lastTarget)
			{
				myPS.emissionRate = 0;
				transform.position = target.position;
			}

			myPS.emissionRate = 250;
			transform.position = target.position;
			return;
		}
		else
		{
			myPS.emissionRate = 0;
			// With no active target the emitter parks at the main camera's viewport centre, at
			// zero distance from the camera.
			transform.position = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0));
			return;
		}
	}
}
