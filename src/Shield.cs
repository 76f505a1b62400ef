/*
 * When an object tagged "EnemyBullet" enters this trigger, lowers the gameplay shield by
 * decreaseAmount and flashes this object from red back to white over one second.
 */
using UnityEngine;

public class Shield : MonoBehaviour {

	public float decreaseAmount = 1f;

	void OnTriggerEnter( Collider other )
	{
		if(other.gameObject.tag == "EnemyBullet")
		{
			Debug.Log("Shield trigger " + other.gameObject.tag);
			GamePlay.Instance.DecreaseShield( decreaseAmount );
			TweenColor.Begin( gameObject, 1f, Color.white ).from = Color.red;
		}
	}
}
