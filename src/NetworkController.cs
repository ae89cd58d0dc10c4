/*
 * Runs the multiplayer lobby on Unity's legacy networking. A host saves its chosen rules, starts a
 * server and registers a game whose name packs those settings into pipe-separated fields. Every
 * instance asks the PHPMasterServerConnect component for the game list every five seconds and
 * rebuilds a list of open games that can be clicked. Clicking a game connects to it and copies the
 * host's rules into the RPC preference keys; the joining client then sends its id and name to the
 * host through the AddClient RPC. Once the host has accepted as many players as the slider held in
 * StartServer, it broadcasts StartNetworkGame and every peer loads scene 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.BL;
using UnityEngine;
using UnityEngine.UI;

public class NetworkController : MonoBehaviour
{
    private const string MasterServerHostName = "!k.games.trimos";
    public Button buttonCreateGame;
    public Toggle toggleDrawRestriction;
    public Toggle toggleHideImpossibleTiles;
    public Toggle toggleShowPossibleTiles;

    public InputField PlayerName;
    public Slider slider;
    public GameObject PanelNetworkServerList;
    public GameObject ServerItem;
    public Toggle toggleEnd200;
    public Toggle toggleEnd300;
    public Toggle toggleEnd400;
    /// <summary>
    /// Players the host has accepted, keyed by internal user id; only AddClient fills it, and its
    /// count decides when the game starts.
    /// </summary>
    public readonly Dictionary<string, playeridname> networkPlayers = new Dictionary<string, playeridname>();

    /// <summary>
    /// Number of remote players the host waits for, copied from the slider in StartServer; it stays
    /// 0 on clients.
    /// </summary>
    private int NeededNetWorkPlayer;
    /// <summary>
    /// Server-list items created by BuildServerItems, kept so the next rebuild can destroy them.
    /// </summary>
    private readonly List<GameObject> _buttons = new List<GameObject>();

    // Use this for initialization
    private void Start()
    {
        PlayerName.text = SecurePlayerPrefs.GetString("RegUserName", SecurePlayerPrefs.passwordDefault);
        slider.value = PlayerPrefs.GetInt("ComputerPlayers", 1);
        toggleDrawRestriction.isOn = PlayerPrefs.GetInt("DrawRestrictionRPC", 0) == 1;
        toggleHideImpossibleTiles.isOn = PlayerPrefs.GetInt("HideImpossibleTilesRPC", 0) == 1;
        toggleShowPossibleTiles.isOn = PlayerPrefs.GetInt("ShowPossibleTilesRPC", 0) == 1;
        // The end-points choice is not restored from preferences, so each visit starts with 200
        // selected.
        toggleEnd200.isOn = true;
        toggleEnd300.isOn = false;
        toggleEnd400.isOn = false;
        // Polls the game list one second after start and then every five seconds.
        InvokeRepeating("RefreshHostList", 1, 5);
    }

    [RPC]
    public void SwitchToGameScene()
    {
        StartGame();

        // Only the host forwards the call, so a client that receives this RPC loads the scene
        // without sending it on again.
        if (Network.isServer)
        {
            networkView.RPC("SwitchToGameScene", RPCMode.Others);
        }
        MasterServer.UnregisterHost();
    }

    public void UpdateRegUserName()
    {
        if ((PlayerName != null) && (!string.IsNullOrEmpty(PlayerName.text)))
        {
            SecurePlayerPrefs.SetString("RegUserName", PlayerName.text, SecurePlayerPrefs.passwordDefault);
        }
    }

    public void StartGame()
    {
        // Stops any host-list query coroutines that RefreshHostList started on this component
        // before the scene is replaced.
        StopAllCoroutines();
        MasterServer.UnregisterHost();
        Application.LoadLevel(3);
    }

    public void StartServer()
    {
        // The slider counts remote players; InitializeServer is given one connection more, e.g.
        // slider 2 gives 3.
        NeededNetWorkPlayer = (int) slider.value;
        PlayerPrefs.SetInt("ComputerPlayers", (int) slider.value);
        // In a networked game SceneController reads the RPC keys, not the single-player ones. No
        // key is written for 400 points; with both end keys at 0, SceneController falls back to
        // 400.
        PlayerPrefs.SetInt("DrawRestrictionRPC", toggleDrawRestriction.isOn ? 1 : 0);
        PlayerPrefs.SetInt("HideImpossibleTilesRPC", toggleHideImpossibleTiles.isOn ? 1 : 0);
        PlayerPrefs.SetInt("ShowPossibleTilesRPC", toggleShowPossibleTiles.isOn ? 1 : 0);
        PlayerPrefs.SetInt("toggleEnd300RPC", toggleEnd300.isOn ? 1 : 0);
        PlayerPrefs.SetInt("toggleEnd200RPC", toggleEnd200.isOn ? 1 : 0);

        // Drops an earlier registration if this instance is already hosting.
        if (Network.isServer)
        {
            MasterServer.UnregisterHost();
        }
        // The port falls in 25001–25499 because the integer Random.Range excludes its maximum. NAT
        // punch-through is requested only when the machine has no public address.
        Network.InitializeServer((int) slider.value + 1, UnityEngine.Random.Range(25001, 25500),
            !Network.HavePublicAddress());
        UpdateRegUserName();
        buttonCreateGame.interactable = false;
    }

    private void OnServerInitialized()
    {
        Debug.Log("Server Initializied");

        // The game name has the fields id|name|players|end points|draw restriction|hide
        // impossible|show possible. With slider 2, 300 points and only draw restriction on, it
        // reads id|name|3|300|1|0|0, and BuildServerItems and OnButtonClick read these fields by
        // index.
        var gameName = SecurePlayerPrefs.GetString("InternalUserId", SecurePlayerPrefs.passwordDefault) + "|" +
                       PlayerName.text +
                       "|" + (slider.value + 1);

        // Only when exactly one end toggle is on does the name get the seven fields that the
        // readers need for the rule flags.
        if (toggleEnd200.isOn) gameName += "|" + 200;
        if (toggleEnd300.isOn) gameName += "|" + 300;
        if (toggleEnd400.isOn) gameName += "|" + 400;

        gameName += "|" + (toggleDrawRestriction.isOn ? "1" : "0");
        gameName += "|" + (toggleHideImpossibleTiles.isOn ? "1" : "0");
        gameName += "|" + (toggleShowPossibleTiles.isOn ? "1" : "0");

        // The name is also stored on the master-server component, then registered under that
        // component's gameType, which RefreshHostList queries.
        var profile = GetComponent<PHPMasterServerConnect>();
        profile.gameName = gameName;

        MasterServer.RegisterHost(profile.gameType, gameName);
    }

    private void OnConnectedToServer()
    {
        Debug.Log("Server Joined");

        var id = SecurePlayerPrefs.GetString("InternalUserId", SecurePlayerPrefs.passwordDefault);

        // Sends this client's identity to the host only; Unity fills AddClient's
        // NetworkMessageInfo argument on the receiving side.
        GetComponent<NetworkView>().RPC("AddClient", RPCMode.Server, id, PlayerName.text);
    }

    private void OnPlayerConnected(NetworkPlayer player)
    {
        Debug.Log("Player  connected from " + player.ipAddress + ":" + player.port);
    }

    [RPC]
    private void ConnectionOk(NetworkPlayer player, string result)
    {
    }

    [RPC]
    private void StartNetworkGame()
    {
        // Runs on every peer, the host included, when the host broadcasts StartNetworkGame to all.
        SwitchToGameScene();
    }

    #region HostListStuff

    private void OnFailedToConnect(NetworkConnectionError err)
    {
        Debug.Log(string.Concat("FailedToConnecet: ", err, "\r\n"));
    }

    private void OnFailedToConnectToMasterServer(NetworkConnectionError err)
    {
        Debug.Log(string.Concat("OnFailedToConnectToMasterServer: ", err, "\r\n"));
    }

    private void OnDisconnectedFromServer(NetworkDisconnection dis)
    {
        Debug.Log(string.Concat("OnDisconnectedFromServer: ", dis, "\r\n"));
    }

    public void OnPlayerDisconnected(NetworkPlayer player)
    {
        Debug.Log("Clean up after player " + player);
        // Removes the buffered RPCs and network-instantiated objects that the leaving player
        // owned.
        Network.RemoveRPCs(player);
        Network.DestroyPlayerObjects(player);
    }

    public void RefreshHostList()
    {
        var profile = GetComponent<PHPMasterServerConnect>();
        // The query runs as a coroutine, so the BuildServerItems call below uses whatever
        // PollHostList holds now, which may still come from an earlier query.
        StartCoroutine(profile.QueryPHPMasterServer(profile.gameType));
        BuildServerItems();
    }

    private void OnMasterServerEvent(MasterServerEvent msEvent)
    {
        // After this host's registration succeeds, the list is rebuilt at once so its own game
        // shows up, with its button disabled.
        if (msEvent == MasterServerEvent.RegistrationSucceeded)
        {
            RefreshHostList();
        }
    }

    /**
     *       Internal USER ID|USER NAME|GAMER COUNT
     *      0               |1        |2
     */

    private void BuildServerItems()
    {
        // Rebuilds the list from scratch on each call: old items are removed, then one item is
        // created for each game that still has a free place.
        var id = SecurePlayerPrefs.GetString("InternalUserId", SecurePlayerPrefs.passwordDefault);
        var profile = GetComponent<PHPMasterServerConnect>();
        var hosts = profile.PollHostList();
        // now destroy the panel content
        PanelNetworkServerList.transform.DetachChildren();
        foreach (var but in _buttons)
        {
            Destroy(but);
        }
        _buttons.Clear();
        if (hosts != null)
        {
            Canvas.ForceUpdateCanvases();
            var panelsize = (RectTransform) PanelNetworkServerList.transform;
            // The panel is 40 units tall per host with a floor of 400: 15 hosts give 600, 3 hosts
            // give 400. Full hosts are counted here even though the loop below skips them.
            var anzahlserver = hosts.Length*40;
            if (anzahlserver < 400) anzahlserver = 400;
            panelsize.sizeDelta = new Vector2(panelsize.sizeDelta.x, anzahlserver);
            Canvas.ForceUpdateCanvases();

            for (var i = 0; i < hosts.Length; ++i)
            {
                if (hosts[i].connectedPlayers == hosts[i].playerLimit)
                {
                    //this is checked in the field full
                    continue;
                }
                var hostcomment = hosts[i].comment;
                var gameName = hosts[i].gameName;
                var hoststrings = gameName.Split('|');
                var buttonGo = (GameObject) Instantiate(ServerItem);
                _buttons.Add(buttonGo);
                buttonGo.transform.SetParent(PanelNetworkServerList.transform);
                var buttonText = buttonGo.GetComponentInChildren<Text>();
                buttonText.text = string.Format(language.GetString(language.languageid.SERVERLISTITME), hoststrings[1],
                    hosts[i].connectedPlayers, hosts[i].playerLimit);
                var button = buttonGo.GetComponentInChildren<Button>();
                // These are loop-local variables, so each listener captures its own host's guid,
                // name and comment and not the values of the last iteration.
                var hostname = hosts[i].guid;
                // A game whose first field equals this player's internal id is this player's own
                // game and cannot be joined.
                button.interactable = (!hoststrings[0].Equals(id));
                button.onClick.AddListener(delegate { OnButtonClick(hostname, gameName, hostcomment); });
                // Names with fewer than seven fields keep the item's default flag icons.
                if (hoststrings.Length < 7) continue;

                // Children 1 to 3 show the end-point choice from field 3. Children 4, 5 and 6 show
                // the rule flags from fields 4, 6 and 5, in that order.
                buttonGo.transform.GetChild(1).gameObject.SetActive(hoststrings[3].Equals("200"));
                buttonGo.transform.GetChild(2).gameObject.SetActive(hoststrings[3].Equals("300"));
                buttonGo.transform.GetChild(3).gameObject.SetActive(hoststrings[3].Equals("400"));
                buttonGo.transform.GetChild(4).gameObject.SetActive(hoststrings[4].Equals("1"));
                buttonGo.transform.GetChild(5).gameObject.SetActive(hoststrings[6].Equals("1"));
                buttonGo.transform.GetChild(6).gameObject.SetActive(hoststrings[5].Equals("1"));
            }
            var scrollrect = PanelNetworkServerList.gameObject.GetComponentInParent<ScrollRect>();
            // A value of 1 scrolls the list to its top.
            scrollrect.verticalNormalizedPosition = 1;
            Canvas.ForceUpdateCanvases();
        }
    }


    private void OnButtonClick(string host, string gameName, string hostcomment)
    {
        // Joining a game first withdraws this instance's own registration if it is hosting.
        if (Network.isServer)
        {
            MasterServer.UnregisterHost();
        }
        var profile = GetComponent<PHPMasterServerConnect>();
        var hosts = profile.PollHostList();
        // The host is looked up again by guid in the current poll result; if it is no longer
        // listed, nothing happens.
        foreach (var thost in hosts)
        {
            if (thost.guid.Equals(host))
            {
                var hoststrings = gameName.Split('|');
                var connectionresult = Network.Connect(thost);
                if (hoststrings.Length < 7) break;
                // The host's rules overwrite the local RPC preferences so the game scene uses the
                // same settings as the host. For a 400-point game both end keys become 0, which
                // SceneController reads as 400.
                PlayerPrefs.SetInt("DrawRestrictionRPC", hoststrings[4].Equals("1") ? 1 : 0);
                PlayerPrefs.SetInt("HideImpossibleTilesRPC", hoststrings[5].Equals("1") ? 1 : 0);
                PlayerPrefs.SetInt("ShowPossibleTilesRPC", hoststrings[6].Equals("1") ? 1 : 0);
                PlayerPrefs.SetInt("toggleEnd300RPC", hoststrings[3].Equals("300") ? 1 : 0);
                PlayerPrefs.SetInt("toggleEnd200RPC", hoststrings[3].Equals("200") ? 1 : 0);
                break;
            }
        }
    }

    /// <summary>
    /// Id and display name of an accepted remote player.
    /// </summary>
    public struct playeridname
    {
        public string id;
        public string name;
    }

    #endregion

    #region p2p

    [RPC]
    private void AddClient(string clientPlayersId, string clientPlayersName, NetworkMessageInfo info)
    {
        Debug.Log("client wants to add: id=" + clientPlayersId + " name=" + clientPlayersName);
        var player = info.networkView.owner;
        // A request is ignored when its id is already stored or its name equals the host's own
        // name, so repeated AddClient calls never add a player twice.
        var clientAlreadyConnected = networkPlayers.Values.Any(item => item.id.Equals(clientPlayersId));
        if (!clientAlreadyConnected && !PlayerName.text.Equals(clientPlayersName))
        {
            var p = new playeridname {id = clientPlayersId, name = clientPlayersName};
            networkPlayers.Add(clientPlayersId, p);
            UserInfo.networkPlayers.Add(clientPlayersId, new UserInfo.playeridname {id = clientPlayersId, name = clientPlayersName});
            // ConnectionOk goes to all peers and carries the sender's NetworkPlayer.
            GetComponent<NetworkView>().RPC("ConnectionOk", RPCMode.All, player, "ok");
        }

        // This check runs on every request, even an ignored one. With NeededNetWorkPlayer at 2,
        // the second accepted client triggers StartNetworkGame on all peers, the host included.
        if (Network.isServer && NeededNetWorkPlayer == networkPlayers.Count)
        {
            GetComponent<NetworkView>().RPC("StartNetworkGame", RPCMode.All);
        }
    }

    public void StartNetwork()
    {
        StopAllCoroutines();
        // Unlike StartGame, this does not unregister from the master server.
        Application.LoadLevel(4);
    }

    #endregion
}
