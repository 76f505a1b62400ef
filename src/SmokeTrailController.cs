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
			// Emission is zeroed for the step that jumps to a new target, and turned back on in
			// the next.
			if(target != lastTarget)
			{
				myPS.emissionRate = 0;
				transform.position = target.position;
				lastTarget = target;
				return;
			}

			myPS.emissionRate = 250;
			transform.position = target.position;
			return;
		}
		else
		{
			myPS.emissionRate = 0;
			lastTarget = null;
			// With no active target the emitter parks at the main camera's viewport centre, at
			// zero distance from the camera.
			transform.position = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0));
			return;
		}
	}
}
