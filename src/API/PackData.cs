/*
 * Turns a raw HTTP response body and status code into a Status string plus either a parsed
 * API.Pack or a RequestError, picking the parser from the code and, for other codes, from the
 * body.
 */
using System;
using UnityEngine;

namespace API
{
    [Serializable]
    public class PackData
    {
        public string Status;
        public Pack Pack;
        public RequestError Error;

        public PackData(string response, int code)
        {
            switch (code)
            {
                case 200:
                    SuccessParse(response);
                    break;
                case 500:
                    ErrorParse(response);
                    break;
                // For other codes, a body containing "errors":[ (spaces ignored) is parsed as an
                // error first, else any 2xx parses as a pack: 201 without errors succeeds, while
                // 404 with a plain body leaves Status "Error" and both Pack and Error null.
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

        public void SuccessParse(string response)
        {
            Status = "Ok";
            Pack = JsonUtility.FromJson<Pack>(response);
        }

        public void ErrorParse(string response)
        {
            Status = "Error";
            Error = JsonUtility.FromJson<RequestError>(response);
        }
    }
}
