/*
 * Turns a packs request's body and HTTP code into one result. A body holding an "errors":[ array
 * gives Status "Error" and a parsed Error. Any other 2xx body gives Status "Ok" and parsed Packs.
 * Anything else only sets Status "Error"; for example, code 0 fails the 2xx test because 0 / 100
 * is 0.
 */
using System;
using UnityEngine;

namespace API
{
    [Serializable]
    public class FetchedPacksData
    {
        public string Status;
        public Packs Packs;
        public RequestError Error;

        public FetchedPacksData(string response, int code)
        {
            switch (code)
            {
                case 200:
                    // Only spaces are removed, so "errors": [ still matches, but a tab or line
                    // break between the parts would not.
                    if (response.Replace(" ", string.Empty).Contains("\"errors\":["))
                    {
                        ErrorParse(response);
                    }
                    else
                    {
                        SuccessParse(response);
                    }
                    break;
                case 500:
                    if (response.Replace(" ", string.Empty).Contains("\"errors\":["))
                    {
                        ErrorParse(response);
                    }
                    else
                    {
                        Status = "Error";
                    }
                    break;
                default:
                    if (response.Replace(" ", string.Empty).Contains("\"errors\":["))
                    {
                        ErrorParse(response);
                    }
                    else if (code / 100 == 2)
                    {
                        SuccessParse(response);
                    }
                    else
                    {
                        Status = "Error";
                    }

                    break;
            }
        }

        private void SuccessParse(string response)
        {
            Status = "Ok";
            Packs = JsonUtility.FromJson<Packs>(response);
        }

        private void ErrorParse(string response)
        {
            Status = "Error";
            Error = JsonUtility.FromJson<RequestError>(response);
        }
    }
}
