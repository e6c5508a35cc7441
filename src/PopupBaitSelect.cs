/*
 * Lets the player pick a bait for one item category, set by Type in the inspector. Each of the
 * four buttons maps to a BaitType value for that category and hands it to setId, which stores it
 * in the shared ItemSelector. Choosing does not close the popup; only the back button does.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Davinci;
using Davinci.Unity;
using UniRx;

namespace Zalriro
{
    public class PopupBaitSelect : MyMonoBehaviour
    {
        [SerializeField]
        private Item.Type Type;

        [SerializeField]
        private UnityEngine.UI.Button BackButton;

        [SerializeField]
        private UnityEngine.UI.Button NonBait;

        [SerializeField]
        private UnityEngine.UI.Button FreeBait;

        [SerializeField]
        private UnityEngine.UI.Button EventBait;

        [SerializeField]
        private UnityEngine.UI.Button PurchaseBait;

        private void Start()
        {
            BackButton.onClickAndSoundPlayAsObservable("Cancel")
                           .Subscribe(_ =>
                           {
                               MenuController.Instance.closePopupWindow();
                           })
                           .AddTo(this);

            // None is the same value for both categories.
            NonBait.onClickAndSoundPlayAsObservable("Button")
                   .Subscribe(_ => this.setId(gv.BaitType.None))
                   .AddTo(this);

            // For a Catmint popup this gives Free, and for any other Type it gives
            // Normal_Feather_Toy; the two buttons below follow the same pattern.
            FreeBait.onClickAndSoundPlayAsObservable("Button")
                    .Subscribe(_ => this.setId((Type == Item.Type.Catmint) ? gv.BaitType.Free : gv.BaitType.Normal_Feather_Toy))
                    .AddTo(this);

            EventBait.onClickAndSoundPlayAsObservable("Button")
                     .Subscribe(_ => this.setId((Type == Item.Type.Catmint) ? gv.BaitType.Event : gv.BaitType.Great_Feather_Toy))
                     .AddTo(this);

            PurchaseBait.onClickAndSoundPlayAsObservable("Button")
                        .Subscribe(_ => this.setId((Type == Item.Type.Catmint) ? gv.BaitType.Purchase : gv.BaitType.Premium_Feather_Toy))
                        .AddTo(this);
        }

        /// <summary>
        /// Only Catmint and Feather_Toy store a value, and any other Type drops the choice.
        /// </summary>
        private void setId(gv.BaitType id)
        {
            switch (Type)
            {
                case Item.Type.Catmint:
                    gv.Instance.ItemSelector.setCatmint(id);
                    break;

                case Item.Type.Feather_Toy:
                    gv.Instance.ItemSelector.setFeatherToy(id);
                    break;
            }
        }
    }
}
