/*
 * Keeps a static table of Japanese and English strings by id, loaded from the tab-separated
 * StringTable resource when the class is first used. The first line is a header, and each other
 * line holds an id, a Japanese cell and an English cell, with \n escapes turned into newlines. get
 * picks the column that matches the system language.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Zalriro
{
	public class Translator
	{
		private enum HeaderElements
		{
			Id,
			Japanese,
			English,
		}

		static Translator()
		{
			clear();
			loadFromFile("StringTable");
		}

		public static string[] Headers { get; set; }

		public static Dictionary<string, List<string>> WordList { get; set; }

		public static void clear()
		{
			WordList = new Dictionary<string, List<string>>();
		}

		private static void parseLine(string line)
		{
			var elements = line.Split('\t');
			// Blank lines, including the one left by the appended newline, split into a single
			// element and are skipped.
			if (elements.Length == 1)
			{
				//変なとこ
				return;
			}
			if (elements.Length != Headers.Length)
			{
				Debug.logger.Log(LogType.Error, "Elements length missmatch. ID: " + elements[0]);
				// A missing cell reads as "-", the untranslated mark, so it falls back to Japanese.
				elements = elements.Concat(Enumerable.Repeat("-", Math.Max(0, Headers.Length - elements.Length))).ToArray();
			}
			// A repeated id replaces the earlier row.
			Debug.logger.Log("Insert Key: " + elements[(int) HeaderElements.Id]);
			//escape.
			WordList[elements[(int) HeaderElements.Id]] = new List<string>() {elements[(int) HeaderElements.Japanese].Replace("\\n", "\n"), elements[(int) HeaderElements.English].Replace("\\n", "\n")};
		}

		private static void parseText(List<string> lines)
		{
			Headers = lines[0].Split('\t');
			lines.RemoveAt(0);
			foreach (string line in lines)
			{
				parseLine(line);
			}
		}

		public static void loadFromTextAsset(TextAsset textAsset)
		{
			var text = textAsset.text;
			// Removing CR lets Windows line endings parse. Trimming and then adding one newline
			// gives every row the same ending.
			text = text.Trim().Replace("\r", string.Empty) + "\n";
			parseText(text.Split('\n').ToList());
		}

		public static void loadFromFile(string path)
		{
			Debug.logger.Log("Load from " + path);
			loadFromTextAsset(Resources.Load<TextAsset>(path));
		}

		private static int getSupportedLanguage()
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Japanese:
					return (int) HeaderElements.Japanese; //1
			}
			return (int) HeaderElements.English; //2
		}

		public static string get(string id)
		{
			return get(getSupportedLanguage(), id);
		}

		public static string get(int language, string id)
		{
			List<string> result = new List<string>();
			WordList.TryGetValue(id, out result);
			// TryGetValue leaves result null when the id is missing, and in that case the id
			// itself is returned.
			if (result == null)
			{
				Debug.logger.Log(LogType.Error, "Key not found: " + id);
				return id;
			}
			// Language 1 reads index 0 and language 2 reads index 1. A "-" cell falls back to
			// Japanese, so the row X, はい, - returns はい on an English system.
			string s = result[language - 1];
			return s != "-" ? s : result[0];
		}
	}
}
