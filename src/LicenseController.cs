/*
 * Sends license activation and license check requests to an online service as coroutines built on
 * Unity's WWW, and reports the outcome through callbacks. Both requests post the key as a form
 * field, and activation also sends the device's unique id. A response is accepted only when its
 * code is "ok", its message is "OK" and its scheme id is "3", and the check also compares the
 * scheme title. An accepted response is stored through LicenseInfo.SetLicense before okAction
 * runs. Callers must start these methods with StartCoroutine.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class LicenseController : MonoBehaviour
{
    // url client to check and activate
    const string ACTIVATE_URL = "https://account.valnorix.example/in/softsale/api/activate";
    const string CHECK_URL = "https://account.valnorix.example/in/softsale/api/check-license";

    const string SCHEME_TITLE = "FBX to ZF3D file converter";
    const string LICENSE_KEY = "YOUR_LICENSE_KEY";

    /// <summary>
    /// Callback types: MessageAction receives the response or error text, and Action takes no
    /// arguments.
    /// </summary>
    public delegate void MessageAction(string message);
    public delegate void Action();

    /// <summary>
    /// Acts on -unregister and -registerKey, and checks a stored active license online when
    /// LicenseInfo.NeedCheck says so.
    /// </summary>
    void Start()
    {
        CommandLineSettings settings = CommandLineReader.instance != null ? CommandLineReader.instance.settings : new CommandLineSettings();
        if (settings.isUnregister)
        {
            LicenseMigrationController.UnregisterLicense();
            Debug.Log("License removed.");
        }
        if (settings.isValidRegistration())
        {
            StartCoroutine(ActivateRequest(settings.registerKey, () => Debug.Log("License activated."), message => Debug.Log("License activation refused: " + message)));
        }
        else if (LicenseInfo.GetLicense() == 1 && LicenseInfo.NeedCheck())
        {
            StartCoroutine(CheckRequest(LicenseInfo.GetLicenseKey(), () => Debug.Log("License checked."), message => Debug.Log("License check refused: " + message), message => Debug.Log("License check not reached: " + message)));
        }
    }

    public IEnumerator ActivateRequest(string licenseKey, Action okAction, MessageAction errAction)
    {
        WWWForm form = new WWWForm();
        form.AddField("key", licenseKey);
        form.AddField("request[hardware-id]", LicenseInfo.GetUniqueId());
        WWW www = new WWW(ACTIVATE_URL, form);
        // Suspends the coroutine until the request completes or fails.
        yield return www;
        if (www.error == null)
        {
            Debug.Log("WWW OK!");
            Debug.Log("Response - " + www.text);
            try
            {
                Response resp = new Response(www.text);
                // All three fields must match exactly; any other response passes its message to
                // errAction and stores nothing.
                if (resp.Code == "ok" && resp.Message == "OK" && resp.SchemeId == "3")
                {
                    LicenseInfo.SetLicense(licenseKey, resp);
                    okAction();
                }
                else
                {
                    Debug.Log("Error on activation " + resp.Message);
                    errAction(resp.Message);
                }
            }
            catch (System.NullReferenceException e)
            {
                DialogBoxes.CallErrorBox("Wrong response data!", "Try activate license again. \n" + e.Message);
                Debug.Log("Activation response error " + e.Message);
            }
        }
        else
        {
            Debug.Log("WWW license Error " + www.error);
            DialogBoxes.CallErrorBox("Conection error!", www.error);
            errAction(www.error);
        }
    }

    /// <summary>
    /// Unlike activation, a transport error here goes to the separate connectionError callback, so
    /// callers can tell a network failure from a rejected license.
    /// </summary>
    public IEnumerator CheckRequest(string licenseKey, Action okAction, MessageAction errAction, MessageAction connectionError)
    {
        WWWForm form = new WWWForm();
        form.AddField("key", licenseKey);

        WWW www = new WWW(CHECK_URL, form);
        yield return www;
        if (www.error == null)
        {
            Debug.Log("WWW OK!");
            Debug.Log("Response - " + www.text);
            try
            {
                Response resp = new Response(www.text);
                if (resp.Code == "ok" && resp.Message == "OK" && resp.SchemeTitle == SCHEME_TITLE && resp.SchemeId == "3")
                {    
                    LicenseInfo.SetLicense(licenseKey, resp);
                    okAction();
                }
                else
                {
                    Debug.Log("Error on license check " + resp.Message);
                    // A rejected check erases the stored license record before errAction runs.
                    LicenseInfo.ClearLicenseInfo();
                    errAction(resp.Message);
                }
            }
            catch (System.NullReferenceException e)
            {
                DialogBoxes.CallErrorBox("Wrong response data!", "Try activate license again.\n" + e.Message);
                Debug.Log("Activation response error " + e.Message);
            }
        }
        else
        {
            Debug.Log("WWW license Error " + www.error);
            DialogBoxes.CallErrorBox("Conection error!", www.error);
            connectionError(www.error);
        }        
    }    
}
