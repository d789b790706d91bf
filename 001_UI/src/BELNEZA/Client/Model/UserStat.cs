/*
 * Holds the player's stat block as received in JSON, with most counters wrapped in SafeInt and
 * read or written through SafeIntJsonConverter. Computed properties turn the raw fields into
 * views: a win streak clamped at zero, PVP and PVE EnergyInfo snapshots built fresh on each
 * access, the guild status enum, and a combined premium total. EnergyInfo derives current energy
 * from a stored full-recovery time, the client's UTC clock and the gamedata recover interval.
 * Because of this, its answers change over time even when no field changes.
 */
using BELNEZA.Keystone;
using UnityEngine;
using Newtonsoft.Json;

namespace BELNEZA.Client.Model
{
	public class UserStat
	{
		#region Members

		[JsonProperty("level"),JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt Level;
		[JsonProperty("xp"),JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt XP;
		[JsonProperty("soft"),JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt SoftCurrency = 0;
		[JsonProperty("premium"),JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt PremiumCurrency = 0;
		[JsonProperty("iap"),JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt IAPCurrency = 0;
		[JsonProperty("prism"),JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt PrismCurrency;
		[JsonProperty("trophies"),JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt Trophies = 1;
		[JsonProperty("donations"), JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt Donations = 1;
		[JsonProperty("league"), JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt League = 1;
		[JsonProperty("v_pts"),JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt VIPPoints;
		/// <summary>
		/// Compared against ClientManager.GetUTCTime; once that clock passes this value, EnergyInfo
		/// reports the pool as full.
		/// </summary>
		[JsonProperty("energy_pvp_recover")]
		public double _pvpRecover;
		[JsonProperty("energy_pvp_max"),JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt _pvpMax;
		[JsonProperty("energy_pve_recover")]
		public double _pveRecover;
		[JsonProperty("energy_pve_max"),JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt _pveMax;
		[JsonProperty("pve_energy_extra"), JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt _pveEnergyExtra = 0;
		[JsonProperty("last_iap"), JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt LastIAP = 0;

		#region Guilds
		[JsonProperty("guild_id")]
		public string GuildId;
		[JsonProperty("guild_icon")]
		public string GuildIcon;
		[JsonProperty("guild_status")]
		public int _guildUserStatus;
		#endregion

		[JsonProperty ("pvp_streak"), JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt PVPStreak = 0;

		#region PVP Win Streak
		public int WinStreak
		{
			get
			{
				// A negative stored streak is reported as 0: -3 gives 0, while 4 stays 4.
				if ((int)PVPStreak < 0) {
					return 0;
				}
				return (int)PVPStreak;
			}
		}
		#endregion

		#region PVP

		public EnergyInfo PVP
		{
			get {
				// The PVP pool has no extra points, so its EnergyLeft always equals its free
				// energy.
				return new EnergyInfo (_pvpRecover, (int)_pvpMax, 0);
			}
		}
		#endregion

		#region PVE

		public EnergyInfo PVE
		{
			get
			{	
				// A new snapshot is built on every read, so an EnergyInfo kept by a caller keeps
				// the values from when it was read.
				return new EnergyInfo(_pveRecover, (int)_pveMax, (int)_pveEnergyExtra);
			}
		}
		#endregion

		#region Guilds
		public GuildUserStatus GuildUserStatus
		{
			get {
				return (GuildUserStatus)_guildUserStatus;
			}
		}
		#endregion

		public int TotalPremiumCurrency
		{
			get
			{
				// Example: 50 premium plus 20 IAP gives 70, which is what GetCurrency returns for
				// hard currency.
				return (int)PremiumCurrency + (int)IAPCurrency;
			}
		}

		public int GetCurrency(int currencyType)
		{
			// The int is matched against each enum member's GetHashCode; any type not listed here
			// returns 0.
			if(currencyType == Consumables.Types.SoftCurrency.GetHashCode())
			{
				return (int)SoftCurrency;
			}
			else if(currencyType == Consumables.Types.HardCurrency.GetHashCode())
			{
				return TotalPremiumCurrency;
			}
			else if(currencyType == Consumables.Types.PrismCurrency.GetHashCode())
			{	
				return (int)PrismCurrency;
			}
			return 0;
		}

		#endregion
	}

	/// <summary>
	/// Immutable snapshot of one energy pool; all time math divides by RecoverSeconds, so recover
	/// and clock values are treated as seconds.
	/// </summary>
	public class EnergyInfo
	{
		private double _recover;
		private int _max;
		private int _extra;

		public EnergyInfo(double recover, int max, int extra)
		{
			_recover = recover;
			_max = max;
			_extra = extra;
		}

		public int EnergyLeft()
		{
			return FreeEnergyAvailable() + _extra;
		}

		public int FreeEnergyAvailable()
		{
			// Take max 10, a 300-second interval and 750 seconds left: f = 2.5 points still
			// missing, so floor(7.5) = 7 free points.
			double diff = TimeLeft ();

			//Calculate free energy
			if(diff <= 0)
				return _max;

			double f = diff / RecoverSeconds ();

			return Mathf.FloorToInt ((float)(_max - f));
		}

		public double TimeLeft()
		{
			// Zero or negative means the recovery time has passed and the pool is full.
			return _recover - ClientManager.Instance.GetUTCTime();
		}

		public double RecoverSeconds()
		{
			// Converts the gamedata minutes per point to seconds, so 5 minutes gives 300.
			return GamedataManager.Instance.Gamedata.Constants.GetEnergyRecoverMinutes() * 60d;
		}
		//returns 0 if energy is full
		public double GetTimeForNextEnergyPoint()
		{
			// The check uses EnergyLeft, which includes extras, so extras that reach the cap also
			// make this return 0.
			int energyLeft = EnergyLeft();

			if(energyLeft >= _max)
				return 0;

			// The remainder of time left over one interval: with 750 left and 300 per point, the
			// next point arrives in 150.
			return (TimeLeft() % RecoverSeconds());
		}

		public int MaxEnergy()
		{
			return _max;
		}
	}
}
