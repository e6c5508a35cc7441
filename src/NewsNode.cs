/*
 * Builds one news list entry from a NewsInfo and ties its two behaviours to the entry's lifetime
 * through AddTo. The labels are filled once at creation. The new marker is hidden whenever
 * EtcHelper reports an update for this id in the read-news ids, and a tap opens a confirm box
 * whose callback passes the news to readNews.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Davinci;
using Davinci.Unity;
using Zalriro.Helper;

namespace Zalriro
{
    public class NewsNode : DynamicMenuNode
    {
        public static void create(GameObject parent, NewsInfo info)
        {
            var obj = create<NewsNode>(info.Id, parent);
            obj.NewsTypeText.text = getNewsTypeText(info.Type);
            obj.TitleText.text = info.Title;
            // A StartDate of year Y, month 3, day 5 becomes Y年3月5日, with no zero padding on month
            // or day.
            obj.DateText.text = string.Format("{0}年{1}月{2}日", info.StartDate.Year, info.StartDate.Month, info.StartDate.Day);

            EtcHelper.ObserveValueUpdate(gv.Instance.AlreadyReadNewsIds, info.Id)
                     .Subscribe(_ => obj.NewIcon.SetActive(false))
                     .AddTo(obj);

            obj.Self.onClickAndSoundPlayAsObservable("Button")
                    .Subscribe(_ => MessageBox.Instance.confirm(info.Title, info.Detail, selected => gv.Instance.readNews(info)))
                    .AddTo(obj);
        }

        private static string getNewsTypeText(NewsInfo.NewsType type)
        {
            switch (type)
            {
                case NewsInfo.NewsType.Manage: return "運営情報";
                case NewsInfo.NewsType.Event: return "イベント";
            }
            // Any type other than Manage or Event gives an empty label.
            return string.Empty;
        }

        [SerializeField]
        private Button Self;

        [SerializeField]
        private GameObject NewIcon;

        [SerializeField]
        private Text NewsTypeText;

        [SerializeField]
        private Text TitleText;

        [SerializeField]
        private Text DateText;
    }
}
