// The start: does Unity's part and no more. Registers the scene table, builds scene 0 (Boot), runs frames printing the log,
// then reads a player's commands from standard input.
using System;
using UnityEngine;

public static class Program
{
	public static void Main() {
		SceneTable.Register();
		Engine.LoadScene(0);
		Engine.RunSeconds(Commands.SettleSeconds);
		string line;
		while ((line = Console.ReadLine()) != null && Commands.Run(line)) {
		}
		LocalNotificationManager.GetInstance().Flush();
		PlayerPrefs.Save();
	}
}
