using UnityEngine;

/// <summary>
/// Holds its label, icon and icon names, but Start and LateUpdate are empty.
/// </summary>
public class BulletHUD : MonoBehaviour 
{

	public UILabel label;
	public UISprite bulletIcon;
	
	public string slowBulletIconName;
	public string fastBulletIconName;

	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void LateUpdate () 
	{

	}

}
