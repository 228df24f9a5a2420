/*
 * Plays one particle prefab at world positions. A pooled instance that has finished is reused, and
 * when none is free a new child instance is created and added to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 同じパーティクルを使いまわして、指定の位置で再生する
/// </summary>
public class ParticlePool : MonoBehaviour
{
	[SerializeField]
	private ParticleSystem particlePrefab;

	private List<ParticleSystem> pool = new List<ParticleSystem>();

	/// <summary>
	/// wait秒後にワールド座標positionで再生する
	/// </summary>
	public void Play(Vector3 position, float wait)
	{
		StartCoroutine(PlayCoroutine(position, wait));
	}

	IEnumerator PlayCoroutine(Vector3 position, float wait)
	{
		// A wait of zero or less plays in the same frame as the call.
		if (wait > 0f)
		{
			yield return new WaitForSeconds(wait);
		}

		// Destroyed entries and instances still playing are skipped, so overlapping plays each get
		// their own instance.
		ParticleSystem particle = pool.Find(p => p != null && !p.IsAlive());
		if (particle == null)
		{
			particle = Instantiate(particlePrefab) as ParticleSystem;
			particle.transform.parent = transform;
			particle.transform.localScale = Vector3.one;
			pool.Add(particle);
		}
		particle.transform.position = position;
		particle.Play();
	}
}
