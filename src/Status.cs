/*
 * Fills a status bar from the gv instance. It writes the user name once and keeps the cat food and
 * limited cat food counts current through per-frame watches. The limited button is shown only
 * while that count is above zero. Both buttons play the "Button" sound: one opens the food shop
 * and the other shows a notice box.
 */
using Davinci.Unity;
using UnityEngine;
using UnityEngine.UI;
using Davinci.Unity.Utils.Extensions.UnityRx;
using Davinci.Unity.Utils;
using UniRx;
using Davinci.Unity.Utils.Extensions;
using UniRx.Triggers;
using System;

namespace Zalriro
{
	public class Status : MyMonoBehaviour
	{
		[SerializeField]
		private Text UserName;

		[SerializeField]
		private Text CatFood;

		[SerializeField]
		private Text LimitCatFood;

		/// <summary>
		/// きゃっとふーど追加ボタン
		/// </summary>
		[SerializeField]
		private Button CatFoodButton;

		[SerializeField]
		private Button LimitCatFoodButton;

		//ユーザの保持きゃっとふーど更新
		private void updateUserCatFood()
		{
			// Example: 12345 shows as 12,345個 where the culture groups digits with commas.
			CatFood.text = string.Format("{0:#,0}個",UniqueComponent<gv>.Instance.My.UserCatFood);
		}

		//イベント限定きゃっとふーど更新
		private void updateUserLimitCatFood()
		{
			LimitCatFood.text = string.Format("{0:#,0}個", UniqueComponent<gv>.Instance.LimitedCatFoodInfo.Count);
		}

		private void Start ()
		{
			UserName.text = UniqueComponent<gv>.Instance.My.Name;
			this.updateUserCatFood();
			this.updateUserLimitCatFood();

			this.gameObject
			.ObserveEveryValueChanged(_=>UniqueComponent<gv>.Instance.My.UserCatFood)
			.Subscribe((_)=>
				{
					this.updateUserCatFood();
				}
			).AddTo(this);


			//限定きゃっとふーどの更新処理
			this.gameObject
			.ObserveEveryValueChanged(_=>UniqueComponent<gv>.Instance.LimitedCatFoodInfo)
			.Subscribe((_)=>
				{
					// Button visibility is set only here, each time the watched LimitedCatFoodInfo
					// value changes.
					LimitCatFoodButton.gameObject.SetActive(UniqueComponent<gv>.Instance.LimitedCatFoodInfo.Count>0);
					this.updateUserLimitCatFood();
				}
			).AddTo(this);

			//通常きゃっとふーどボタン
			this.CatFoodButton.onClickAndSoundPlayAsObservable("Button")
			.Subscribe((_)=>
				{
					UniqueComponent<MenuController>.Instance.toFoodShop();
				}
			).AddTo(this);

			//限定きゃっとふーどのボタン
			this.LimitCatFoodButton.onClickAndSoundPlayAsObservable("Button")
			.Subscribe((_)=>
				{
					//ポップアップを表示する
					UniqueComponent<MessageBox>.Instance.confirm("限定きゃっとふ〜ど","イベント期間限定のきゃっとふ〜どだよ\nイベントが終了するとなくなるので\nイベント中に使用してね",null);

				}
			).AddTo(this);
		}
	}
}
