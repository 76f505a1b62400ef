/*
 * Trigger zone that kills the character once per enable: the first collider tagged Character to
 * enter plays the death effect at its position and raises the static characterInsideKillZone
 * event.
 */
using UnityEngine;
using System;

public class NukeKillZone : MonoBehaviour {

	[SerializeField]
	private UIWidget widget;
	[SerializeField]
	private bool didDamagePlayer = false;

	public static event Action characterInsideKillZone;

	void OnEnable()
	{
		// Reset on every enable so a re-enabled zone can kill again.
		didDamagePlayer = false;
		Debug.Log ("<color=#0066FF>" + "Killzone enabled." + "</color>");
	}

	private void SetSize(Vector2 pixelSize)
	{
		if (widget != null) {
			widget.autoResizeBoxCollider = true;
			widget.SetDimensions ((int)pixelSize.x, (int)pixelSize.y);
		}
	}


	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.tag == "Character" && !didDamagePlayer) {
			EnemyController.Instance.ActivatePlayerDeathPrefab (other.gameObject.transform.position);
			didDamagePlayer = true;

			if (characterInsideKillZone != null) {
				characterInsideKillZone.Invoke ();
			}
		}
	}

}
