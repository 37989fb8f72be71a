/*
 * Finds and stores the license record as a plist in the user's Library/Preferences folder. On the
 * first request it reads the current file name and two older versioned names, and takes the first
 * record whose activation code, license and license key are all non-empty. A record found only in
 * an older file is saved under the current name, so later runs read it from there. Each file is
 * read from a copy in the app's data folder that plutil converts to XML, because macOS plists may
 * be binary. The result is cached for the life of the process, and SaveLicenseData does not update
 * that cache.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Plist;
using System.IO;
using System.Diagnostics;

public class LicenseMigrationController
{
    /// <summary>
    /// Stays null after a lookup that finds nothing, so the next GetLicenseData call searches the
    /// files again.
    /// </summary>
    private static LicenseData _licenseData;

    public static LicenseData GetLicenseData()
    {
        if (_licenseData == null)
        {
            _licenseData = GetMacLicense();
        }
        return _licenseData;
    }

    /// <summary>
    /// Writes all eight fields as strings, converting AgreeLicense to text, and replaces the file
    /// through PListManager; a null record is ignored.
    /// </summary>
    public static void SaveLicenseData(LicenseData licenseData)
    {
        if (licenseData != null)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Library/Preferences/" + "Valnorix LLC.FBXTool.plist";
            UnityEngine.Debug.Log("Save to " + path);
            var plist = new Hashtable();
            plist.Add("ActivationCode", licenseData.ActivationCode);
            plist.Add("AgreeLicense", licenseData.AgreeLicense.ToString());
            plist.Add("HardwareId", licenseData.HardwareId);
            plist.Add("LastCheck", licenseData.LastCheck);
            plist.Add("License", licenseData.License);
            plist.Add("LicenseKey", licenseData.LicenseKey);
            plist.Add("NextCheck", licenseData.NextCheck);
            plist.Add("SchemeId", licenseData.SchemeId);
            PListManager.SavePlistToFile(path, plist);
        }
    }

    /// <summary>
    /// Deletes the current file and both older files, so the next lookup from a new process finds
    /// no record; the in-memory cache here is not cleared.
    /// </summary>
    public static void UnregisterLicense()
    {
        string path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Library/Preferences/" + "Valnorix LLC.FBXTool.plist";

        if (File.Exists(path))
        {
            File.Delete(path);
        }

        path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Library/Preferences/" + "unity.Valnorix LLC.FBXTool v.1.029.plist";
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Library/Preferences/" + "unity.Valnorix LLC.FBXTool v.1.028.plist";
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    private static LicenseData GetMacLicense()
    {
        string mainPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Library/Preferences/" + "Valnorix LLC.FBXTool.plist";
        string firstPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Library/Preferences/" + "unity.Valnorix LLC.FBXTool v.1.029.plist";
        string secondPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Library/Preferences/" + "unity.Valnorix LLC.FBXTool v.1.028.plist";

        // All three files are read and copied, even when the first one is enough.
        LicenseData mainLicense = GetLicenseData(mainPath);
        LicenseData firstLicense = GetLicenseData(firstPath);
        LicenseData secondLicense = GetLicenseData(secondPath);
        if (mainLicense != null)
        {
            UnityEngine.Debug.Log("In Main");
            return mainLicense;
        }
        else if(firstLicense != null)
        {
            UnityEngine.Debug.Log("In First");
            SaveLicenseData(firstLicense);
            return firstLicense;
        }
        else
        {
            UnityEngine.Debug.Log("In Second");
            SaveLicenseData(secondLicense);
            return secondLicense;
        }
    }

    /// <summary>
    /// Returns null when the file is missing or when the activation code, license or license key is
    /// empty; the other fields may still be empty.
    /// </summary>
    private static LicenseData GetLicenseData(string path)
    {
        if (File.Exists(path))
        {
            string newPath = CopyPlistFile(path);
            UnityEngine.Debug.Log("newPath: " + newPath);
            var plist = GetPlistData(newPath);
            LicenseData data = ParsePlist(plist);
            if (FieldOk(data.ActivationCode) && FieldOk(data.License) && FieldOk(data.LicenseKey))
            {
                return data;
            }
        }

        return null;
    }

    private static LicenseData ParsePlist(Hashtable plist)
    {
        // Missing keys become empty strings and AgreeLicense becomes -1, which matches the default
        // constructor; a non-numeric AgreeLicense makes int.Parse throw.
        LicenseData licenseData = new LicenseData(
            plist.Contains("ActivationCode") ? plist["ActivationCode"].ToString() : string.Empty,
            plist.Contains("AgreeLicense") ? int.Parse(plist["AgreeLicense"].ToString()) : -1,
            plist.Contains("HardwareId") ? plist["HardwareId"].ToString() : string.Empty,
            plist.Contains("LastCheck") ? plist["LastCheck"].ToString() : string.Empty,
            plist.Contains("License") ? plist["License"].ToString() : string.Empty,
            plist.Contains("LicenseKey") ? plist["LicenseKey"].ToString() : string.Empty,
            plist.Contains("NextCheck") ? plist["NextCheck"].ToString() : string.Empty,
            plist.Contains("SchemeId") ? plist["SchemeId"].ToString() : string.Empty
         );

        return licenseData;
    }

    private static Hashtable GetPlistData(string path)
    {
        Hashtable result = new Hashtable();
        PListManager.ParsePListFile(path, ref result);
        return result;
    }

    private static string CopyPlistFile(string path)
    {
        // The same scratch path is reused for every read; the old copy is deleted first because
        // File.Copy will not overwrite an existing file.
        string newPath = UnityEngine.Application.dataPath + "/1.plist";

        if (File.Exists(newPath))
        {
            File.Delete(newPath);
        }

        File.Copy(path, newPath);

        NormilizeMacPlist(newPath);

        return newPath;
    }

    private static void NormilizeMacPlist(string path)
    {
        Process proc = new System.Diagnostics.Process();
        proc.StartInfo.FileName = "/usr/bin/plutil";
        // The path is wrapped in single quotes, and each quote inside it is written as '\'' so
        // that a path with spaces or quotes stays one argument.
        proc.StartInfo.Arguments = "-convert xml1 '" + path.Replace("'", "'\\''") + "'";

        proc.StartInfo.UseShellExecute = false;
        proc.StartInfo.Verb = "runas";
        proc.StartInfo.CreateNoWindow = true;
        proc.Start();
        // Waiting for plutil to exit ensures the copy is XML before GetPlistData parses it.
        proc.WaitForExit();
    }

    private static bool FieldOk(string fieldVal)
    {
        // Both null and empty count as missing.
        if (fieldVal != null && fieldVal != string.Empty)
        {
            return true;
        }

        return false;
    }
}
