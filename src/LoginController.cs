/*
 * Runs the login screen. It restores the saved id and the keep-logged-in choice, and logs in
 * automatically when a saved password exists. Login needs both fields, stores the id and starts
 * the Action coroutine. Action posts the id and a salted MD5 hash of the password, then turns the
 * server's reply into a status text. On success it saves the password and loads scene 2.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LoginController : MonoBehaviour {

	public InputField inputId;
	public InputField inputPassword;
	public Text textStatus;
    public Toggle keepLogon;
    
    /// <summary>
    /// Receives the User and Pass form fields posted by Action.
    /// </summary>
    private string URL = "https://www.game-login.example/trimos/login.php";

    public void Start()
    {
        // Any open network session is closed when this screen starts.
        if (Network.isClient || Network.isServer)
        {
            Network.Disconnect();
        }

        inputId.text = SecurePlayerPrefs.GetString("RegUserId", SecurePlayerPrefs.passwordDefault);
        string logon = SecurePlayerPrefs.GetString("KeepLogOn", SecurePlayerPrefs.passwordDefault);
        // Only a stored value of "1" counts as staying logged in.
        keepLogon.isOn = !string.IsNullOrEmpty(logon) && logon.Equals("1");

        if (keepLogon.isOn)
        {
            inputPassword.text = SecurePlayerPrefs.GetString("RegUserPass", SecurePlayerPrefs.passwordDefault);

            //Login automatically if all data has been filled
            if (!string.IsNullOrEmpty(inputPassword.text))
            {
                Login();
            }
        }
        else
        {
            inputPassword.text = string.Empty;            
        }
    }

    IEnumerator Action()
    {
        string saltedinputPassword = "<PASSWORD_SALT>" + inputPassword.text;
        // The hash is what gets sent. The typed password is stored locally only after a reply
        // starting with Correct.
        string encryptedPassword = DESEncryption.Md5Sum(saltedinputPassword);

        Debug.Log("used md5");
        WWWForm form = new WWWForm();
        form.AddField("User", inputId.text);
        form.AddField("Pass", encryptedPassword);
        textStatus.text = "du wirst angemeldet..."; 
        WWW w = new WWW(URL, form);
        yield return w;
        // A transport error shows its text and leaves the user on this screen.
        if (w.error != null)
        {
            Debug.Log(w.error);
            textStatus.text = w.error;
            w.Dispose();
        }
        else
        {       
            // The reply is matched by its first word, and each case is a separate if.
            if (w.text.StartsWith("Correct"))
            {
                if (keepLogon.isOn)
                {
                    SecurePlayerPrefs.SetString("KeepLogOn", "1", SecurePlayerPrefs.passwordDefault);
                }
                else
                {
                    SecurePlayerPrefs.SetString("KeepLogOn", "0", SecurePlayerPrefs.passwordDefault);
                }
                
                yield return new WaitForSeconds(1);
                // The password is saved one second after the reply, and only then is scene 2
                // requested.
                SecurePlayerPrefs.SetString("RegUserPass", inputPassword.text, SecurePlayerPrefs.passwordDefault);

                Application.LoadLevel(2);
            }
            if (w.text.StartsWith("Wrong"))
            {
                textStatus.text = "Falsches Passwort";
                yield return new WaitForSeconds(3);
            }
            if (w.text.StartsWith("No User"))
            {
                textStatus.text = "Falsche ID";
                yield return new WaitForSeconds(3);
            }
            if (w.text.StartsWith("ILLEGAL REQUEST"))
            {
                textStatus.text = "Server Fehler";
                yield return new WaitForSeconds(3);
            }
            if (w.text.StartsWith("ERROR"))
            {
                textStatus.text = "Anmeldung fehlgeschlagen. Neustart!";
                yield return new WaitForSeconds(3);
                // An ERROR reply sends the user back to scene 0 after three seconds.
                Application.LoadLevel(0);
            }
            Debug.Log(w.text);
            w.Dispose();
        }
    }

	public void Login(){
		// Nothing happens unless both fields are filled. Starting the coroutine by its name lets
		// it be stopped by the same name.
		if (!string.IsNullOrEmpty(inputPassword.text) && !string.IsNullOrEmpty(inputId.text))
        {
            SecurePlayerPrefs.SetString("RegUserId", inputId.text, SecurePlayerPrefs.passwordDefault);
			StartCoroutine("Action");
		}
	}

    public void Register(){
        Application.LoadLevel(5);
    }

	public void EndGame(){
		Application.Quit ();
	}

    public void LoadStart()
    {
        Application.LoadLevel(0);
    }
}
