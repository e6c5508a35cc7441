using System;
using System.IO;
using System.Linq;
using Example;
using GameServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Zalriro;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalriro.Tests
{
	/// <summary>
	/// One test's game: a fresh engine, the server stand-in on loopback with the example state
	/// (edited by the test), and the example's scene builders.
	/// </summary>
	public sealed class TestGame : IDisposable
	{
		public GameServerStandIn Server { get; }

		public TestGame(Action<JObject> edit = null)
		{
			EngineHost.reset();
			var state = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "state.json")));
			// The example's promotion would open over every main menu; a test that wants one sets it.
			login(state)["CommercialEvent"] = new JArray();
			edit?.Invoke(state);
			this.Server = new GameServerStandIn(state, 0);
			this.Server.start();
			GameConfig.Server_Url = "http://127.0.0.1:" + this.Server.Port + "/";
			Scenes.registerAll();
		}

		/// <summary>The login section of the state, for edits.</summary>
		public static JObject login(JObject state) => (JObject)state["login"];

		/// <summary>A login's promotion list with one promotion, CM1.</summary>
		public static JArray promotion() => new JArray(new JObject { ["Id"] = "CM1", ["Title"] = "お知らせ", ["Description"] = "セール中" });

		public static string Scene => SceneManager.GetActiveScene().name;

		/// <summary>Loads Title and runs frames until the login has moved on to the prologue.</summary>
		public TestGame start()
		{
			SceneManager.LoadScene("Title");
			Assert.True(EngineHost.runUntil(() => Scene == "Prologue"), "login did not reach the prologue");
			return this;
		}

		/// <summary>Loads a scene and runs frames until it has started.</summary>
		public static void load(string scene, int frames = 3)
		{
			SceneManager.LoadScene(scene);
			EngineHost.run(frames);
		}

		/// <summary>Clicks the active button of that name, then runs a frame.</summary>
		public static bool tap(string name)
		{
			var button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(x => x.name == name);
			var clicked = button != null && button.click();
			EngineHost.step();
			return clicked;
		}

		/// <summary>The text of the active Text of that name.</summary>
		public static string text(string name) =>
			UnityEngine.Object.FindObjectsOfType<Text>().First(x => x.name == name).text;

		public static MessageBox Dialog => MessageBox.Instance;

		public void Dispose()
		{
			this.Server.stop();
		}
	}
}
