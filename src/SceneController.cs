/*
 * Shows the scores that the game stored in PlayerPrefs and decides whether the match is over. Each
 * time the object is enabled, it picks the end-point limit from the single-player or the RPC keys
 * and fills the name and score labels. It then compares the human score with the best computer
 * score to show a win, draw or loss, and counts offline wins and losses in SecurePlayerPrefs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneController : MonoBehaviour
{
    public int EndGameAtPoints { get; private set; }

    public Text Result;
    public Text Result2;
    public Text[] PlayerName;
    public Text[] PlayerScore;

    // Use this for initialization
    private void Start()
    {
    }

    public void OnEnable()
    {
        // 400 is used when neither end key is 1; 200 is checked last, so it wins if both keys are
        // set.
        EndGameAtPoints = 400;
        // Offline games use the single-player keys; networked games use the keys written by the
        // lobby.
        if (!Network.isServer && !Network.isClient)
        {
            if (PlayerPrefs.GetInt("toggleEnd300", 0) == 1)
                EndGameAtPoints = 300;
            if (PlayerPrefs.GetInt("toggleEnd200", 0) == 1)
                EndGameAtPoints = 200;
        }
        else
        {
            if (PlayerPrefs.GetInt("toggleEnd300RPC", 0) == 1)
                EndGameAtPoints = 300;
            if (PlayerPrefs.GetInt("toggleEnd200RPC", 0) == 1)
                EndGameAtPoints = 200;
        }

        // PlayerName and PlayerScore need at least PlayerCount entries. Keys are built per index,
        // so index 2 reads Player_2_Name, Player_2_Score, Player_2_Human and Player_2_TilesLeft.
        var PlayerCount = PlayerPrefs.GetInt("PlayerCount");
        var MenschScore = 0;
        var CPUScore = 0;
        var Ende = false;
        Result.text = language.GetString(language.languageid.ZWiSCHENSTAND);
        Result2.text = language.GetString(language.languageid.KEINEZUEGEMEHR);
        for (var i = 0; i < PlayerCount; i++)
        {
            var key = "Player_" + i.ToString() + "_";
            var Name = PlayerPrefs.GetString(key + "Name");
            var Score = PlayerPrefs.GetInt(key + "Score");
            var Human = PlayerPrefs.GetInt(key + "Human");
            var TilesLeft = PlayerPrefs.GetInt(key + "TilesLeft");
            PlayerName[i].text = Name;
            PlayerScore[i].text = Score.ToString();
            // A player with no tiles left replaces the default message; if several players have
            // none, the last one is named.
            if (TilesLeft == 0)
            {
                Result.text = language.GetString(language.languageid.ZWiSCHENSTAND);
                Result2.text = string.Format(language.GetString(language.languageid.SPIELERHATKEINESTEINEMEHR), Name);
            }
            if (Score >= EndGameAtPoints)
            {
                Ende = true;
            }
            // Each human overwrites MenschScore, so only the last human's score counts, while
            // CPUScore keeps the highest computer score, starting from 0.
            if (Human == 1)
            {
                MenschScore = Score;
            }
            else
            {
                if (Score > CPUScore) CPUScore = Score;
            }
        }

        for (var i = PlayerCount; i < PlayerName.Length; i++)
        {
            PlayerName[i].text = string.Empty;
            PlayerScore[i].text = string.Empty;
        }

        // The match ends once any player reaches the limit. With a limit of 200, a human on 210
        // and the best computer on 180, it is a win. A draw changes no statistic.
        if (Ende)
        {
            if (MenschScore > CPUScore)
            {
                Result.text = language.GetString(language.languageid.GEWONNEN);
                Result2.text = string.Empty;
                UpdateStatistic(true);
            }
            if (MenschScore == CPUScore)
            {
                Result.text = language.GetString(language.languageid.UNENTSCHIEDEN);
                Result2.text = string.Empty;
            }
            if (MenschScore < CPUScore)
            {
                Result.text = language.GetString(language.languageid.VERLOREN);
                Result2.text = string.Empty;
                UpdateStatistic(false);
            }
        }
    }

    private void UpdateStatistic(bool won)
    {
        // Only games without a network connection change the statistics. Counters are stored as
        // text: a missing value counts as 0, and a non-numeric one makes Convert.ToInt32 throw.
        if (!Network.isServer && !Network.isClient)
        {
            var key = won ? "GamesWon" : "GamesLost";
            var wonString = SecurePlayerPrefs.GetString(key, SecurePlayerPrefs.passwordDefault);
            var won2 = string.IsNullOrEmpty(wonString) ? 0 : System.Convert.ToInt32(wonString);
            won2++;
            SecurePlayerPrefs.SetString(key, won2.ToString(), SecurePlayerPrefs.passwordDefault);
        }
    }

    public void SwitchToGameScene()
    {
        Application.LoadLevel(1);
    }

    public void EndGame()
    {
        Application.Quit();
    }
}
