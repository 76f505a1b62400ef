/*
 * Sorts the screen into one of three aspect-ratio buckets whenever its width or height changes,
 * and stores the ratio and bucket in static fields. On narrower screens it shrinks every transform
 * in resizeObjects to fourByTreeScale. It runs in edit mode too, and root is read lazily from the
 * instance set in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(UIRoot)), ExecuteInEditMode]
public class GameAspect : MonoBehaviour
{	
	public enum Ratio
	{
		fourByTree,
		treeByTwo,
		sixTeenByNine
	}

	public static Ratio currentRatio;
	public static float aspect { get; private set; }
	public static UIRoot root
	{
		get
		{
			// Depends on Awake having stored mInst first; the UIRoot is looked up once and cached.
			if (mRoot == null)
				mRoot = mInst.GetComponent<UIRoot>();
			return mRoot;
		}
	}
	
	public Transform[] resizeObjects;
	public Vector3 fourByTreeScale = new Vector3(0.9f, 0.9f, 0.9f);

	private static UIRoot mRoot;
	private float lastWidth, lastHeight;
	private static GameAspect mInst;

	void Awake()
	{
		mInst = this;
	}
	
	void Update()
	{
		// Both last values start at 0, so the first Update always computes the ratio.
		if (lastWidth != Screen.width || lastHeight != Screen.height)
		{
			aspect = (float)Screen.width / (float)Screen.height;
	
			// For example, 1920x1080 gives 1.78 (sixTeenByNine), 960x640 gives 1.5 (treeByTwo) and
			// 1024x768 gives 1.33 (fourByTree, scaled down).
			if (aspect >= 1.7f)
			{
				currentRatio = Ratio.sixTeenByNine;
				for (int i = 0, imax = resizeObjects.Length; i < imax; i++)
					resizeObjects[i].localScale = Vector3.one;	
			}
			else if (aspect >= 1.5f)
			{
				currentRatio = Ratio.treeByTwo;
				for (int i = 0, imax = resizeObjects.Length; i < imax; i++)
					resizeObjects[i].localScale = Vector3.one;
			}
			else
			{
				currentRatio = Ratio.fourByTree;
				for (int i = 0, imax = resizeObjects.Length; i < imax; i++)
					resizeObjects[i].localScale = fourByTreeScale;
			}
			lastWidth = Screen.width;
			lastHeight = Screen.height;
		}
	}
}
