/*
 * Posts form-encoded requests for sign-in, user update, single-user fetch and sign-out through one
 * shared coroutine. That coroutine waits for the response, logs its status code and wraps body and
 * code in UserData before invoking the caller's callback, so all four calls report through the
 * same Status, UserInfo and Error classification.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace API
{
    [Serializable]
    public class UserRequests : MonoBehaviour
    {
        private const string AUTHENTICATION_URL = "https://assets.app.example/api/sign_in";
        private const string USER_UPDATE_URL = "https://assets.app.example/api/users/update";
        private const string SINGLE_USER_URL = "https://assets.app.example/api/users/show";

        private const string LOGOUT_URL = "https://assets.app.example/api/sign_out";

        public void Authenticate(bool amember, string login, string password, UnityAction<UserData> responseAction)
        {
            WWWForm form = new WWWForm();
            // The flag picks the provider field: true sends "amember", false sends "straight";
            // login and password go in form fields beside it.
            form.AddField("provider", amember ? "amember" : "straight");
            form.AddField("login", login);
            form.AddField("password", password);
            StartCoroutine(SendRequest(AUTHENTICATION_URL, form, responseAction));
        }

        public void UserUpdate(string authToken, string include, UnityAction<UserData> responseAction)
        {
            WWWForm form = new WWWForm();
            form.AddField("auth_token", authToken);
            form.AddField("include", include);
            StartCoroutine(SendRequest(USER_UPDATE_URL, form, responseAction));
        }

        public void GetSingleUser(string authToken, UnityAction<UserData> responseAction)
        {
            WWWForm form = new WWWForm();
            form.AddField("auth_token", authToken);

            StartCoroutine(SendRequest(SINGLE_USER_URL, form, responseAction));
        }

        public void Logout(string authToken, UnityAction<UserData> responseAction)
        {
            WWWForm form = new WWWForm();
            form.AddField("auth_token", authToken);
            StartCoroutine(SendRequest(LOGOUT_URL, form, responseAction));
        }

        /// <summary>
        /// The callback runs on the main thread after the request ends, whether it succeeded or
        /// failed; a sign-out response also goes through UserData parsing.
        /// </summary>
        private IEnumerator SendRequest(string url, WWWForm form, UnityAction<UserData> responseAction)
        {
            WWW www = new WWW(url, form);
            yield return www;

            int responseCode = WWWUtility.GetResponseCode(www);
            Debug.Log("Response code: " + responseCode);

            UserData data = new UserData(www.text, responseCode);
            responseAction(data);
        }
    }
}
