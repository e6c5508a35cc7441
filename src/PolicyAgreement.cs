/*
 * Gates the policy screen: agree and decline start disabled and only become usable after the
 * policy link is opened, so a player cannot answer without having opened it. Agreeing moves on to
 * name entry, while declining only shows a notice and stays on this screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Davinci;
using Davinci.Unity;
using Davinci.Unity.SceneOperation;
using UniRx;

namespace Zalriro
{
    public class PolicyAgreement : MyMonoBehaviour
    {
        [SerializeField]
        private UnityEngine.UI.Button OkButton;

        [SerializeField]
        private UnityEngine.UI.Button NoButton;

        [SerializeField]
        private UnityEngine.UI.Button OpenButton;

        [SerializeField]
        private UnityEngine.UI.Button PrivacyPolicyButton;

        private void Start()
        {
            OkButton.interactable = false;
            NoButton.interactable = false;

            // These buttons use plain OnClickAsObservable, so no click sound plays.
            OkButton.OnClickAsObservable().Subscribe(_ => SceneCoordinator.Instance.toNameEntry()).AddTo(this);

            NoButton.OnClickAsObservable().Subscribe(_ => MessageBox.Instance.show("利用規約", "「ねこび〜と」を\nご利用頂くには、\n「利用規約」に同意して頂く\n必要があります。", null, false)).AddTo(this);

            OpenButton.OnClickAsObservable().Subscribe(_ =>
            {
                OkButton.interactable = true;
                NoButton.interactable = true;

                Application.OpenURL(GameConfig.Policy_Agreement_Url);
            })
            .AddTo(this);

            // The privacy policy link opens without unlocking the answer buttons.
            PrivacyPolicyButton.OnClickAsObservable().Subscribe(_ => Application.OpenURL(GameConfig.Privacy_Policy_Url)).AddTo(this);
        }
    }
}
