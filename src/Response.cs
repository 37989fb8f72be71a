/*
 * Reads the license service's JSON answer: code, message, scheme_id, scheme_title, activation_code
 * (null when absent) and next_check, the seconds until the next check.
 */
using System;
using UnityEngine;

public class Response
{
    [Serializable]
    private class ResponseJson
    {
        public string code;
        public string message;
        public string scheme_id;
        public string scheme_title;
        public string activation_code;
        public int next_check;
    }

    public string Code;
    public string Message;
    public string SchemeId;
    public string SchemeTitle;
    public string ActivationCode;
    public int NextCheck;

    public Response(string json)
    {
        ResponseJson response = JsonUtility.FromJson<ResponseJson>(json);
        Code = response.code;
        Message = response.message;
        SchemeId = response.scheme_id;
        SchemeTitle = response.scheme_title;
        ActivationCode = response.activation_code;
        NextCheck = response.next_check;
    }
}
