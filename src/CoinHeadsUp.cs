/*
 * Shows a short floating message, such as a multiplier, above the ground under the player's
 * character. Show and ShowReward both start Starting, and ShowReward also turns on the particle
 * effect. Starting places the panel, fades it in over 0.25 s, holds it for one second, then fades
 * it out and stops the effect.
 */
using System.Collections;
using UnityEngine;

public class CoinHeadsUp : MonoBehaviour
{
    [SerializeField]
    UILabel multiplier;
    [SerializeField]
    ParticleSystem effect;

    private UIPanel myPanel;

    void OnEnable()
    {
        effect.enableEmission = false;
        myPanel = GetComponent<UIPanel>();
        myPanel.alpha = 0f;
    }

    void Show(string message)
    {
        StartCoroutine(Starting(message));
    }

    void ShowReward(string message)
    {
        effect.enableEmission = true;
        StartCoroutine(Starting(message));
    }

    IEnumerator Starting(string message)
    {
        multiplier.text = message;
        // Clamping x to ±1.6 keeps the text inside the view when the character stands near a
        // screen edge.
        float xPos = Mathf.Clamp(GamePlay.cachedCharacter.position.x, -1.6f, 1.6f);
        Vector3 top = Camera.main.WorldToViewportPoint(new Vector3(xPos, (Camera.main.ViewportToWorldPoint(Vector3.up)).y, 0f));
        RaycastHit2D hit = Physics2D.Raycast(Camera.main.ViewportToWorldPoint(top), Vector3.down);
        // do a raycast from 1,1 towards the ground to find out where we should position this text
        if (hit.collider != null)
        {
            // Places the text 0.3 units above the surface that was hit. When nothing is hit, a
            // fixed height of -0.5 is used.
            transform.position = new Vector3(xPos, hit.point.y + 0.3f, 0f);
        }
        else
        {
            transform.position = new Vector3(xPos, -0.5f, 0f);
        }
        // A message starting with "x" or "X" is drawn at double size.
        if (message.ToLower().StartsWith("x"))
        {
            transform.localScale = new Vector3(2f, 2f, 1f);
        }
        else
        {
            transform.localScale = Vector3.one;
        }
        TweenAlpha.Begin(gameObject, 0.25f, 1f);
        yield return new WaitForSeconds(1f);
        TweenAlpha.Begin(gameObject, 0.25f, 0f);
        effect.enableEmission = false;
    }

}
