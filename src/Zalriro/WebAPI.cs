using System;
using System.Net.Http;
using System.Text;
using Davinci;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UniRx;
using Zalriro.Network;

namespace Zalriro
{
	/// <summary>
	/// The game's network client: each call POSTs a JSON body to GameConfig.Server_Url + the call's name
	/// off the frame thread and hands the parsed answer back to the frame loop. A failed call arrives
	/// through OnError as a DavinciException.
	/// </summary>
	public static class WebAPI
	{
		static readonly HttpClient Client = new HttpClient();

		/// <summary>
		/// Logs in with the saved session id (empty for a new user).
		/// </summary>
		public static IObservable<LoginResponse> login(string sessionId)
		{
			return post<LoginResponse>("login", new { SessionId = sessionId });
		}

		/// <summary>
		/// Uploads the result of a play; catIds and catCounts are the cats caught, index by index.
		/// </summary>
		/// <param name="reserved">always 0 from the game result</param>
		public static IObservable<UploadMissionResultResponse> uploadMissionResult(string musicId, string stageId, int score,
			int maxCombo, int perfect, int great, int good, int bad, int miss, int reserved, int difficulty, int totalNoteCount,
			string[] catIds, int[] catCounts, bool uploaded, bool luckyChance)
		{
			return post<UploadMissionResultResponse>("uploadMissionResult", new
			{
				SessionId = gv.Instance.SessionId,
				MusicId = musicId,
				StageId = stageId,
				Score = score,
				MaxCombo = maxCombo,
				Perfect = perfect,
				Great = great,
				Good = good,
				Bad = bad,
				Miss = miss,
				Reserved = reserved,
				Difficulty = difficulty,
				TotalNoteCount = totalNoteCount,
				CatIds = catIds,
				CatCounts = catCounts,
				Uploaded = uploaded,
				LuckyChance = luckyChance,
			});
		}

		/// <summary>
		/// Draws the lucky chance of a stage.
		/// </summary>
		public static IObservable<LotteryLuckyChanceResponse> lotteryLuckyChance(string stageId)
		{
			return post<LotteryLuckyChanceResponse>("lotteryLuckyChance", new { SessionId = gv.Instance.SessionId, StageId = stageId });
		}

		/// <summary>
		/// Tells the server whether the user went to write a review.
		/// </summary>
		public static IObservable<SendReviewIntentionResponse> sendReviewIntention(bool wroteReview)
		{
			return post<SendReviewIntentionResponse>("sendReviewIntention", new { SessionId = gv.Instance.SessionId, WroteReview = wroteReview });
		}

		static IObservable<T> post<T>(string endpoint, object body)
		{
			var url = GameConfig.Server_Url + endpoint;
			var json = JsonConvert.SerializeObject(body);
			return Observable.Start(() =>
			{
				HttpResponseMessage response;
				string text;
				try
				{
					response = Client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result;
					text = response.Content.ReadAsStringAsync().Result;
				}
				catch (Exception e)
				{
					throw new DavinciException(ErrorCode.Network_Error, "No answer from " + url, e);
				}

				JObject answer = null;
				try
				{
					answer = JObject.Parse(text);
				}
				catch (JsonException)
				{
				}

				var errorName = (string)answer?["ErrorCode"];
				if (errorName != null)
				{
					ErrorCode code;
					if (!Enum.TryParse(errorName, out code))
					{
						code = ErrorCode.Server_Error;
					}
					if (code != ErrorCode.None)
					{
						throw new DavinciException(code, url + " answered " + errorName);
					}
				}
				if (!response.IsSuccessStatusCode || answer == null)
				{
					throw new DavinciException(ErrorCode.Server_Error, url + " answered HTTP " + (int)response.StatusCode);
				}
				return JsonConvert.DeserializeObject<T>(text);
			}).ObserveOnMainThread();
		}
	}
}
