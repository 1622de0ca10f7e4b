/*
 * Returns the current time either from the system clock or from a stored UTC playback instant,
 * chosen by ProxyType. Setting Now or UtcNow stores a playback instant in any mode, raising
 * PlaybackTimeStarted on the first set and PlaybackTimeJumped when a later set moves the time by
 * more than the threshold. In Playback mode, reads fall back to the system clock until a value has
 * been set.
 */
using System;

namespace Aid.Utility.Common
{
	/// <summary>
	/// 実時間または再生時間を表すデータに対するプロキシクラス。
	/// </summary>
	public static class DateTimeProxy
	{
		/// <summary>
		/// 実時間に依存しないDateTimeの扱いを行っているモード。
		/// </summary>
		public enum ProxyTypeEnum { Real, Playback, }

		//
		// 時刻情報がジャンプする間隔(5分)。
		//
		public const double PlaybackTimeJumpMinutesThreshold = 5;

		/// <summary>
		/// 再生時間が開始した事を検知するイベントのハンドラ。
		/// </summary>
		public static event EventHandler<EventArgs> PlaybackTimeStarted;

		/// <summary>
		/// 再生時間がジャンプした事を検知するイベントのハンドラ。
		/// </summary>
		public static event EventHandler<EventArgs> PlaybackTimeJumped;

		/// <summary>
		/// 再生時刻を取得もしくは設定する。
		/// </summary>
		private static DateTime? PlayBackUtcDateTimeNow { get; set; }

		/// <summary>
		/// モード。
		/// </summary>
		public static ProxyTypeEnum ProxyType { get; set; } = ProxyTypeEnum.Real;

		public static DateTime Now
		{
			get
			{
				switch (ProxyType)
				{
					case ProxyTypeEnum.Real:
						return DateTime.Now;
					default:
						if (PlayBackUtcDateTimeNow is not null)
						{
							// The playback instant is held in UTC, so it is converted to local
							// time here, while UtcNow returns it unchanged.
							return ((DateTime)PlayBackUtcDateTimeNow).ToLocalTime();
						}
						else
						{
							return DateTime.Now;
						}
				}
			}
			set
			{
				SetPlayBackUtcDateTime(value.ToUniversalTime());
			}
		}

		public static DateTime UtcNow
		{
			get
			{
				switch (ProxyType)
				{
					case ProxyTypeEnum.Real:
						return DateTime.UtcNow;
					default:
						if (PlayBackUtcDateTimeNow is not null)
						{
							return ((DateTime)PlayBackUtcDateTimeNow);
						}
						else
						{
							return DateTime.UtcNow;
						}
				}
			}
			set
			{
				SetPlayBackUtcDateTime(value);
			}
		}

		//
		// 再生時刻をプロパティにセットする。
		// ジャンプ時間が5分を超えるなら「ジャンプした」通知を飛ばす。
		//
		private static void SetPlayBackUtcDateTime(DateTime utcDateTime)
		{
			if (PlayBackUtcDateTimeNow is not null) //再生開始後
			{
				// For example, a stored 10:00 followed by a new 10:07 gives a gap of 7 minutes,
				// which exceeds 5 and raises the jump event; the absolute value makes backward
				// moves count as well.
				var gap = utcDateTime - ((DateTime)PlayBackUtcDateTimeNow);
				// The new time is stored before any event is raised, so handlers that read the
				// time in Playback mode already see it.
				PlayBackUtcDateTimeNow = utcDateTime;

				if (PlaybackTimeJumpMinutesThreshold < Math.Abs(gap.TotalMinutes))
				{
					PlaybackTimeJumped?.Invoke(null, EventArgs.Empty);
				}
			}
			else //再生前
			{
				PlayBackUtcDateTimeNow = utcDateTime;

				PlaybackTimeStarted?.Invoke(null, EventArgs.Empty);
			}
		}
	}
}
