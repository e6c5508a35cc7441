using System;

namespace Zalriro.Network
{
	/// <summary>
	/// Answer of a stamina recovery paid with cat food.
	/// </summary>
	public class RecoverStaminaResponse
	{
		public MyDataParam MyData { get; set; }
		public LimitedCatFoodParam LimitedCatFood { get; set; }

		/// <summary>
		/// The user's stamina and cat food afterwards.
		/// </summary>
		public class MyDataParam
		{
			public int Stamina { get; set; }
			public DateTime LastRecoverTime { get; set; }
			public int CatFood { get; set; }
		}

		public class LimitedCatFoodParam : LimitedCatFoodParamBase { }
	}
}
