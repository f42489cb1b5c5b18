// Replacement for S1API (not served): the two parts the mod calls, over the game's cash and clock.
using Il2CppScheduleOne.DevUtilities;

namespace S1API.Money
{
	public static class Money
	{
		public static void ChangeCashBalance(float amount, bool visualizeChange = true, bool playCashSound = false) =>
			NetworkSingleton<Il2CppScheduleOne.Money.MoneyManager>.Instance.ChangeCashBalance(amount, visualizeChange, playCashSound);
	}
}

namespace S1API.GameTime
{
	public static class TimeManager
	{
		static Il2CppScheduleOne.GameTime.TimeManager Game => NetworkSingleton<Il2CppScheduleOne.GameTime.TimeManager>.Instance;

		/// <summary>The clock as HHMM, 1430 for half past two.</summary>
		public static int CurrentTime => Game.CurrentTime;
		public static bool IsNight => Game.IsNight;
		public static int GetMinutesFrom24HourTime(int time) => time / 100 * 60 + time % 100;
	}
}
