/*
 * Routes the shop choice popup: back closes the popup with the Cancel sound, and the two other
 * buttons open the food shop or the item shop through MenuController with the Button sound, with
 * each subscription ending with this component.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Davinci;
using Davinci.Unity;
using UniRx;

namespace Zalriro
{
    public class PopupShopSelect : MyMonoBehaviour
    {
        [SerializeField]
        private UnityEngine.UI.Button BackButton;

        [SerializeField]
        private UnityEngine.UI.Button FoodShopButton;

        [SerializeField]
        private UnityEngine.UI.Button ItemShopButton;

        private void Start()
        {
            BackButton.onClickAndSoundPlayAsObservable("Cancel").Subscribe(_ => MenuController.Instance.closePopupWindow()).AddTo(this);

            FoodShopButton.onClickAndSoundPlayAsObservable("Button").Subscribe(_ => MenuController.Instance.toFoodShop()).AddTo(this);

            ItemShopButton.onClickAndSoundPlayAsObservable("Button").Subscribe(_ => MenuController.Instance.toShop()).AddTo(this);
        }
    }
}
