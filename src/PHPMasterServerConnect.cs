using System;
using System.Collections;
using System.Collections.Generic;
using Assets.BL;
using UnityEngine;

/// <summary>
/// Talks to the game's master server (PHP scripts under UserInfo.ServerUrl): while this copy is a
/// server it registers its game and keeps the entry fresh, and it fetches the host list of a game
/// type. Each host comes as one line: guid, address, port, players connected, players allowed,
/// game name and comment, separated by tabs.
/// </summary>
public class PHPMasterServerConnect : MonoBehaviour
{
    private const float RegistrationSeconds = 5;

    public string gameType;
    public string gameName;

    private HostData[] hostList;
    private float nextRegistration;

    void Update()
    {
        if (Network.isServer && !string.IsNullOrEmpty(gameName) && Time.time >= nextRegistration)
        {
            nextRegistration = Time.time + RegistrationSeconds;
            StartCoroutine(RegisterHost());
        }
    }

    IEnumerator RegisterHost()
    {
        WWWForm form = new WWWForm();
        form.AddField("gameType", gameType);
        form.AddField("gameName", gameName);
        form.AddField("comment", string.Empty);
        form.AddField("port", Network.player.port.ToString());
        form.AddField("connectedPlayers", (Network.connections.Length + 1).ToString());
        form.AddField("playerLimit", Network.maxConnections.ToString());
        WWW w = new WWW(UserInfo.ServerUrl + "registerhost.php", form);
        yield return w;
        if (w.error != null)
        {
            Debug.Log(w.error);
        }
        w.Dispose();
    }

    public IEnumerator QueryPHPMasterServer(string gameType)
    {
        WWWForm form = new WWWForm();
        form.AddField("gameType", gameType);
        WWW w = new WWW(UserInfo.ServerUrl + "hostlist.php", form);
        yield return w;
        if (w.error != null)
        {
            Debug.Log(w.error);
        }
        else
        {
            List<HostData> hosts = new List<HostData>();
            foreach (string line in w.text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.TrimEnd('\r').Split('\t');
                if (fields.Length < 7) continue;
                hosts.Add(new HostData
                {
                    gameType = gameType,
                    guid = fields[0],
                    ip = new[] { fields[1] },
                    port = Convert.ToInt32(fields[2]),
                    connectedPlayers = Convert.ToInt32(fields[3]),
                    playerLimit = Convert.ToInt32(fields[4]),
                    gameName = fields[5],
                    comment = fields[6]
                });
            }
            hostList = hosts.ToArray();
        }
        w.Dispose();
    }

    public HostData[] PollHostList()
    {
        return hostList;
    }
}
