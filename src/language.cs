/*
 * Localizes a UI Text between German and English. Each instance takes its German text from its
 * Text component at Start and its English text from the en field, and repaints when the static
 * LanguageSwitched event fires. The current language is static, shared by all instances and by the
 * static GetString lookup that returns format strings for the languageid keys. The choice is saved
 * in PlayerPrefs under "language" and read back in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class language : MonoBehaviour
{
	/// <summary>
	/// English text, set in the inspector.
	/// </summary>
	public string en;
	/// <summary>
	/// German text, captured from the Text component in Start.
	/// </summary>
	private string de;


	public enum languageid
	{
		STATISTIK,
		GEGNER,
		ZWiSCHENSTAND,
		STEINE,
		KEINEZUEGEMEHR,
		SPIELERHATKEINESTEINEMEHR,
		GEWONNEN,
		UNENTSCHIEDEN,
        VERLOREN,
        SERVERLISTITME
	}

	private static SystemLanguage _currentLanguage;

	private static event EventHandler LanguageSwitched;

	void Awake () 
	{ 
		// A saved "de" or "en" overrides the system language; any other system language is kept as
		// is.
		string lang = PlayerPrefs.GetString ("language", "undefine");
		_currentLanguage = Application.systemLanguage;
		if (lang.Equals ("de")) 
		{
			_currentLanguage = SystemLanguage.German;
		}
		if (lang.Equals ("en")) 
		{
			_currentLanguage = SystemLanguage.English;
		}
	}


	void Start ()
	{
		de = this.GetComponent<Text> ().text;
	
		// Subscribed to the static event here and removed in OnDestroy, so destroyed objects are
		// not called.
		LanguageSwitched += language_LanguageSwitched;
		RefreshLanguage ();
	}

	private void RefreshLanguage ()
	{
		// Languages other than German and English leave the text unchanged.
		switch (_currentLanguage) 
		{
	
		case SystemLanguage.German:
			this.GetComponent<Text> ().text =  de;
			break;
	
		case SystemLanguage.English:
			this.GetComponent<Text> ().text = en;
			break;
		}
	
	}

	private void language_LanguageSwitched (object sender, EventArgs e)
	{
		RefreshLanguage ();
	}

	public static string GetString(language.languageid id)
	{
		// For other languages the enum name itself is returned, e.g. GEGNER.
		string ret = id.ToString();

		switch (_currentLanguage) 
	{

	case SystemLanguage.German:
			ret = GetStringDE (id);
			break;

	case SystemLanguage.English:
			ret = GetStringEN (id);
			break;
		}

		return ret;
	}

	private static string GetStringDE(language.languageid id)
	{
		string ret = id.ToString()+"DE";
		switch (id) 
		{
		case languageid.STATISTIK:
			ret = "gewonnene Spiele: {0}       verlorene Spiele: {1}";
			break;
		case languageid.GEGNER:
			ret = "Gegner: ";
			break;
		case languageid.ZWiSCHENSTAND:
			ret = "Zwischenstand";
			break;
		case languageid.STEINE:
			ret = "Steine: ";
			break;
		case languageid.KEINEZUEGEMEHR:
			ret = "keine Züge mehr möglich";
			break;
		case languageid.SPIELERHATKEINESTEINEMEHR:
			ret = "Spieler {0} hat keine Steine mehr";
			break;
		case languageid.GEWONNEN:
			ret = "Glückwunsch du hast gewonnen";
			break;
		case languageid.UNENTSCHIEDEN:
			ret = "Wenigstens nicht verloren";
			break;
		case languageid.VERLOREN:
			ret = "Den Kopf nicht hängen lassen";
			break;
        case languageid.SERVERLISTITME:
            // Takes three format arguments.
            ret = "{0}\tSpieler: {1}/{2}";
            break;
		}
		return ret;
	}

	private static string GetStringEN(language.languageid id)
	{
		string ret = id.ToString()+"EN";
		switch (id) 
		{
		case languageid.STATISTIK:
			ret = ret = "games won: {0}       games lost: {1}";
			break;
		case languageid.GEGNER:
			ret = "Opponents: ";
			break;
		case languageid.ZWiSCHENSTAND:
			ret = "end of round";
			break;
		case languageid.STEINE:
			ret = "Tiles: ";
			break;
		case languageid.KEINEZUEGEMEHR:
			ret = "no more possible moves";
			break;
		case languageid.SPIELERHATKEINESTEINEMEHR:
			ret = "Player {0} has no more tiles";
			break;
		case languageid.GEWONNEN:
			ret = "Congratulations you won!";
			break;
		case languageid.UNENTSCHIEDEN:
			ret = "At least not lost!";
			break;
		case languageid.VERLOREN:
			ret = "Come on, next time you'll win";
			break;
        case languageid.SERVERLISTITME:
            ret = "{0}\tplayer: {1}/{2}";
            break;
        }
        return ret;
	}

	internal static void SwitchLanguage()
	{
		// Only German and English toggle; any other language is neither changed nor saved, yet the
		// event still fires.
		switch (_currentLanguage) 
		{
		case SystemLanguage.German:
			PlayerPrefs.SetString ("language", "en");
			_currentLanguage = SystemLanguage.English;
			break;
		case SystemLanguage.English:
			PlayerPrefs.SetString ("language", "de");
			_currentLanguage = SystemLanguage.German;
			break;
		}
		
		// Null when no instance is subscribed.
		if(LanguageSwitched!=null)
		{
			LanguageSwitched.Invoke(null, new EventArgs());
		}
	}
    
	void OnDestroy ()
	{
		LanguageSwitched -= language_LanguageSwitched;

    }
}
