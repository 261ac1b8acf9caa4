/*
 * Links a Unity game running Mirror to a master server. A dedicated server regularly posts its
 * address, port, name and player counts to a master URL. A client can press F5 to open an IMGUI
 * browser that fetches the master's list and joins a chosen entry. Settings start as defaults, are
 * overridden by command-line flags, and the port can then be replaced by the active transport's
 * port. Registration starts from Awake, or from Update if the server comes up later, and
 * _registrationStarted keeps a second loop from starting while one runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;
using Mirror;

[BepInPlugin("Zenvato.MasterLink", "Zenvato MasterLink", "1.0.0")]
public class MasterLinkPlugin : BaseUnityPlugin
{
	/// <summary>
	/// One server row as parsed from the master's list response; numeric fields stay 0 when their
	/// text does not parse.
	/// </summary>
	private struct Entry
	{
		public string address;
		public int port;
		public string name;
		public int players;
		public int max;
	}

	private Harmony _harmony;
	/// <summary>
	/// Set while a RegisterLoop is running; RegisterLoop clears it when it finds the server
	/// stopped, which lets Update start a new loop.
	/// </summary>
	private bool _registrationStarted;

	// Configuration
	private string _masterUrl = "http://master.example:1284";
	private string _publicIp = "";
	private string _serverName = "Zenvato Dedicated";
	private int _port = 28642;
	/// <summary>
	/// Seconds between registrations; read once when RegisterLoop starts, so a running loop keeps
	/// its original period.
	/// </summary>
	private float _interval = 20f;

	// UI
	private bool _showBrowser = false;
	private Vector2 _scroll;
	private string _status = "";
	private List<Entry> _entries = new List<Entry>();
	/// <summary>
	/// Realtime after which an F5 press may start a fetch; set 5 seconds after each fetch finishes.
	/// The Refresh button does not check it.
	/// </summary>
	private float _nextRefreshAt = 0f;
	private bool _refreshInProgress = false;

	void Awake()
	{
		_harmony = new Harmony("Zenvato.MasterLink");
		try
		{
			// A patch failure is logged and loading continues, so registration and the browser
			// still run.
			_harmony.PatchAll();
		}
		catch (Exception ex)
		{
			Logger.LogError("MasterLink patch error: " + ex.Message);
		}

		// Flags are parsed before DetectPortIfPossible, so a port read from the transport replaces
		// one given with -port.
		ParseCommandLine();
		if (NetworkServer.active)
		{
			DetectPortIfPossible();
			StartCoroutine(RegisterLoop());
			// Also attempt an immediate register
			StartCoroutine(RegisterOnce());
			_registrationStarted = true;
			Logger.LogInfo("MasterLink server registration started: " + _masterUrl);
		}
		Logger.LogInfo("MasterLink loaded. Press F5 for server browser.");
	}

	/// <summary>
	/// Each flag takes the next argument as its value; a flag in last position is ignored and a
	/// repeated flag lets the later value win. -port only accepts a positive integer, so "-port 0"
	/// or "-port abc" keeps 28642.
	/// </summary>
	void ParseCommandLine()
	{
		try
		{
			string[] args = Environment.GetCommandLineArgs();
			for (int i = 0; i < args.Length; i++)
			{
				string arg = args[i];
				if (string.Equals(arg, "-MasterUrl", StringComparison.OrdinalIgnoreCase) || string.Equals(arg, "--master", StringComparison.OrdinalIgnoreCase))
				{
					if (i + 1 < args.Length)
					{
						_masterUrl = args[i + 1];
					}
				}
				else if (string.Equals(arg, "-PublicIP", StringComparison.OrdinalIgnoreCase) || string.Equals(arg, "--public-ip", StringComparison.OrdinalIgnoreCase))
				{
					if (i + 1 < args.Length)
					{
						_publicIp = args[i + 1];
					}
				}
				else if (string.Equals(arg, "-ServerName", StringComparison.OrdinalIgnoreCase) || string.Equals(arg, "--name", StringComparison.OrdinalIgnoreCase))
				{
					if (i + 1 < args.Length)
					{
						_serverName = args[i + 1];
					}
				}
				else if (string.Equals(arg, "-port", StringComparison.OrdinalIgnoreCase) || string.Equals(arg, "--port", StringComparison.OrdinalIgnoreCase))
				{
					int parsed;
					if (i + 1 < args.Length && int.TryParse(args[i + 1], out parsed) && parsed > 0)
					{
						_port = parsed;
					}
				}
			}
		}
		catch { }
	}

	/// <summary>
	/// Only when the transport has no Port property does it fall back to a port field. A value that
	/// is not int or ushort, or is zero, leaves _port unchanged, and reflection errors are
	/// swallowed.
	/// </summary>
	void DetectPortIfPossible()
	{
		try
		{
			// Read the port from the active transport if it exposes one
			if (Transport.activeTransport != null)
			{
				var t = Transport.activeTransport.GetType();
				var prop = t.GetProperty("Port");
				if (prop != null)
				{
					object val = prop.GetValue(Transport.activeTransport, null);
					if (val is int || val is ushort)
					{
						int p = Convert.ToInt32(val);
						if (p > 0) _port = p;
					}
				}
				else
				{
					var field = t.GetField("port");
					if (field != null)
					{
						object val = field.GetValue(Transport.activeTransport);
						if (val is int || val is ushort)
						{
							int p = Convert.ToInt32(val);
							if (p > 0) _port = p;
						}
					}
				}
			}
		}
		catch { }
	}

	private IEnumerator RegisterLoop()
	{
		// The wait comes first, so this loop's first registration lands one interval after the
		// immediate RegisterOnce started beside it.
		var wait = new WaitForSeconds(_interval);
		while (true)
		{
			yield return wait;
			// A stopped server is no longer advertised; Update starts registration again when a
			// server starts.
			if (!NetworkServer.active)
			{
				_registrationStarted = false;
				yield break;
			}
			// Yielding on the nested coroutine means the next interval begins only after this
			// request finishes, so a slow master stretches the period.
			yield return RegisterOnce();
		}
	}

	private IEnumerator RegisterOnce()
	{
		string addr = _publicIp;
		if (string.IsNullOrEmpty(addr))
		{
			try
			{
				var ips = Dns.GetHostAddresses(Dns.GetHostName());
				for (int i = 0; i < ips.Length; i++)
				{
					if (ips[i].AddressFamily == AddressFamily.InterNetwork)
					{
						addr = ips[i].ToString();
						break;
					}
				}
				if (string.IsNullOrEmpty(addr)) addr = "127.0.0.1";
			}
			catch { addr = "127.0.0.1"; }
		}

		int players = 0;
		int maxp = 0;
		try
		{
			if (NetworkServer.active)
			{
				// Lobby player objects are counted first; if none are found, the count falls back
				// to the number of open connections.
				try { players = UnityEngine.Object.FindObjectsOfType<LobbyPlayerScript>().Length; } catch { }
				if (players <= 0 && NetworkServer.connections != null) players = NetworkServer.connections.Count;
			}
		}
		catch { }
		try
		{
			NetworkManager mgr = NetworkManager.singleton;
			if (mgr != null) maxp = mgr.maxConnections;
			// 18 is used when the manager is missing or reports a non-positive limit.
			if (maxp <= 0) maxp = 18;
		}
		catch { maxp = 18; }

		string url = _masterUrl.TrimEnd('/') + "/register";
		var form = new WWWForm();
		form.AddField("address", addr);
		form.AddField("port", _port.ToString());
		form.AddField("name", _serverName);
		form.AddField("players", players.ToString());
		form.AddField("max", maxp.ToString());

		using (var req = UnityWebRequest.Post(url, form))
		{
			yield return req.SendWebRequest();
			if (req.isNetworkError || req.isHttpError)
			{
				Logger.LogWarning("Master register failed: " + req.error);
			}
			else
			{
				Logger.LogInfo("Master register ok: " + addr + ":" + _port);
			}
		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.F5)) // Toggle with F5
		{
			_showBrowser = !_showBrowser;
			// Opening with F5 fetches only when no fetch is running and the cooldown has passed;
			// closing never fetches.
			if (_showBrowser && Time.realtimeSinceStartup >= _nextRefreshAt && !_refreshInProgress)
			{
				StartCoroutine(RefreshServerList());
			}
		}

		// If server starts after plugin loads, start registration once
		if (!_registrationStarted && NetworkServer.active)
		{
			DetectPortIfPossible();
			StartCoroutine(RegisterLoop());
			StartCoroutine(RegisterOnce());
			_registrationStarted = true;
			Logger.LogInfo("MasterLink server registration started (late): " + _masterUrl);
		}
	}

	void OnGUI()
	{
		if (!_showBrowser) return;

		GUILayout.BeginArea(new Rect(20, 20, 720, 440), GUI.skin.window);
		GUILayout.Label("Master: " + _masterUrl);
		GUILayout.BeginHorizontal();
		if (GUILayout.Button(_refreshInProgress ? "Refreshing..." : "Refresh", GUILayout.Width(120)))
		{
			if (!_refreshInProgress) StartCoroutine(RefreshServerList());
		}
		GUILayout.Label(_status);
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Close", GUILayout.Width(80))) _showBrowser = false;
		GUILayout.EndHorizontal();

		_scroll = GUILayout.BeginScrollView(_scroll, GUILayout.ExpandHeight(true));
		GUILayout.BeginHorizontal();
		GUILayout.Label("Name", GUILayout.Width(300));
		GUILayout.Label("Address", GUILayout.Width(220));
		GUILayout.Label("Players", GUILayout.Width(80));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		// RefreshServerList clears and refills the list in one coroutine step with no yield
		// between, so OnGUI never draws a half-filled list.
		foreach (var e in _entries)
		{
			GUILayout.BeginHorizontal("box");
			GUILayout.Label(string.IsNullOrEmpty(e.name) ? "Unnamed" : e.name, GUILayout.Width(300));
			GUILayout.Label(e.address + ":" + e.port, GUILayout.Width(220));
			GUILayout.Label(string.Format("{0}/{1}", e.players, e.max), GUILayout.Width(80));
			if (GUILayout.Button("Join", GUILayout.Width(80))) TryJoin(e.address, e.port);
			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}

	void TryJoin(string host, int port)
	{
		try
		{
			LobbyNetworkManagerScript lobby = UnityEngine.Object.FindObjectOfType<LobbyNetworkManagerScript>();
			if (lobby == null)
			{
				Logger.LogWarning("Cannot join: LobbyNetworkManagerScript not found.");
				return;
			}

			TelepathyTransport transport = lobby.GetComponent<TelepathyTransport>();
			if (transport != null)
			{
				// Clamping keeps the value inside the ushort range, so a port of 0 left by a
				// failed parse becomes 1 and 70000 becomes 65535. Without a TelepathyTransport,
				// the transport keeps its own port.
				transport.port = (ushort)Mathf.Clamp(port, 1, 65535);
			}
			lobby.networkAddress = host;
			lobby.StartClient();
			_showBrowser = false;
		}
		catch (Exception ex)
		{
			Logger.LogError("Join failed: " + ex.Message);
		}
	}

	private IEnumerator RefreshServerList()
	{
		_refreshInProgress = true;
		_status = "";
		string url = _masterUrl.TrimEnd('/') + "/list";
		using (UnityWebRequest req = UnityWebRequest.Get(url))
		{
			yield return req.SendWebRequest();
			// The list is cleared before the error check, so a failed fetch leaves the browser
			// empty rather than showing old rows.
			_entries.Clear();
			if (req.isNetworkError || req.isHttpError)
			{
				_status = "Error: " + req.error;
			}
			else
			{
				try
				{
					string body = req.downloadHandler.text ?? "";
					string[] lines = body.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i < lines.Length; i++)
					{
						string[] parts = lines[i].Split('|');
						if (parts.Length >= 4)
						{
							string[] hostPort = parts[0].Split(':');
							if (hostPort.Length >= 2)
							{
								var e = new Entry();
								e.address = hostPort[0];
								int.TryParse(hostPort[1], out e.port);
								e.name = parts[1];
								int.TryParse(parts[2], out e.players);
								int.TryParse(parts[3], out e.max);
								_entries.Add(e);
							}
						}
					}
					_status = string.Format("{0} server(s)", _entries.Count);
				}
				catch (Exception ex)
				{
					_status = "Parse error: " + ex.Message;
				}
			}
		}
		_refreshInProgress = false;
		// The 5-second cooldown counts from the end of the fetch, not its start.
		_nextRefreshAt = Time.realtimeSinceStartup + 5f;
	}
}
