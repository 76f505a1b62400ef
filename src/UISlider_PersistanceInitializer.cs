/*
 * Restores a UISlider's value from PlayerPrefs under registryFloatName, or uses defaultValue when
 * nothing is stored, at start or on each enable as execute selects.
 */
using UnityEngine;

[RequireComponent(typeof(UISlider))]
public class UISlider_PersistanceInitializer : MonoBehaviour
{
	private UISlider slider = null;

	public enum ExecutionType { OnStart, OnEnable };

	public ExecutionType execute = ExecutionType.OnEnable;

	public string registryFloatName = string.Empty;

	[SerializeField]
	private float defaultValue = 1;

	private void Awake()
	{
		slider = GetComponent<UISlider>();

		if(execute == ExecutionType.OnStart)
		{
			Execute();
		}
	}

	private void Start()
	{
		if (execute == ExecutionType.OnStart)
		{
			Execute();
		}
	}

	

	private void OnEnable()
	{
		if (execute == ExecutionType.OnEnable)
		{
			Execute();
		}
	}

	private void Execute()
	{
		slider.value = PlayerPrefs.GetFloat(registryFloatName, defaultValue);
	}

	/// <summary>
	/// Saves the current value under the same key so the next restore picks it up.
	/// </summary>
	private void OnValueChanged()
	{
		PlayerPrefs.SetFloat(registryFloatName, slider.value);
	}
}
