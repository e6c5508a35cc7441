/*
 * Loads a stage's StageInfo asset by id, so id "01" reads "Assets/ST001/01/StageInfo". load maps
 * the result to its Background sprite.
 */
using System;
using Davinci.Unity;
using UnityEngine;
using Zalriro.Helper;
using UniRx;

namespace Zalriro
{
	public class StageLoader
	{
		public static IObservable<Sprite> load(string id)
		{
			return loadInfo(id).Select((x)=>x.Background);
		}

		public static IObservable<StageInfo> loadInfo(string id)
		{
			return EtcHelper.LoadResourceAsync<StageInfo>("Assets/ST001/"+id+"/StageInfo");
		}
	}
}
