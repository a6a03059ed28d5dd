/*
 * Describes one game as read from JSON, with the JsonProperty attributes mapping JSON keys onto
 * the properties. It also keeps a static catalog of games, filters and names that the whole
 * process shares. Per-game user settings are not part of that JSON: they live in the shared
 * configuration's gameConfigMap under the game's Id and are saved on every write. Console is
 * derived from prefixes of Id. Assigning AllGames, Filters or Names raises Reloaded, ListChanged
 * or Refreshed, and those events add and remove handlers with lock-free compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Veltetec;
using Newtonsoft.Json;

public class GameProfile
{
	private string id;
	private GamePlatform[] platforms;
	private bool? free;
	private string name;
	private string imageUrl;
	private string[] gameExes;
	private string[] platformExes;
	private string routes;
	private string domains;
	private string bypasses;
	private string accessRules;
	private string[] areas;
	private int proxyFlags;
	private string hosts;
	private string hostsProxy;
	/// <summary>
	/// Starts at 0 rather than null, so Json.NET leaves 0 in place when fake_ping is missing from
	/// the JSON; an explicit null there sets it to null.
	/// </summary>
	private int? fakePing = 0;
	private bool? hot;
	private bool? smartConnect;
	private int? lld;
	private string serverAdapter;
	private string[] candidateServers;
	private GameContext view;
	private bool enabled;
	private static Action reloaded;
	private static List<GameProfile> allGames;
	private static Action listChanged;
	private static List<string> filters;
	private static Action refreshed;
	private static List<string> names;
	public static Dictionary<GamePlatform, string[]> platformTitles;

    [JsonProperty("id")]
	public string Id
	{
		get
		{
			return  this.id;
		}
		set
		{
			 this.id = value;
		}
	}
	[JsonProperty("platforms")]
	public GamePlatform[] Platforms
	{
		get
		{
			return  this.platforms;
		}
		set
		{
			 this.platforms = value;
		}
	}
	[JsonProperty("free")]
	public bool? Free
	{
		get
		{
			return  this.free;
		}
		set
		{
			 this.free = value;
		}
	}
	/// <summary>
	/// The setter is private, yet Json.NET still fills it because the property carries
	/// JsonProperty, so outside code can only read Name; ImageUrl and Areas follow the same
	/// pattern.
	/// </summary>
	[JsonProperty("name")]
	public string Name
	{
		get
		{
			return  this.name;
		}
		private set
		{
			 this.name = value;
		}
	}
	[JsonProperty("image_url")]
	public string ImageUrl
	{
		get
		{
			return  this.imageUrl;
		}
		private set
		{
			 this.imageUrl = value;
		}
	}
	[JsonProperty("game_exes")]
	public string[] GameExes
	{
		get
		{
			return  this.gameExes;
		}
		set
		{
			 this.gameExes = value;
		}
	}
	[JsonProperty("platform_exes")]
	public string[] PlatformExes
	{
		get
		{
			return  this.platformExes;
		}
		set
		{
			 this.platformExes = value;
		}
	}
	[JsonProperty("routes")]
	public string Routes
	{
		get
		{
			return  this.routes;
		}
		set
		{
			 this.routes = value;
		}
	}
	[JsonProperty("domains")]
	public string Domains
	{
		get
		{
			return  this.domains;
		}
		set
		{
			 this.domains = value;
		}
	}
	[JsonProperty("bypasses")]
	public string Bypasses
	{
		get
		{
			return  this.bypasses;
		}
		set
		{
			 this.bypasses = value;
		}
	}
	/// <summary>
	/// The JSON key here is "acle", not a form of the property name, so input must use that key for
	/// AccessRules to be filled.
	/// </summary>
	[JsonProperty("acle")]
	public string AccessRules
	{
		get
		{
			return  this.accessRules;
		}
		set
		{
			 this.accessRules = value;
		}
	}
	[JsonProperty("areas")]
	public string[] Areas
	{
		get
		{
			return  this.areas;
		}
		private set
		{
			 this.areas = value;
		}
	}
	[JsonProperty("proxy_flags")]
	public int ProxyFlags
	{
		get
		{
			return  this.proxyFlags;
		}
		set
		{
			 this.proxyFlags = value;
		}
	}
	[JsonProperty("hosts")]
	public string Hosts
	{
		get
		{
			return  this.hosts;
		}
		set
		{
			 this.hosts = value;
		}
	}
	[JsonProperty("hostsproxy")]
	public string HostsProxy
	{
		get
		{
			return  this.hostsProxy;
		}
		set
		{
			 this.hostsProxy = value;
		}
	}
	[JsonProperty("fake_ping")]
	public int? FakePing
	{
		get
		{
			return  this.fakePing;
		}
		set
		{
			 this.fakePing = value;
		}
	}
	[JsonProperty("hot")]
	public bool? Hot
	{
		get
		{
			return  this.hot;
		}
		set
		{
			 this.hot = value;
		}
	}
	[JsonProperty("smart_connect")]
	public bool? SmartConnect
	{
		get
		{
			return  this.smartConnect;
		}
		set
		{
			 this.smartConnect = value;
		}
	}
	[JsonProperty("lld")]
	public int? Lld
	{
		get
		{
			return  this.lld;
		}
		set
		{
			 this.lld = value;
		}
	}
	[JsonProperty("server_adapter")]
	public string ServerAdapter
	{
		get
		{
			return  this.serverAdapter;
		}
		set
		{
			 this.serverAdapter = value;
		}
	}
	[JsonProperty("candidate_servers")]
	public string[] CandidateServers
	{
		get
		{
			return  this.candidateServers;
		}
		set
		{
			 this.candidateServers = value;
		}
	}
	/// <summary>
	/// Created on first read with this profile and cached, so every later read returns the same
	/// GameContext.
	/// </summary>
	public GameContext View
	{
		get
		{
			if (this.view == null)
			{
				this.view = new GameContext(this);
			}
			return  this.view;
		}
	}
	public bool Enabled
	{
		get
		{
			return  this.enabled;
		}
		set
		{
			 this.enabled = value;
		}
	}

	/// <summary>
	/// Looks up this game's settings map under Id and creates and immediately saves an empty one
	/// when none exists, so even a read through GetSetting can write the configuration once. The
	/// returned map is the object stored in gameConfigMap, so changing it changes that
	/// configuration; a null Id throws ArgumentNullException from the dictionary lookup.
	/// </summary>
	private Dictionary<string, string> GetGameConfig()
	{
		Veltetec.Model.Configuration veltetecConfig = SettingsStore.GetInstance().GetConfiguration();
		Dictionary<string, Dictionary<string, string>> gameConfigMap = veltetecConfig.gameConfigMap;
		if (!gameConfigMap.ContainsKey(this.Id))
		{
			gameConfigMap[this.Id] = new Dictionary<string, string>();
			Veltetec.Model.Configuration.Save(veltetecConfig);
		}
		return  gameConfigMap[this.Id];
	}
	/// <summary>
	/// Returns null both when the key was never stored and when null was stored through SetSetting.
	/// </summary>
	private string GetSetting(string key)
	{
		Dictionary<string, string> dictionary = this.GetGameConfig();
		if (!dictionary.ContainsKey(key))
		{
			return  null;
		}
		return  dictionary[key];
	}
	/// <summary>
	/// Writes into the per-game map, then saves the configuration fetched again from SettingsStore;
	/// for a game with no map yet, the first call saves twice, once in GetGameConfig and once here.
	/// </summary>
	private void SetSetting(string key, string value)
	{
		Dictionary<string, string> dictionary = this.GetGameConfig();
		dictionary[key] = value;
		Veltetec.Model.Configuration.Save(SettingsStore.GetInstance().GetConfiguration());
	}
	/// <summary>
	/// Backed by the per-game settings map; the getter and setter take their keys from separate
	/// Module calls, and a read returns null until a value is stored. CustomDnsServer works the
	/// same way.
	/// </summary>
	public string CustomProxyUrl
	{
		get
		{
			return  this.GetSetting(Module.fj<string>(3860448819u));
		}
		set
		{
			 this.SetSetting(Module.fl<string>(3211240382u), value);
		}
	}
	public string CustomDnsServer
	{
		get
		{
			return  this.GetSetting(Module.fj<string>(1528858265u));
		}
		set
		{
			 this.SetSetting(Module.fl<string>(1992683728u), value);
		}
	}
	/// <summary>
	/// Where the game's executable is, as the user chose it; kept per game like CustomProxyUrl.
	/// </summary>
	public string ExecutablePath
	{
		get
		{
			// Unlike the two properties above, this key is the literal "ExecutablePath".
			return  this.GetSetting("ExecutablePath");
		}
		set
		{
			 this.SetSetting("ExecutablePath", value);
		}
	}
	public GameConsole Console
	{
		get
		{
			// Prefixes are tested in this order and the first match wins; two different prefixes
			// both give Ps, and an Id matching none of them gives None.
			if (StringExtensions.StartsWithText(this.Id, Module.fi<string>(4153065162u)))
			{
				return  GameConsole.Switch;
			}
			if (StringExtensions.StartsWithText(this.Id, Module.fi<string>(4229784753u)))
			{
				return  GameConsole.Ps;
			}
			if (StringExtensions.StartsWithText(this.Id, Module.fm<string>(2860812953u)))
			{
				return  GameConsole.Ps;
			}
			if (StringExtensions.StartsWithText(this.Id, Module.fk<string>(2555507913u)))
			{
				return  GameConsole.Xbox;
			}
			return  GameConsole.None;
		}
	}

	public static event Action Reloaded
	{
		add
		{
			Action action = GameProfile.reloaded;
			Action action2;
			// Snapshots the delegate, builds the combined one, and stores it only if the field
			// still holds the snapshot; if another thread changed it meanwhile, the loop retries
			// with the fresh value, so concurrent subscriptions are not lost. The remove accessor
			// and the other two events use the same loop.
			do
			{
				action2 = action;
				Action value2 = (Action)GameProfile.CombineHandlers(action2, value);
				action = Interlocked.CompareExchange<Action>(ref GameProfile.reloaded, value2, action2);
			}
			while (action != action2);
		}
		remove
		{
			Action action = GameProfile.reloaded;
			Action action2;
			do
			{
				action2 = action;
				Action value2 = (Action)GameProfile.RemoveHandler(action2, value);
				action = Interlocked.CompareExchange<Action>(ref GameProfile.reloaded, value2, action2);
			}
			while (action != action2);
		}
	}

	public static List<GameProfile> AllGames
	{
		get
		{
			return  GameProfile.allGames;
		}
		set
		{
			 GameProfile.allGames = value;
			// Copying to a local before the null check stops a handler removed on another thread
			// from turning the field null between check and call. Only replacing the list raises
			// Reloaded; edits made to the list returned by the getter raise nothing.
			Action action = GameProfile.reloaded;
			if (action == null)
			{
				return;
			}
			action();
		}
	}
	public static event Action ListChanged
	{
		add
		{
			Action action = GameProfile.listChanged;
			Action action2;
			do
			{
				action2 = action;
				Action value2 = (Action)GameProfile.CombineHandlers(action2, value);
				action = Interlocked.CompareExchange<Action>(ref GameProfile.listChanged, value2, action2);
			}
			while (action != action2);
		}
		remove
		{
			Action action = GameProfile.listChanged;
			Action action2;
			do
			{
				action2 = action;
				Action value2 = (Action)GameProfile.RemoveHandler(action2, value);
				action = Interlocked.CompareExchange<Action>(ref GameProfile.listChanged, value2, action2);
			}
			while (action != action2);
		}
	}
	public static List<string> Filters
	{
		get
		{
			return  GameProfile.filters;
		}
		set
		{
			 GameProfile.filters = value;
			// Same pattern as AllGames: assigning a new list raises ListChanged, while in-place
			// edits do not.
			Action action = GameProfile.listChanged;
			if (action != null)
			{
				action();
			}
		}
	}

	public static event Action Refreshed
	{
		add
		{
			Action action = GameProfile.refreshed;
			Action action2;
			do
			{
				action2 = action;
				Action value2 = (Action)GameProfile.CombineHandlers(action2, value);
				action = Interlocked.CompareExchange<Action>(ref GameProfile.refreshed, value2, action2);
			}
			while (action != action2);
		}
		remove
		{
			Action action = GameProfile.refreshed;
			Action action2;
			do
			{
				action2 = action;
				Action value2 = (Action)GameProfile.RemoveHandler(action2, value);
				action = Interlocked.CompareExchange<Action>(ref GameProfile.refreshed, value2, action2);
			}
			while (action != action2);
		}
	}

	public static List<string> Names
	{
		get
		{
			return  GameProfile.names;
		}
		set
		{
			 GameProfile.names = value;
			// Assigning a new list raises Refreshed; in-place edits do not.
			Action action = GameProfile.refreshed;
			if (action == null)
			{
				return;
			}
			action();
		}
	}

	static GameProfile()
	{
		// The lists start empty rather than null, so readers can enumerate them before any
		// assignment.
		GameProfile.allGames = new List<GameProfile>();
		GameProfile.filters = new List<string>();
		GameProfile.names = new List<string>();
		Dictionary<GamePlatform, string[]> dictionary = new Dictionary<GamePlatform, string[]>();
        var arr0 = new string[0];
        var arrSteam = new string[4]
        {
                Module.fk<string>(1906929612u),
                Module.fj<string>(1281661369u),
                Module.fm<string>(2197895924u),
                Module.fm<string>(774503269u)
        };
		var arrBattleNet = new string[3]
		{
                Module.fl<string>(1293348380u),
                Module.fm<string>(3965141759u),
                Module.fi<string>(3897333192u)
        };

        // Only these three platforms get entries. None maps to an empty array and so yields zero
        // titles, and indexing with any other GamePlatform value throws KeyNotFoundException.
        dictionary.Add(GamePlatform.None, arr0);
        dictionary.Add(GamePlatform.BattleNet, arrBattleNet);
        dictionary.Add(GamePlatform.Steam, arrSteam);
		GameProfile.platformTitles = dictionary;
	}

	/// <summary>
	/// Delegate.Combine returns the other argument when one is null, so the first subscription
	/// needs no special case.
	/// </summary>
	internal static Delegate CombineHandlers(Delegate first, Delegate second)
	{
		return  Delegate.Combine(first, second);
	}

	/// <summary>
	/// Delegate.Remove returns null once the last handler is gone, which is why the raising setters
	/// check for null.
	/// </summary>
	internal static Delegate RemoveHandler(Delegate source, Delegate value)
	{
		return  Delegate.Remove(source, value);
	}
}
