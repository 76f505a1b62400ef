/*
 * Drives a store screen that listens to the static purchase and restore events on Game, shows a
 * status message for each, then after two seconds changes scene and hides the connecting overlay.
 * Handlers are attached in Start and removed in OnDestroy, so events raised before Start or after
 * destruction are not seen. A purchase-started event sets the status text and the scene to load,
 * and shows the overlay. Each outcome event starts the Finished coroutine. Public methods add,
 * remove or rewire store items in the table and ask it to lay itself out again.
 */
using UnityEngine;
using System.Collections;

public class StoreController : MonoBehaviour {

	#region Properties

	/**************************************************************
	 * Instance
	 * ************************************************************/
	private static StoreController _instance = null;
	/// <summary>
	/// Looks up the scene's StoreController on first access and caches it. Returns null when no
	/// instance exists.
	/// </summary>
	public static StoreController Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = GameObject.FindObjectOfType(typeof(StoreController)) as StoreController;
			}
			return _instance;
		}
	}

	// Set in the inspector, grey out if purchases in the queue.
	[SerializeField]
	private GameObject					connectingScreenOverlay = null;
	[SerializeField]
	private UILabel						status = null;
	[SerializeField]
	private GameObject					restoreButton = null;
	[SerializeField]
	private UIGrid						optionsGrid = null;
	[SerializeField]
	private UIScrollView				dragScrollView = null;
	[SerializeField]
	private UITable						tableContainer = null;

	private SceneController				sc = null;
	[SerializeField]
	private GameObject					shadyShypeStoreItemPrefab = null;
	[SerializeField]
	private GameObject					shadyHypeSpawnedStoreItem = null;
	[SerializeField]
	private GameObject					rapGodStoreOption = null;
	[SerializeField]
	private GameObject					kenModeStoreOption = null;

	/// <summary>
	/// Scene loaded by Finished. A null value skips the scene change.
	/// </summary>
	private string 						sceneOnFinish = "Level Select";
	#endregion

	// Use this for initialization
	void Start () {
		sc = FindObjectOfType (typeof(SceneController)) as SceneController;
		Game.PurchaseFailed += HandlePurchaseFailed;
		Game.PurchaseSuccess += HandlePurchaseSuccess;
		Game.PurchaseStarted += HandlePurchaseStarted;
		Game.PurchaseCanceled += HandlePurchaseCanceled;
		Game.RestoreFailed += HandleRestoreFailed;
		Game.RestoreSuccess += HandleRestoreSuccess;

		// No method here activates the restore button again.
		restoreButton.SetActive(false);
		optionsGrid.Reposition();
	}

	void OnDestroy () {
		Game.PurchaseFailed -= HandlePurchaseFailed;
		Game.PurchaseSuccess -= HandlePurchaseSuccess;
		Game.PurchaseStarted -= HandlePurchaseStarted;
		Game.PurchaseCanceled -= HandlePurchaseCanceled;
		Game.RestoreFailed -= HandleRestoreFailed;
		Game.RestoreSuccess -= HandleRestoreSuccess;
	}

	private void HandleRestoreSuccess()
	{
		status.text = "Purchases have been Restored..\nPlease wait...";
		StartCoroutine ("Finished");
	}

	private void HandleRestoreFailed()
	{
		status.text = "Could not Restore Purchases..\nPlease wait...";
		StartCoroutine ("Finished");
	}

	private void HandlePurchaseCanceled()
	{
		status.text = "Purchase Cancelled..\nPlease wait...";
		StartCoroutine ("Finished");
	}

	private void HandlePurchaseStarted(string displayText, string onFinishSceneName)
	{
		status.text = displayText;
		// This replaces the "Level Select" default for every later Finished call, including the
		// restore and cancel paths.
		sceneOnFinish = onFinishSceneName;
		connectingScreenOverlay.SetActive(true);
	}

	private void HandlePurchaseSuccess()
	{
		status.text = "Thank you! Enjoy your purchase!\nPlease wait..";
		StartCoroutine ("Finished");
	}

	private void HandlePurchaseFailed()
	{
		status.text = "Purchase Failed..\nPlease try again later..";
		StartCoroutine ("Finished");
	}

	/// <summary>
	/// The two-second wait keeps the status message readable before leaving. Each outcome event
	/// starts its own run, so two events within two seconds request two scene changes.
	/// </summary>
	IEnumerator Finished()
	{
		yield return new WaitForSeconds(2.0f);
		if (sceneOnFinish != null)
		{
			sc.ChangeSceneByName(sceneOnFinish);
		}

		// Case-insensitive substring match, so any scene name containing "gameplay" in any case
		// qualifies.
		if(SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY"))	//Hacky, but optimized for release constraints
		{
			GamePlay.Instance.ShowLevelEndPanel(false);
		}

		connectingScreenOverlay.SetActive(false);
	}

	/// <summary>
	/// Creates the spawned item from the prefab only once, under the table, and reuses it on later
	/// calls. Its local scale is reset to one after parenting.
	/// </summary>
	public void EnableVoiceOverOption(GameObject voiceOverOption)
	{
		voiceOverOption.SetActive(true);
		voiceOverOption.transform.parent.GetComponent<UIGrid>().enabled = true;

		if(shadyHypeSpawnedStoreItem == null)
		{
			shadyHypeSpawnedStoreItem = (GameObject)GameObject.Instantiate(shadyShypeStoreItemPrefab);
			shadyHypeSpawnedStoreItem.transform.parent = tableContainer.transform;
			shadyHypeSpawnedStoreItem.transform.localScale = Vector3.one;
			shadyHypeSpawnedStoreItem.name = "031. Shady Hype";
		}

		// Links the item's drag to the store scroll view, so dragging the item scrolls the list.
		shadyHypeSpawnedStoreItem.GetComponent<UIDragScrollView>().scrollView = dragScrollView;
		tableContainer.repositionNow = true;
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame. Afterwards the field compares equal to null,
	/// so a later EnableVoiceOverOption spawns a fresh item.
	/// </summary>
	public void DisableVoiceOverOption(GameObject voiceOverOption)
	{
		voiceOverOption.SetActive(false);
		voiceOverOption.transform.parent.GetComponent<UIGrid>().enabled = true;

		if(shadyHypeSpawnedStoreItem != null)
		{
			Destroy(shadyHypeSpawnedStoreItem);
		}
	}

	public void DestroyRapGodStoreOption()
	{
		Debug.Log("Destroying Rap God from the store.", rapGodStoreOption);
		Destroy(rapGodStoreOption);
		// Asks the table to lay itself out again so the destroyed entry leaves no gap.
		tableContainer.repositionNow = true;
	}

	public void DestroyKenModeStoreOption()
	{
		Destroy(kenModeStoreOption);
		tableContainer.repositionNow = true;
	}

	/// <summary>
	/// Points the spawned item's buy button at PrePurchase on this object with the string "SWSH".
	/// It labels the button "OWNED" or "FREE" from Game.OwnVoiceOver. Does nothing if no item is
	/// spawned.
	/// </summary>
	public void UpdateShadyHypeButtonState()
	{
		if(shadyHypeSpawnedStoreItem != null)
		{
			UIButtonMessage buyButton = shadyHypeSpawnedStoreItem.transform.Find("Button - BUY").GetComponent<UIButtonMessage>();
			buyButton.functionName  = "PrePurchase";
			buyButton.target = this.gameObject;
			buyButton.argumentToSend  = UIButtonMessage.ArgumentType.String;
			buyButton.stringParam  = "SWSH";
			shadyHypeSpawnedStoreItem.transform.Find("Button - BUY/Label - Product Name").GetComponent<UILabel>().text = Game.OwnVoiceOver ? "OWNED" : "FREE";
		}
	}
}
