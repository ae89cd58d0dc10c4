/*
 * Registers a new account by posting the id, screen name, salted password and e-mail from a
 * coroutine, and shows the server's answer in textStatus. On success it saves the id and screen
 * name with SecurePlayerPrefs and loads scene 2; the other buttons quit or open scene 4.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RegistrationController : MonoBehaviour
{
    public InputField inputId;
    public InputField inputPassword;
    public InputField inputScreenName;
    public InputField inputEmail;
    public Text textStatus;

    private string URL = "https://www.game-server.example/trimos/registration.php";


    private IEnumerator Register(string inputIdtext, string inputScreenNametext)
    {
        // The fixed prefix is added before sending, so the form carries the salted text and not
        // the typed password alone.
        var saltedinputPassword = "<PASSWORD_SALT>" + inputPassword.text;

        textStatus.text = "du wirst registriert...";

        var form = new WWWForm();
        form.AddField("User", inputId.text);
        form.AddField("Name", inputScreenName.text);
        form.AddField("Pass", saltedinputPassword);
        form.AddField("Email", inputEmail.text);
        var w = new WWW(URL, form);
        // Yielding the WWW object suspends the coroutine until the request has finished.
        yield return w;
        if (w.error != null)
        {
            Debug.Log(w.error);
            textStatus.text = w.error;
            w.Dispose();
        }
        else
        {
            // Each known prefix is tested on its own, and an answer matching none of them only
            // reaches the log. A server error or a taken id shows a message and leaves the form
            // open.
            if (w.text.StartsWith("ILLEGAL REQUEST"))
            {
                textStatus.text = "Server Fehler!";
                yield return new WaitForSeconds(3.0f);
            }
            if (w.text.StartsWith("Registered"))
            {
                textStatus.text = "Registrierung erfolgt, du wirst angemeldet...";
                // The parameters hold the id and screen name as they were when Register was
                // clicked.
                SecurePlayerPrefs.SetString("RegUserId", inputIdtext, SecurePlayerPrefs.passwordDefault);
                SecurePlayerPrefs.SetString("RegUserName", inputScreenNametext, SecurePlayerPrefs.passwordDefault);
                yield return new WaitForSeconds(5.0f);
                Application.LoadLevel(2);
            }
            if (w.text.StartsWith("ERROR"))
            {
                textStatus.text = "Anmeldefehler. Neustart!";
                yield return new WaitForSeconds(3.0f);
                // An ERROR answer returns to scene 0 after three seconds.
                Application.LoadLevel(0);
            }
            if (w.text.StartsWith("TAKEN"))
            {
                textStatus.text = "Die ID ist schon vergeben.";
                yield return new WaitForSeconds(3.0f);
            }
            Debug.Log(w.text);
            w.Dispose();
        }
    }

    public void Register()
    {
        // E-mail is optional. If the id, password or screen name is empty, nothing happens and no
        // status is shown.
        if ((!string.IsNullOrEmpty(inputId.text)) && (!string.IsNullOrEmpty(inputPassword.text)) &&
            (!string.IsNullOrEmpty(inputScreenName.text)))
        {
            StartCoroutine(Register(inputId.text, inputScreenName.text));
        }
    }

    public void EndGame()
    {
        Application.Quit();
    }

    public void LoadLogin()
    {
        Application.LoadLevel(4);
    }
}
