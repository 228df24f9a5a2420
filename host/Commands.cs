// A player's hand: the commands the host reads from standard input, one a line (tap, touch, drag, wait, show).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Commands
{
	/// <summary>Game time the host lets pass after each command.</summary>
	public const float SettleSeconds = 1f;

	/// <summary>Runs one command line; false for quit.</summary>
	public static bool Run(string line) {
		// Splitting on runs of spaces and tabs with empty entries dropped makes a blank or
		// all-whitespace line a no-op, and reading goes on.
		string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) {
			return true;
		}
		switch (words[0]) {
		case "quit":
			return false;
		case "tap":
			// The argument is every word after the second, rejoined with single spaces, so "tap
			// Label.Set a  b" passes "a b". A missing Type.Method reaches Tap as "" and gets its
			// usage line.
			Tap(words.Length > 1 ? words[1] : "", words.Length > 2 ? string.Join(" ", words.Skip(2)) : null);
			break;
		case "touch":
		case "drag":
			// touch and drag are one command. A word that does not parse makes the whole command
			// print its usage; Drag drops an odd last number.
			float[] xy = words.Skip(1).Select(Number).ToArray();
			if (xy.Any(float.IsNaN)) {
				Console.WriteLine(words[0] + ": x y ...");
				return true;
			}
			Drag(xy);
			break;
		case "wait":
			float seconds = words.Length > 1 ? Number(words[1]) : float.NaN;
			if (float.IsNaN(seconds)) {
				Console.WriteLine("wait: seconds");
				return true;
			}
			Engine.RunSeconds(seconds);
			// wait and show return before the settle below, so wait runs exactly the seconds given
			// and show lets no time pass.
			return true;
		case "show":
			Console.Write(Show());
			return true;
		default:
			Console.WriteLine("unknown command: " + words[0]);
			return true;
		}
		Engine.RunSeconds(SettleSeconds);
		return true;
	}

	/// <summary>The number a command gives in a word (NaN where the word is none).</summary>
	static float Number(string word) {
		float number;
		// Invariant culture, so "0.5" parses the same under any host locale.
		return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : float.NaN;
	}

	/// <summary>Sends Method to the active object holding a Type component (else to the active object named Type), as a tapped
	/// NGUI button does; Type#n.Method to the nth of them (from 1), in the order the scene holds them.</summary>
	public static void Tap(string typeAndMethod, string arg = null) {
		int dot = typeAndMethod.LastIndexOf('.');
		if (dot < 0) {
			Console.WriteLine("tap: Type.Method [arg]");
			return;
		}
		// Searching back from the dot keeps a '#' after it out of the type part: "Shop#2.OnClick"
		// gives type Shop, n 2, method OnClick. A non-number between '#' and '.' throws from
		// int.Parse.
		int hash = typeAndMethod.LastIndexOf('#', dot);
		string typeName = typeAndMethod.Substring(0, hash < 0 ? dot : hash), method = typeAndMethod.Substring(dot + 1);
		int n = hash < 0 ? 1 : int.Parse(typeAndMethod.Substring(hash + 1, dot - hash - 1), CultureInfo.InvariantCulture);
		Component target = Targets(typeName).Skip(n - 1).FirstOrDefault();
		if (target == null) {
			Console.WriteLine("tap: no active " + typeName + (hash < 0 ? "" : " #" + n));
			return;
		}
		// RequireReceiver makes Unity log an error when no script on the target has the method.
		target.SendMessage(method, Argument(target.GetType(), method, arg), SendMessageOptions.RequireReceiver);
	}

	/// <summary>The active components of that type (else the active objects of that name, each by its first script), in the order
	/// the scene holds them: its root objects as they were made, each with its children in order.</summary>
	public static Component[] Targets(string typeName) {
		Component[] all = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null)
			.SelectMany(g => g.GetComponentsInChildren<Component>()).ToArray();
		// Matched by the short type name only, so same-named types in different namespaces both
		// match.
		Component[] typed = all.Where(c => c.GetType().Name == typeName).ToArray();
		return typed.Length > 0 ? typed : all.OfType<MonoBehaviour>().Where(c => c.name == typeName).GroupBy(c => c.gameObject).Select(g => g.First()).ToArray();
	}

	/// <summary>The typed argument as the receiving method takes it (a number, a flag or a string).</summary>
	static object Argument(Type type, string method, string arg) {
		// Walking up from the runtime type with DeclaredOnly lets the most derived one-parameter
		// method decide the type. With no arg, null is sent. Convert.ChangeType throws when the
		// word does not fit, e.g. "abc" for an int.
		for (; arg != null && type != null; type = type.BaseType) {
			MethodInfo m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.FirstOrDefault(x => x.Name == method && x.GetParameters().Length == 1);
			if (m != null) {
				return Convert.ChangeType(arg, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture);
			}
		}
		return arg;
	}

	/// <summary>Feeds one finger through the points (x y pairs) over the next frames, and runs them.</summary>
	public static void Drag(params float[] xy) {
		// Integer halving drops an odd last number.
		Vector2[] points = new Vector2[xy.Length / 2];
		for (int i = 0; i < points.Length; i++) {
			points[i] = new Vector2(xy[2 * i], xy[2 * i + 1]);
		}
		Input.Feed(points);
		Engine.RunUntil(() => !Input.pending);
	}

	/// <summary>The screen of a headless engine: the loaded scene, its open windows and its visible labels and sprites.</summary>
	public static string Show() {
		StringBuilder sb = new StringBuilder("scene " + Application.loadedLevel + "\n");
		foreach (MonoBehaviour w in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()) {
			if (w is DialogBase || w is Popup || w is PopupContents || w is Beldarel.Alert) {
				sb.Append("  window " + Path(w.transform) + " (" + w.GetType().Name + ")\n");
			}
			if (w is Tutorial) {
				foreach (Transform step in w.transform) {
					if (step.gameObject.activeSelf) {
						sb.Append("  window " + Path(step) + " (Tutorial step)\n");
					}
				}
			}
		}
		foreach (UIWidget w in UnityEngine.Object.FindObjectsOfType<UIWidget>()) {
			// Disabled or fully transparent widgets are left out.
			if (!w.enabled || w.alpha <= 0f) {
				continue;
			}
			if (w is UILabel && ((UILabel)w).text != "") {
				sb.Append("  label " + Path(w.transform) + ": " + ((UILabel)w).text + "\n");
			} else if (w is UISprite && ((UISprite)w).spriteName != "") {
				sb.Append("  sprite " + Path(w.transform) + ": " + ((UISprite)w).spriteName + "\n");
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Full path from the root, e.g. "UI Root (2D)/Camera/Anchor/Title".
	/// </summary>
	static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }
}
