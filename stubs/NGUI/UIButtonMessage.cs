// Stand-in for the game's customised NGUI UIButtonMessage (headless): a click sends functionName to target with the chosen argument.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    /// <summary>Which argument goes with the message: none, stringParam or intParam.</summary>
    public enum ArgumentType { None, String, Integer }

    public GameObject target;
    public string functionName;
    public ArgumentType argumentToSend;
    public int intParam;
    public string stringParam;

    /// <summary>What NGUI calls on a tap: SendMessage(functionName[, argument]) to target, or to this object when target is
    /// unset (a blank placeholder the scene loader put there counts as unset).</summary>
    public void OnClick()
    {
        if (!enabled || string.IsNullOrEmpty(functionName)) return;
        GameObject go = target != null && !target.isBlank ? target : gameObject;
        switch (argumentToSend)
        {
            case ArgumentType.String: go.SendMessage(functionName, stringParam, SendMessageOptions.DontRequireReceiver); break;
            case ArgumentType.Integer: go.SendMessage(functionName, intParam, SendMessageOptions.DontRequireReceiver); break;
            default: go.SendMessage(functionName, SendMessageOptions.DontRequireReceiver); break;
        }
    }
}
