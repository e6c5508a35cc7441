/*
 * Leaves the prologue on the first press of the next button. It enables multi-touch and goes to
 * the policy screen when the player has no name yet, or to the main menu otherwise, then calls
 * updateLoginCommercialKeyAll.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Davinci;
using Davinci.Unity;
using Davinci.Unity.SceneOperation;
using UniRx;

namespace Zalriro
{
    public class Prologue : MyMonoBehaviour
    {
        [SerializeField]
        private UnityEngine.UI.Button NextButton;

        private void Start()
        {
            // ここからは直接本編が始まる。2回押されて前に戻ると1回目が直接本編に行くので注意

            NextButton.onClickAndSoundPlayAsObservable("Button").Take(1).Subscribe(_ =>
            {
                Input.multiTouchEnabled = true;
                if (gv.Instance.My.Name==string.Empty)
                    SceneCoordinator.Instance.toPolicyAgreement();
                else
                    SceneCoordinator.Instance.toMainMenu();

                gv.Instance.updateLoginCommercialKeyAll();
            })
            .AddTo(this);
        }
    }
}
