using Zalriro.Network;

namespace Zalriro
{
	/// <summary>
	/// A campaign running now; at most one a type.
	/// </summary>
	public class CampaignInfo
	{
		public enum CampaignType
		{
			Increase_Neko_Score,
			Start_Dash_Sale,
		}

		public CampaignInfo(LoginResponse.CampaignInfoParam param)
		{
			this.Type = (CampaignType)param.Type;
		}

		public CampaignInfo(UploadMissionResultResponse.CampaignInfoParam param)
		{
			this.Type = (CampaignType)param.Type;
		}

		public CampaignType Type { get; private set; }
	}
}
