using System;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zalriro;

namespace Example
{
	/// <summary>
	/// The host: starts the server stand-in, loads "Title", runs frames and takes one command a
	/// line from standard input ("tap NAME", "show") until the input ends.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			var statePath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "state.json");
			var server = new GameServerStandIn(statePath, 0);
			server.start();
			GameConfig.Server_Url = "http://127.0.0.1:" + server.Port + "/";

			// The device's saved PlayerPrefs: a file beside the built program.
			PlayerPrefs.FilePath = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
			Scenes.registerAll();
			SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene: " + scene.name);
			SceneManager.LoadScene("Title");
			// The Title logs in; on a busy machine the first answer can take longer than a settle.
			EngineHost.runUntil(() => SceneManager.GetActiveScene().name is not ("" or "Title"));
			settle();

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var words = line.Trim().Split(' ', 2);
				if (words[0] == "tap" && words.Length == 2)
				{
					tap(words[1]);
				}
				else if (words[0] == "show")
				{
					show();
				}
				else if (words[0].Length > 0)
				{
					Console.WriteLine("commands: tap NAME, show");
				}
				settle();
			}
			server.stop();
		}

		private static void settle()
		{
			// Frames run for half a second of real time, so server answers arrive.
			EngineHost.runUntil(() => false, 0.5);
		}

		private static void tap(string name)
		{
			var button = reachable().FirstOrDefault(x => x.name == name);
			Console.WriteLine(button != null && button.click() ? "tapped " + name : "no active button " + name);
		}

		/// <summary>
		/// The buttons a tap can hit: interactable and not scaled to zero. An open MessageBox covers
		/// the screen, so then only its own buttons.
		/// </summary>
		private static Button[] reachable()
		{
			var dialog = UnityEngine.Object.FindObjectOfType<MessageBox>();
			return UnityEngine.Object.FindObjectsOfType<Button>().Where(x => x.interactable && x.transform.lossyScale.x != 0 && x.transform.lossyScale.y != 0
				&& (dialog == null || !dialog.IsOpen || isInside(x.transform, dialog.transform))).ToArray();
		}

		private static bool isInside(Transform child, Transform parent)
		{
			for (var t = child; t != null; t = t.parent)
			{
				if (t == parent) return true;
			}
			return false;
		}

		private static void show()
		{
			Console.WriteLine("[" + SceneManager.GetActiveScene().name + "]");
			foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>().Where(x => x.text.Length > 0))
			{
				Console.WriteLine("  " + text.name + ": " + text.text.Replace("\n", " / "));
			}
			Console.WriteLine("  buttons: " + string.Join(", ", reachable().Select(x => x.name)));
			var dialog = UnityEngine.Object.FindObjectOfType<MessageBox>();
			if (dialog != null && dialog.IsOpen)
			{
				Console.WriteLine("  dialog: " + dialog.TitleText + " - " + dialog.MessageText.Replace("\n", " / "));
			}
		}
	}
}
