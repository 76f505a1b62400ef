using UnityEngine;

/// <summary>
/// Passes trigger hits from projectiles to another object and keeps this box the same size as
/// another box.
/// </summary>
public class SubCollider : MonoBehaviour
{
	/// <summary>
	/// The message target.
	/// </summary>
	[SerializeField]
	private GameObject messageTarget = null;

	/// <summary>
	/// The collider for size match.
	/// </summary>
	[SerializeField]
	private BoxCollider colliderForSizeMatch = null;

	/// <summary>
	/// The own collider that is resized.
	/// </summary>
	private BoxCollider col = null;

	/// <summary>
	/// The function to call.
	/// </summary>
	[SerializeField]
	private string messageFunction = "OnSubTriggerEnter";

	private void Awake()
	{
		col = GetComponent<BoxCollider>();
	}

	private void OnTriggerEnter(Collider other)
	{
        // Only these three tags are forwarded. Other colliders are ignored.
        if(other.gameObject.tag == "PlayerBullet" || other.gameObject.tag == "RoboBullet" || other.gameObject.tag == "HyperBlast")
        {
            if (!string.IsNullOrEmpty(messageFunction))
            {
    			if (messageTarget != null)
    			{
    				messageTarget.SendMessage(messageFunction, other, SendMessageOptions.DontRequireReceiver);
    			}
    			else
    			{
    				// With no target set, SendMessageUpwards reaches this object and all of its
    				// parents.
    				gameObject.SendMessageUpwards(messageFunction, other, SendMessageOptions.DontRequireReceiver);
    			}
            }
        }
	}

	/// <summary>
	/// LateUpdate copies the size after every Update, so changes to the source collider that frame
	/// are included.
	/// </summary>
	private void LateUpdate()
	{
		if (colliderForSizeMatch != null && col != null)
        {
            if (col.size != colliderForSizeMatch.size)
            {
                col.size = colliderForSizeMatch.size;
            }
		}
	}
}
