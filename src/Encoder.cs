/*
 * Encodes the stored license fields so that the record holds no plain values: Base64 of the UTF-8
 * text, and an empty string stays empty.
 */
using System;
using System.Text;

public static class Encoder
{
    public static string Encode(string value)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
    }

    public static string Decode(string value)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(value));
    }
}
