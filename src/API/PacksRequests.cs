/*
 * Sends the two pack calls as Unity coroutines and hands each result to a callback once the
 * request completes. FetchPacks builds a GET URL from the token and an optional include flag;
 * DecrementPackRenders posts the token and pack id as a form. Each coroutine logs the body and
 * wraps text and response code in a result object before calling back, so callers get an answer
 * for failed requests too.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace API
{
    [Serializable]
    public class PacksRequests : MonoBehaviour
    {
        private const string FETCH_PACKS_URL = "https://assets.app.example/api/packs?auth_token=";
        private const string DECREMENT_PACK_RENDERS_URL = "https://assets.app.example/api/packs/decrement_renders";

        public void FetchPacks(string authToken, bool includeAnimation, UnityAction<FetchedPacksData> responseAction)
        {
            string requestUrl = FETCH_PACKS_URL + authToken;

            // Adds include=animations as a second query parameter after the token.
            if (includeAnimation)
            {
                requestUrl += "&include=animations";
            }

            Debug.Log("Request packs, include animations: " + includeAnimation);
            StartCoroutine(SendFetchPacksRequest(requestUrl, responseAction));
        }

        public void DecrementPackRenders(string authToken, string packId, UnityAction<PackData> responseAction)
        {
            WWWForm form = new WWWForm();
            form.AddField("auth_token", authToken);
            form.AddField("id", packId);

            StartCoroutine(SendDecrementRequest(form, responseAction));
        }

        private IEnumerator SendFetchPacksRequest(string url, UnityAction<FetchedPacksData> responseAction)
        {
            WWW www = new WWW(url);
            // Yielding the WWW object suspends the coroutine until the download finishes; text and
            // code are read only after that.
            yield return www;

            Debug.Log("PacksResponse " + www.text);

            FetchedPacksData data = new FetchedPacksData(www.text, WWWUtility.GetResponseCode(www));
            responseAction(data);
        }

        private IEnumerator SendDecrementRequest(WWWForm form, UnityAction<PackData> responseAction)
        {
            WWW www = new WWW(DECREMENT_PACK_RENDERS_URL, form);
            yield return www;

            Debug.Log("PacksDecrementResponse " + www.text);

            PackData data = new PackData(www.text, WWWUtility.GetResponseCode(www));
            responseAction(data);
        }
    }
}
