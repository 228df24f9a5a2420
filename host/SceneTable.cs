// The scene table: for each scene number the game loads, what Unity would build from that scene (the game components at its root,
// the objects the code finds by name, and the content of the prefabs the code relies on). No positions, art or layout.
using UnityEngine;

public static class SceneTable
{
	public static void Register() {
		Engine.RegisterScene(0, () => new GameObject("Boot").AddComponent<Boot>());
	}
}
