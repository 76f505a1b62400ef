/*
 * Counts taps on the options title in a static counter shared by every instance. Every tenth tap
 * resets the count and shows a dialog.
 */
using UnityEngine;

public class EasterEggController : MonoBehaviour
{

	static int optionsTitleTapCount = 0;
	public void TappedOnOptionsTitleText() {
		optionsTitleTapCount++;
		if( optionsTitleTapCount>=10 ) 
		{
			optionsTitleTapCount=0;
			ShowOptionsScreenEasterEgg();
		}
	}
	
	private void ShowOptionsScreenEasterEgg() {
		Game.Instance.ShowSimpleDialog("Everything is running smoothly (Code L)");
	}
}
