/*
 * Shows the result of a Facebook login and defines a queued confirmation-dialog type. The success
 * and failure coroutines both wait, one frame at a time, until the current scene name no longer
 * contains "Splash", then wait another half second. They then hide the FBDIALOG loading object and
 * show a confirmation dialog that closes itself via CloseConfirmationDialog. The success path
 * hides the loading object before it starts waiting, and the failure path hides it only after.
 * CustomConfirmationDialog bundles every dialog setting and hands itself to
 * Game.Instance.ShowQueuedDialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NativeToolbox;
using Prime31;

public partial class Game : MonoBehaviour
{
    /// <summary>
    /// A coins value of 0 means no reward, so the text only asks the player to log in tomorrow; any
    /// other value is added to Coins and named in the text, e.g. 50 gives "You just earned 50
    /// coins...".
    /// </summary>
    IEnumerator DoFacebookLoginSuccessfulForCoins(string userName, int coins)
    {
        CloseFBDialog();//hide loading
        
        // Checked once per frame, so the dialog never appears while a splash scene is still
        // current.
        while (SceneController.CurrentSceneName.Contains("Splash"))//scene is done loading
           {
           	yield return new WaitForEndOfFrame();
           }
        yield return new WaitForSeconds(0.5f);

        string confirmationText = string.Empty;

    	if (coins == 0)
                confirmationText = "You are connected with Facebook, " + userName + "! Your scores will now be synced and accessible on all your devices. Log in again tomorrow to get free coins!";
            else
            {
                confirmationText = "You just earned " + coins + " coins for connecting with Facebook, " + userName + "! Your scores will now be synced and accessible on all your devices.";
                Coins += coins;
            }

        ShowConfirmationDialog(confirmationText, "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, false);
    }
    
    /// <summary>
    /// Returns at once; the coroutine does the waiting and shows the dialog later.
    /// </summary>
    public void FacebookLoginFailed(string errorMessage)
    {
        StartCoroutine(DoFacebookLoginFailed(errorMessage));
    }
    IEnumerator DoFacebookLoginFailed(string errorMessage)
    {
    	while (SceneController.CurrentSceneName.Contains("Splash"))//scene is done loading
           {
           	yield return new WaitForEndOfFrame();
           }
        yield return new WaitForSeconds(0.5f);
        
        // Unlike the success path, the loading object stays visible through the whole wait.
        CloseFBDialog();//hide loading
        
        string confirmationText = "There was a problem signing in to Facebook. Please try again.";
        ShowConfirmationDialog(confirmationText, "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, false);
    }

    public void CloseFBDialog()
    {
        // Only deactivated, not destroyed, so the same object can be shown again for a later
        // login.
        FBDIALOG.SetActive(false);
    }

    /// <summary>
    /// Holds all settings for one dialog so it can be queued and shown later rather than displayed
    /// immediately.
    /// </summary>
    [Serializable]
	public class CustomConfirmationDialog
	{
		public string text;
		public string subText;
		public string functionName;
		public string cancelFunction;
		public bool showCancelButton;
		public bool showOverlay;
		public bool showOkButton;
		public GameObject target;
		public GameObject cancelTarget;
		public int yPos;
		public object parameter;										// basically a placeholder argument to be sent to the function to perform if "okay" is pressed.

		public UIButtonMessage.ArgumentType argType;					// the argument type for the button message

		/// <summary>
		/// Only the first six arguments are required; by default the cancel button, overlay and OK
		/// button are shown, cancel calls CloseConfirmationDialog, cancelTarget is null and yPos is
		/// 0.
		/// </summary>
		public CustomConfirmationDialog(	string text, 
											string subText, 
											string functionName, 
											GameObject target, 
											object parameter, 
											UIButtonMessage.ArgumentType argType,											
											bool showCancelButton = true, 
											string cancelFunction = "CloseConfirmationDialog", 
											GameObject cancelTarget = null, 
											int yPos = 0,
											bool showOverlay = true,
											bool showOkButton = true)
		{
			this.text = text;	
			this.subText = subText;									
			this.functionName = functionName;
			this.cancelFunction = cancelFunction;
			this.showCancelButton = showCancelButton;
			this.showOverlay = showOverlay;
			this.showOkButton = showOkButton;
			this.target = target;
			this.cancelTarget = cancelTarget;
			this.yPos = yPos;
			this.parameter = parameter;
			this.argType = argType;
		}

		/// <summary>
		/// Requires Game.Instance to exist; the dialog goes through the game's queue instead of
		/// being drawn here.
		/// </summary>
		public void Show()
		{
			Game.Instance.ShowQueuedDialog(this);
		}
	}
}
