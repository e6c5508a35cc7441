/*
 * Wires each button of the options screen to a MenuController navigation call, a credit message
 * box or a prepared support e-mail, and every subscription ends with this component. The
 * serial-code button is shown only when the game is not in exam mode.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Davinci;
using Davinci.Unity;
using UniRx;

namespace Zalriro
{
    public class OptionsMenu : MyMonoBehaviour
    {
        [SerializeField]
        private UnityEngine.UI.Button SettingsButton;

        [SerializeField]
        private UnityEngine.UI.Button LINEInviteButton;

        [SerializeField]
        private UnityEngine.UI.Button HelpButton;

        [SerializeField]
        private UnityEngine.UI.Button CreditButton;

        /// <summary>
        /// Credit text is shown as-is in the credit message box, and Multiline gives it a
        /// multi-line field in the inspector.
        /// </summary>
        [SerializeField, Multiline]
        private string Credit;

        [SerializeField]
        private UnityEngine.UI.Button SCTButton;

        [SerializeField]
        private UnityEngine.UI.Button InputCode;

        [SerializeField]
        private UnityEngine.UI.Button ContactButton;

        [SerializeField]
        private UnityEngine.UI.Button BackButton;

        /// <summary>
        /// Opens the device mail app with a fixed subject and a body whose leading blank lines
        /// leave room for the user's message above the diagnostic block: user id and name, device
        /// model, OS, game version and system language.
        /// </summary>
        private void showMenuOtherInquiry()
        {
            var subject = "ねこび〜と に関する問い合わせ";

            var modelDevices = SystemInfo.deviceModel;

            var body = "\n" + "\n" + "\n" + "\n" + "---------以下の内容は消去せずに送信してください---------" + "\n";
            body += "ID : " + gv.Instance.My.Id + "\n";
            body += "Name : " + gv.Instance.My.Name + "\n";
            body += "Device : " + modelDevices + "\n";
            body += "OS : " + SystemInfo.operatingSystem + "\n";
            body += "Ver : " + GameConfig.Version.ToString() + "\n";
            body += "Language : " + Application.systemLanguage.ToString()+"\n";

            // Both parts are percent-encoded so the newlines, the Japanese text and any & or = in
            // a player name stay inside their own query value instead of splitting the mailto URL.
            body = System.Uri.EscapeDataString(body);
            subject = System.Uri.EscapeDataString(subject);

            Application.OpenURL("mailto:support@app-support.example?subject=" + subject + "&body=" + body);

        }
        // Use this for initialization
        private void Start()
        {
            SettingsButton.onClickAndSoundPlayAsObservable("Button").Subscribe(_ => MenuController.Instance.toSettings()).AddTo(this);

            HelpButton.onClickAndSoundPlayAsObservable("Button").Subscribe(_ => MenuController.Instance.toHelp()).AddTo(this);

            LINEInviteButton.onClickAndSoundPlayAsObservable("Button").Subscribe(_ => MenuController.Instance.toLINEInvite()).AddTo(this);

            CreditButton.onClickAndSoundPlayAsObservable("Button").Subscribe(_ => MessageBox.Instance.confirm("クレジット", Credit)).AddTo(this);

            SCTButton.onClickAndSoundPlayAsObservable("Button").Subscribe(_ => MenuController.Instance.toSCT()).AddTo(this);

            this.InputCode.gameObject.SetActive(!gv.Instance.IsExam);
            this.InputCode.onClickAndSoundPlayAsObservable("Button").Subscribe(_ => MenuController.Instance.toInputSerialCode()).AddTo(this);

            ContactButton.onClickAndSoundPlayAsObservable("Button").Subscribe(_ => this.showMenuOtherInquiry()).AddTo(this);

            // Back plays the Cancel sound instead of Button and pops the current menu.
            BackButton.onClickAndSoundPlayAsObservable("Cancel").Subscribe(_ => MenuController.Instance.popActiveMenu()).AddTo(this);
        }
    }
}
