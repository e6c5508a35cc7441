/*
 * Deactivates TutorialObjects once every listed executer's IsTutorialEnd has turned true.
 * Executers that have already finished count too, because each property sends its current value on
 * subscribe.
 */
using Davinci.Unity;
using UniRx;
using System.Linq;
using Davinci.Unity.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zalriro
{
	public class TutorialObjectsDeactivator : MyMonoBehaviour
	{
		[SerializeField]
		private List<TutorialExecuter> Executors;

		private void Start()
		{
			Executors.Select(x => x.IsTutorialEnd.Where(a => a).Take(1)).WhenAll()
			.Subscribe((_) =>
				{
					UniqueComponent<TutorialObjects>.Instance.deactivate();
				}
			).AddTo(this);
		}
	}
}
