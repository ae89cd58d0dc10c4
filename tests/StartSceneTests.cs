/*
 * Checks the start scene: option toggles keep their values when the panel is hidden and shown
 * again, and the language switch changes both the title and the string table. The statistics line
 * shows the won and lost counts read from the encrypted prefs.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartSceneTests
{
    [Fact]
    public void OptionsKeepTheirValuesAfterHidingAndShowingAgain()
    {
        var t = new TestHost();
        t.Run("click ShowOptions", "toggle DrawRestriction on", "toggle UseSound off", "toggle toggleEnd300 on");
        Toggle drawRestriction = t.Host.Find<Toggle>("DrawRestriction");
        t.Run("click HideOptions");
        Assert.False(drawRestriction.gameObject.activeInHierarchy);
        // The toggle is switched off while hidden; the assertion after showing expects it back on,
        // restored from the stored option.
        drawRestriction.isOn = false;

        t.Run("click ShowOptions");

        Assert.True(drawRestriction.isOn);
        Assert.False(t.Host.Find<Toggle>("UseSound").isOn);
        Assert.True(t.Host.Find<Toggle>("toggleEnd300").isOn);
        Assert.False(t.Host.Find<Toggle>("toggleEnd200").isOn);
    }

    [Fact]
    public void LanguageSwitchChangesLabelsAndStrings()
    {
        var t = new TestHost();
        Text title = t.Host.Find<Text>("Title");
        string titleBefore = title.text;
        string opponentsBefore = language.GetString(language.languageid.GEGNER);

        t.Run("click OnButton_SwitchLanguage");

        Assert.NotEqual(titleBefore, title.text);
        // The title switches to the other language, so either text is accepted.
        Assert.Contains(title.text, new[] { "Dreiecke legen", "Triangle tiles" });
        Assert.NotEqual(opponentsBefore, language.GetString(language.languageid.GEGNER));
        Assert.Contains(language.GetString(language.languageid.GEGNER), new[] { "Gegner: ", "Opponents: " });
    }

    [Fact]
    public void StatisticsLineShowsTheStoredGames()
    {
        // Prefs are written after the reset and before the scene loads, so the controller reads
        // them on start; level 0 is the start scene.
        Engine.Reset();
        SecurePlayerPrefs.SetString("GamesWon", "3", SecurePlayerPrefs.passwordDefault);
        SecurePlayerPrefs.SetString("GamesLost", "2", SecurePlayerPrefs.passwordDefault);
        SceneBuilder.RegisterAll();
        Engine.LoadScene(0);
        Engine.Frame(0.05f);
        string statistics = Object.FindObjectOfType<StartSceneController>().statistics.text;
        // The line ends with the lost count, after the won count.
        Assert.Matches("3 .* 2$", statistics);
    }
}
