/*
 * Coroutine helpers driven by time. RateTime reports progress from 0 to 1 over a duration, and
 * DeltaTime passes frame times to a callback until it returns false; both first wait a delay of
 * any type that converts to float. The keyed overloads run on one hidden runner object that
 * survives scene loads and is created on first use. They record each routine by key, so starting
 * the same key again, or calling Stop, ends the earlier routine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Piyo
{
	/// <summary>
	/// 時間で進むコルーチンの補助
	/// </summary>
	public class Coroutine
	{
		/// <summary>
		/// キー付きのコルーチンを動かす裏方
		/// </summary>
		private class Runner : MonoBehaviour
		{
		}

		private static Runner runner;
		private static Dictionary<string, UnityEngine.Coroutine> running = new Dictionary<string, UnityEngine.Coroutine>();

		/// <summary>
		/// delay 秒待ってから sec 秒かけて、進み具合（0～1）を毎フレーム rate に渡す
		/// </summary>
		public static IEnumerator RateTime<T>(T delay, float sec, Action<float> rate) {
			yield return Delay(delay);
			// rate gets time divided by sec once a frame and always ends on exactly 1; with sec at
			// 0 or less the loop is skipped and only 1 is sent.
			for (float time = 0.0f; time < sec; time += Time.deltaTime) {
				rate(time / sec);
				yield return null;
			}
			rate(1.0f);
		}

		/// <summary>
		/// delay 秒待ってから、func が false を返すまで毎フレーム経過時間を渡す
		/// </summary>
		public static IEnumerator DeltaTime<T>(T delay, Func<float, bool> func) {
			yield return Delay(delay);
			while (func(Time.deltaTime)) {
				yield return null;
			}
		}

		/// <summary>
		/// キー付きで自走させる（同じキーは Stop で止める）
		/// </summary>
		public static void RateTime<T>(string key, T delay, float sec, Action<float> rate) {
			Run(key, RateTime(delay, sec, rate));
		}

		public static void DeltaTime<T>(string key, T delay, Func<float, bool> func) {
			Run(key, DeltaTime(delay, func));
		}

		public static void Stop(string key) {
			UnityEngine.Coroutine c;
			if (runner != null && running.TryGetValue(key, out c) && c != null) {
				runner.StopCoroutine(c);
			}
			// The key is removed even when its routine has already finished or was never found.
			running.Remove(key);
		}

		private static void Run(string key, IEnumerator routine) {
			Stop(key);
			if (runner == null) {
				GameObject obj = new GameObject("Piyo.Coroutine");
				UnityEngine.Object.DontDestroyOnLoad(obj);
				runner = obj.AddComponent<Runner>();
			}
			running[key] = runner.StartCoroutine(routine);
		}

		/// <summary>
		/// A delay of 0 or less returns null, which waits a single frame when it is yielded.
		/// </summary>
		private static object Delay<T>(T delay) {
			float sec = Convert.ToSingle(delay);
			return sec > 0.0f ? new WaitForSeconds(sec) : null;
		}
	}
}
