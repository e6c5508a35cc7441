using System;
using Zalriro.Network;

namespace Zalriro
{
	/// <summary>
	/// One news item of the news list.
	/// </summary>
	public class NewsInfo
	{
		public enum NewsType
		{
			Manage,
			Event,
		}

		public NewsInfo(LoginResponse.NewsParam param)
		{
			this.Id = param.Id;
			this.Type = (NewsType)param.Type;
			this.Title = param.Title;
			this.Detail = param.Detail;
			this.StartDate = param.StartDate;
		}

		/// <summary>
		/// The news id; read news are remembered by it.
		/// </summary>
		public string Id { get; private set; }

		public NewsType Type { get; private set; }

		public string Title { get; private set; }

		public string Detail { get; private set; }

		/// <summary>
		/// The date the news starts (shown, and newest first in the list).
		/// </summary>
		public DateTime StartDate { get; private set; }
	}
}
