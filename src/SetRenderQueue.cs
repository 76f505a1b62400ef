/*
 * After each frame's updates, sets the renderer's material to the configured render queue, and
 * does nothing when the renderer or its material is missing.
 */
using UnityEngine;

[RequireComponent( typeof( Renderer ) )]
[AddComponentMenu("Effects/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{
	public int queue = 3000;

	void LateUpdate()
	{
		if( !GetComponent<Renderer>() || !GetComponent<Renderer>().material )
		{
			return;
		}
		GetComponent<Renderer>().material.renderQueue = queue;
	}
}
