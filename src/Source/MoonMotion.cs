/*
 * Moves the moon sprite around the earth sprite each frame and switches its draw depth to fake an
 * orbit.
 */
using System.Collections;
using UnityEngine;

public class MoonMotion : MonoBehaviour
{
	[SerializeField]
	private UISprite uisEarth;

	[SerializeField]
	private UISprite uisMoon;

	[SerializeField]
	private float speed = 0.0833333358f;

	[SerializeField]
	private float value_x = 200f;

	[SerializeField]
	private float value_y = 50f;

	private void OnEnable()
	{
		StartCoroutine(MoonAction());
	}

	private IEnumerator MoonAction()
	{
		float t = 13f;
		Vector3 center = uisEarth.gameObject.transform.localPosition;
		while (uisMoon.gameObject != null)
		{
			// x and y use the same sine, so the moon moves along a slanted line. The default speed
			// of 1/12 gives a 24-second period.
			uisMoon.gameObject.transform.localPosition = new Vector3(center.x + value_x * Mathf.Sin(speed * t * Mathf.PI), center.y + value_y * Mathf.Sin(speed * t * Mathf.PI), center.z);
			// A negative cosine draws the moon above the earth; otherwise it goes behind.
			if (Mathf.Cos(speed * t * Mathf.PI) < 0f)
			{
				uisMoon.depth = uisEarth.depth + 1;
			}
			else
			{
				uisMoon.depth = uisEarth.depth - 1;
			}
			t += Time.deltaTime;
			yield return null;
		}
	}
}
