/*
 * Builds a debug panel from GameDevTools by reflection: in debug builds each public parameterless
 * method gets a button, labelled from its name, that invokes it when clicked. In other builds the
 * dev button, screen and this component are destroyed. Update refreshes a readout of a few game
 * values each frame, and ShowDevTools and HideDevTools switch between the button and the panel,
 * pausing and resuming a running game.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Reflection;
using System.Text.RegularExpressions;

public class GameDevToolsGUI : MonoBehaviour
{
	[SerializeField]
	private GameObject devScreen;
	
	[SerializeField]
	private GameObject devButton;

	[SerializeField]
	private GameObject buttonPrefab;

	[SerializeField]
	private GameObject devParent;

	[SerializeField]
	private UILabel debugLabel;

	
	private void Awake()
	{
		if (Debug.isDebugBuild)
		{
			devButton.SetActive(true);
			devScreen.SetActive(false);
		}
		else
		{
			Destroy(devButton);
			Destroy(devScreen);
			Destroy(this);
		}

		// GetMethods also returns the public methods inherited from object, which are skipped by
		// name prefix.
		foreach (MethodInfo method in typeof(GameDevTools).GetMethods())
		{
			
			if (method.Name.StartsWith("Equals", StringComparison.InvariantCultureIgnoreCase) || method.Name.StartsWith("GetHashCode", StringComparison.InvariantCultureIgnoreCase) || method.Name.StartsWith("GetType", StringComparison.InvariantCultureIgnoreCase) || method.Name.StartsWith("ToString", StringComparison.InvariantCultureIgnoreCase))
				continue;
			
			ParameterInfo[] methParams = method.GetParameters();
			// A click invokes the tool with no arguments, so a tool that takes some gets no button.
			if (methParams.Length > 0)
				continue;
			
			// The prefab's first child must carry both the UIButton and the UILabel used below.
			GameObject newButton = NGUITools.AddChild(devParent, buttonPrefab);
			
			newButton.name = method.Name;

			UIButton btn = newButton.transform.GetChild(0).GetComponent<UIButton>();

			EventDelegate.Add(btn.onClick, 
				delegate() { 
					// The method is looked up again by the button object's name, set to
					// method.Name above, so renaming that object breaks the click.
					string funcName = btn.transform.parent.gameObject.name;
					
					// Static methods are invoked with no target and no arguments.
					if (method.IsStatic)
					{
						typeof(GameDevTools).GetMethod(funcName).Invoke(null, null);
					}
					else
					{
						typeof(GameDevTools).GetMethod(funcName).Invoke(typeof(GameDevTools), null);
					}
				});
				
			UILabel lab = newButton.transform.GetChild(0).GetComponent<UILabel>();
			// A space goes in only between a lowercase and an uppercase letter, e.g.
			// "BeatLevelInKenMode" becomes "Beat Level In Ken Mode" and "UnlockPhenomenalRound2"
			// becomes "Unlock Phenomenal Round2".
			lab.text = Regex.Replace(method.Name, "([a-z])([A-Z])", "$1 $2");
		}
	}

	private void Update()
	{
		debugLabel.text = string.Format("RN: {0}\nSuper Power Pack: {1}\nReward: {2}\nDropped Coins: {3}", GamePlay.RN, Game.HasSuperPowerPack, GamePlay.selectedReward, Game.DroppedCoins);
	}
	
	private void ShowDevTools()
	{
		devScreen.SetActive(true);
		devButton.SetActive(false);

		// Gameplay is paused only if a game is running; HideDevTools resumes under the same check.
		if (GamePlay.GameInProgress)
		{
			GamePlay.Instance.Pause();
		}
	}
	
	private void HideDevTools()
	{
		devScreen.SetActive(false);
		devButton.SetActive(true);
		
		if (GamePlay.GameInProgress)
		{
			GamePlay.Instance.UnPause();
		}
	}
}
