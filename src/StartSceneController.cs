/*
 * Drives the start menu. On Start it restores the saved player name, the computer-opponent count
 * and the win/loss statistics into the UI, and once per app session it posts device and score data
 * to a stats server. Update shows at most one ad each time the static showAdvertisement flag is
 * armed, and spins rotatingTile. Buttons load scenes by their Scenes index, dropping legacy
 * network connections first where needed. ShowOptions copies PlayerPrefs 1/0 ints into the toggles
 * and HideOptions writes them back, so changes persist only when the panel is closed through
 * HideOptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

[ExecuteInEditMode]
public class StartSceneController : MonoBehaviour
{
    public InputField PlayerName;
    public Text amountComputer;
    public Slider slider;
    public Toggle DrawRestriction;
    public Toggle HideImpossibleTiles;
    public Toggle ShowPossibleTiles;
    public Toggle UseSound;
    public GameObject rotatingTile;
    public GameObject options;
    public Text statistics;
    public GameObject rules;

    public Toggle toggleEnd200;
    public Toggle toggleEnd300;
    public Toggle toggleEnd400;
    public GameObject textFree;
    
    /// <summary>
    /// Static, so it survives scene loads: the stats post runs only on the first Start of the
    /// session.
    /// </summary>
    private static bool sendStart = true;
    /// <summary>
    /// Static ad flag. It is armed at launch and again by StartGame for offline games, and cleared
    /// once an ad is shown or when ads are unsupported.
    /// </summary>
    private static bool showAdvertisement = true;

    // Use this for initialization
    void Start()
    {
        if (sendStart)
        {
            StartCoroutine(SendStartToServer());
        }
        sendStart = false;

        if(textFree != null)
        {
            textFree.SetActive(false);
        }
        
        
        if (textFree != null)
        {
            textFree.SetActive(true);
        }
        // Without ad support the flag is cleared, so Update never tries to show an ad.
        if (Advertisement.isSupported)
        {
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
        }
        else
        {
            showAdvertisement = false;
        }

        if (PlayerName != null)
        {
            PlayerName.text = PlayerPrefs.GetString("Name", string.Empty);
        }
		if (slider != null)
		{
			// Defaults to one computer opponent when nothing is stored; the label is refreshed
			// right after to match.
			slider.value = PlayerPrefs.GetInt("ComputerPlayers", 1);
		}
        OnComputerAmountChanged();
		if (statistics != null)
		{
			// Win and loss counts are kept in SecurePlayerPrefs. An empty value counts as 0, and a
			// non-numeric one makes Convert.ToInt32 throw.
			string wonGames = SecurePlayerPrefs.GetString("GamesWon", SecurePlayerPrefs.passwordDefault);
            string lostGames = SecurePlayerPrefs.GetString("GamesLost", SecurePlayerPrefs.passwordDefault);
            int won = string.IsNullOrEmpty(wonGames) ? 0 : Convert.ToInt32(wonGames);
            int lost = string.IsNullOrEmpty(lostGames) ? 0 : Convert.ToInt32(lostGames);
			// STATISTIK takes won then lost, e.g. 5 and 2 give "games won: 5 ... games lost: 2" in
			// English.
			statistics.text = string.Format(language.GetString(language.languageid.STATISTIK), won, lost);
		}
	}

	public void Update()
    {
        if (showAdvertisement)
        {
            if (Advertisement.isSupported)
            {
                if (Advertisement.isInitialized)
                {
                    // Each check gates the next. The flag is cleared before Show so one arming
                    // yields one ad, and until an ad is ready Update keeps polling every frame.
                    if (Advertisement.IsReady())
                    {
                        showAdvertisement = false;
                        Advertisement.Show();
                    }
                }
            }
        }

        if (rotatingTile != null)
        {
            // Turns the tile 20 degrees per second about z, scaled by frame time so the speed does
            // not depend on frame rate.
            rotatingTile.transform.Rotate(new Vector3(0, 0, -20 * Time.deltaTime));
        }
	}

    public void StartGame()
    {
        PlayerPrefs.SetString("Name", PlayerName.text);
        if (slider != null)
        {
            PlayerPrefs.SetInt("ComputerPlayers", (int)slider.value);
        }

        // Only offline games re-arm the ad.
        if (!Network.isServer && !Network.isClient)
        {
            showAdvertisement = true;
        }

        Application.LoadLevel((int)Scenes.Game);
    }

    public void OnComputerAmountChanged()
    {
        if (slider != null && amountComputer != null)
        {
            // The slider value is truncated to int, e.g. 3 yields "Opponents: 3" in English.
            int val = (int)slider.value;
			amountComputer.text = language.GetString(language.languageid.GEGNER) + val;
		}
	}

    public void StartSolo()
    {
        // Drops any network session before entering solo setup.
        Network.Disconnect();
        Application.LoadLevel((int)Scenes.PlaySolo);
    }

    public void StartNetwork()
    {
        Application.LoadLevel((int)Scenes.PlayNetwork);
    }

    public void EndGame()
    {
        Application.Quit();
    }

    public void LoadStart()
    {
        // A host unregisters from the master server before disconnecting; clients just disconnect.
        if (Network.isServer)
        {
            MasterServer.UnregisterHost();
        }

        if (Network.isServer || Network.isClient)
        {
            Network.Disconnect();
        }

        Application.LoadLevel((int)Scenes.Start);
    }

    public void LoadLogin()
    {
        Application.LoadLevel((int)Scenes.Login);
    }

    public void ShowOptions()
    {
        if (DrawRestriction != null)
        {
            // Missing keys read as 0, which means off; UseSound and toggleEnd400 default to on
            // instead.
            DrawRestriction.isOn = PlayerPrefs.GetInt("DrawRestriction") == 1;
        }
        if (HideImpossibleTiles != null)
        {
            HideImpossibleTiles.isOn = PlayerPrefs.GetInt("HideImpossibleTiles") == 1;
        }
        if (ShowPossibleTiles != null)
        {
            ShowPossibleTiles.isOn = PlayerPrefs.GetInt("ShowPossibleTiles") == 1;
        }
        if (UseSound != null)
        {
            UseSound.isOn = PlayerPrefs.GetInt("UseSound", 1) == 1;
        }
        if (toggleEnd200 != null)
        {
            toggleEnd200.isOn = PlayerPrefs.GetInt("toggleEnd200", 0) == 1;
        }
        if (toggleEnd300 != null)
        {
            toggleEnd300.isOn = PlayerPrefs.GetInt("toggleEnd300", 0) == 1;
        }
        if (toggleEnd400 != null)
        {
            toggleEnd400.isOn = PlayerPrefs.GetInt("toggleEnd400", 1) == 1;
        }
        options.SetActive(true);
    }

    public void OnButton_SwitchLanguage()
    {
        language.SwitchLanguage();
    }

    public void HideOptions()
    {
        // The panel is hidden first, then every toggle that is present is stored as 1 or 0 for
        // ShowOptions to read back.
        options.SetActive(false);
        if (DrawRestriction != null)
        {
            PlayerPrefs.SetInt("DrawRestriction", DrawRestriction.isOn ? 1 : 0);
        }
        if (HideImpossibleTiles != null)
        {
            PlayerPrefs.SetInt("HideImpossibleTiles", HideImpossibleTiles.isOn ? 1 : 0);
        }
        if (ShowPossibleTiles != null)
        {
            PlayerPrefs.SetInt("ShowPossibleTiles", ShowPossibleTiles.isOn ? 1 : 0);
        }
        if (UseSound != null)
        {
            PlayerPrefs.SetInt("UseSound", UseSound.isOn ? 1 : 0);
        }
        if (toggleEnd200 != null)
        {
            PlayerPrefs.SetInt("toggleEnd200", toggleEnd200.isOn ? 1 : 0);
        }
        if (toggleEnd300 != null)
        {
            PlayerPrefs.SetInt("toggleEnd300", toggleEnd300.isOn ? 1 : 0);
        }
        if (toggleEnd400 != null)
        {
            PlayerPrefs.SetInt("toggleEnd400", toggleEnd400.isOn ? 1 : 0);
        }
        
    }

    public void ShowRules()
    {
        rules.SetActive(true);
    }

    public void HideRules()
    {
        rules.SetActive(false);
    }

    IEnumerator SendStartToServer()
    {
        // Posts the device id, the stored internal user id, the name and the played/won/lost
        // counts as a form. GamesPlayed comes from plain PlayerPrefs, while won and lost come from
        // SecurePlayerPrefs.
        WWWForm form = new WWWForm();
        string dId = SystemInfo.deviceUniqueIdentifier;
        string uId = SecurePlayerPrefs.GetString("InternalUserId", SecurePlayerPrefs.passwordDefault);
        string name = PlayerPrefs.GetString("Name");
        string played = PlayerPrefs.GetString("GamesPlayed", "0");
        string won = SecurePlayerPrefs.GetString("GamesWon", SecurePlayerPrefs.passwordDefault);
        string lost = SecurePlayerPrefs.GetString("GamesLost", SecurePlayerPrefs.passwordDefault);

        form.AddField("DeviceId", dId);
        form.AddField("UserId", uId);
        form.AddField("Name", name);
        form.AddField("Played", played);
        form.AddField("Won", won);
        form.AddField("Lost", lost);
        WWW w = new WWW("https://www.tile-game-stats.example/trimos/start.php", form);
        // Yields until the request finishes; errors are only logged.
        yield return w;
        if (w.error != null)
        {
            Debug.Log(w.error + "\r\n");
            w.Dispose();
        }
        else
        {
            if(w.text.StartsWith("Registered"))
            {
                // A reply like Registered|42 is split on '|' and its second field, 42, is stored
                // as InternalUserId, which is sent back on later launches.
                string[] info = w.text.Split('|');
                SecurePlayerPrefs.SetString("InternalUserId",info[1], SecurePlayerPrefs.passwordDefault);
            }
            w.Dispose();
        }
    }
}
