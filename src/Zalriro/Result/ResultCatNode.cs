using System.Collections.Generic;
using Davinci.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Zalriro
{
	/// <summary>
	/// One cat slot of the result screen: the cat's picture, the count caught and a lock icon.
	/// The picture shows only while the cat's dictionary entry is open (the player owns it).
	/// </summary>
	public class ResultCatNode : MyMonoBehaviour
	{
		[SerializeField] Image CatImage;

		[SerializeField] Text CountText;

		[SerializeField] GameObject LockIcon;

		/// <summary>
		/// The cat in this slot; null when the slot is empty.
		/// </summary>
		public string CatId { get; private set; }

		public int Count { get; private set; }

		/// <summary>
		/// True when the cat's dictionary entry is open, so its picture is shown.
		/// </summary>
		public bool IsDictionaryOpen { get; private set; }

		public bool IsLocked { get; private set; }

		/// <summary>
		/// Puts a cat in the slot; its entry is open when userCats holds it. A count of 0 shows no count.
		/// </summary>
		public void initialize(Dictionary<string, int> userCats, string catId, int count)
		{
			this.Count = count;
			this.CountText.text = count > 0 ? "x" + count : "";
			this.IsDictionaryOpen = userCats.ContainsKey(catId);
			this.setCatInfo(catId);
		}

		/// <summary>
		/// Empties the slot.
		/// </summary>
		public void reset()
		{
			this.CatId = null;
			this.Count = 0;
			this.CountText.text = "";
			this.IsDictionaryOpen = false;
			this.CatImage.sprite = null;
			this.CatImage.gameObject.SetActive(false);
		}

		public void setLockIcon(bool enable)
		{
			this.IsLocked = enable;
			this.LockIcon.SetActive(enable);
		}

		/// <summary>
		/// Shows the picture of the cat in the slot, loaded from its cat info.
		/// </summary>
		public void setCatInfo(string catId)
		{
			this.CatId = catId;
			this.CatImage.gameObject.SetActive(this.IsDictionaryOpen);
			CatInfoLoader.load(catId)
				.Subscribe(info =>
				{
					// A slow load for a cat that has left the slot is dropped.
					if (info.Id == this.CatId)
					{
						this.CatImage.sprite = info.Cat;
					}
				}).AddTo(this);
		}

		/// <summary>
		/// Opens the cat's dictionary entry, showing its picture.
		/// </summary>
		public void openDictionary()
		{
			this.IsDictionaryOpen = true;
			this.CatImage.gameObject.SetActive(true);
		}
	}
}
