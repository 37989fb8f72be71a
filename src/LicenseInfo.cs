/*
 * Gives static access to the license state. Each accessor first loads the record once through
 * LicenseMigrationController and caches it in _licenseData, then decodes the field it needs with
 * Encoder.Decode and copies the value into a public static field. Setters change the cached record
 * and save it straight back, which keeps the cache and the preferences file in step. A separate
 * group of methods stores a first-run date and a blocked flag in PlayerPrefs for a seven-day
 * period check. The device id comes from SystemInfo.deviceUniqueIdentifier.
 */
using UnityEngine;
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Plist;
using System.Diagnostics;

public class LicenseInfo : MonoBehaviour
{

    const string PP_LICENSE = "License";
    const string PP_LICENSE_KEY = "LicenseKey";
    const string PP_HARDWARE_ID = "HardwareId";
    const string PP_ACTIVATION_CODE = "ActivationCode";
    const string PP_SCHEME_ID = "SchemeId";
    const string PP_NEXT_CHECK = "NextCheck";
    const string PP_LAST_CHECK = "LastCheck";
    public const string DAY_OF_VALIDATION = "DayOfValidation";
    public const string APP_BLCOKED = "AppBlocked";

    /// <summary>
    /// These statics mirror decoded values and are filled as a side effect of GetLicense,
    /// GetLicenseKey, NeedCheck and UpdateLicenseInfo.
    /// </summary>
    public static int License;
    public static string Key;
    public static string HardwareId;
    public static string ActivationCode;
    public static string SchemeId;
    public static int NextCheck;

    public static DateTime LastCheck;

    private static LicenseData _licenseData;

    private static DateTime startDate;
    private static DateTime today;

    /// <summary>
    /// Loads only while the cache is null; if no record is found it stays null, and the next call
    /// tries again.
    /// </summary>
    static void GetLicenseData()
    {
        if (_licenseData == null)
        {
            _licenseData = LicenseMigrationController.GetLicenseData();
        }
    }

    public static int GetLicense()
    {
        GetLicenseData();
        if (_licenseData != null && _licenseData.License != null)
        {
            // An empty decoded value counts as "0", and any other non-integer text makes int.Parse
            // throw; with no record the method returns 0.
            License = int.Parse(Encoder.Decode(_licenseData.License) == string.Empty ? "0" : Encoder.Decode(_licenseData.License));
            return License;
        }
        return 0;
    }

    public static bool GetAgreeLicense()
    {
        GetLicenseData();
        if (_licenseData != null)
        {
            return _licenseData.AgreeLicense == 1 ? true : false;
        }
        return false;
    }

    public static void SetAgreeLicense()
    {
        // A blank record is created when none exists, so agreement can be saved before any
        // activation.
        GetLicenseData();
        if (_licenseData == null)
        {
            _licenseData = new LicenseData();
        }

        _licenseData.AgreeLicense = 1;

        LicenseMigrationController.SaveLicenseData(_licenseData);
    }

    public static void PassLicense()
    {
        GetLicenseData();
        if (_licenseData == null)
        {
            _licenseData = new LicenseData();
        }

        // Stores -1 as the license value, which differs from the 1 written by SetLicense and the 0
        // returned when no record exists.
        _licenseData.License = Encoder.Encode((-1).ToString());

        LicenseMigrationController.SaveLicenseData(_licenseData);
    }

    public static string GetLicenseKey()
    {
        string licenseKey = string.Empty;

        GetLicenseData();
        if (_licenseData != null && _licenseData.LicenseKey != null)
        {
            Key = Encoder.Decode(_licenseData.LicenseKey);
            licenseKey = Key;
        }

        return licenseKey;
    }

    public static bool NeedCheck()
    {
        GetLicenseData();
        if (_licenseData != null && _licenseData.LastCheck != null && _licenseData.NextCheck != null)
        {
            var culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            var dtfi = culture.DateTimeFormat;
            // LastCheck is read back using en-US date formats.
            LastCheck = DateTime.Parse(Encoder.Decode(_licenseData.LastCheck), dtfi);

            NextCheck = int.Parse(Encoder.Decode(_licenseData.NextCheck));
            // checkTime is now plus NextCheck seconds; for example, 86400 gives this time
            // tomorrow. The method returns true only when LastCheck is at or after that time, or
            // at or after the current time.
            DateTime checkTime = DateTime.Now.AddSeconds(NextCheck);

            if (LastCheck >= checkTime || LastCheck >= DateTime.Now)
            {
                return true;
            }
        }

        return false;
    }
   

    /// <summary>
    /// Marks the license as 1 and stores the key, device id, scheme id, next-check interval and
    /// current time, all encoded. The activation code is replaced only when the response carries
    /// one, so a check response keeps the code saved at activation.
    /// </summary>
    public static void SetLicense(string licenseKey, Response response)
    {
        GetLicenseData();
        if (_licenseData == null)
        {
            _licenseData = new LicenseData();
        }
        _licenseData.License = Encoder.Encode(1.ToString());

        _licenseData.LicenseKey = Encoder.Encode(licenseKey);

        string hardwareId = GetUniqueId();

        _licenseData.HardwareId = Encoder.Encode(hardwareId);
        if (response.ActivationCode != null)
        {
            _licenseData.ActivationCode = Encoder.Encode(response.ActivationCode);
        }
        _licenseData.SchemeId = Encoder.Encode(response.SchemeId);
        _licenseData.NextCheck = Encoder.Encode(response.NextCheck.ToString());
        _licenseData.LastCheck = Encoder.Encode(DateTime.Now.ToString());

        // An empty device id discards the record, including the fields just set, and saves a blank
        // record instead.
        if (hardwareId == string.Empty)
        {
            ClearLicenseInfo();
            return;
        }

        LicenseMigrationController.SaveLicenseData(_licenseData);
    }



    /// <summary>
    /// Decodes every field into the statics; NextCheck and LastCheck must parse, or this method
    /// throws.
    /// </summary>
    public static void UpdateLicenseInfo()
    {
        GetLicenseData();
        if (_licenseData != null)
        {
            GetLicense();
            Key = Encoder.Decode(_licenseData.LicenseKey);
            HardwareId = Encoder.Decode(_licenseData.HardwareId);
            ActivationCode = Encoder.Decode(_licenseData.ActivationCode);
            SchemeId = Encoder.Decode(_licenseData.SchemeId);
            NextCheck = int.Parse(Encoder.Decode(_licenseData.NextCheck));
            LastCheck = DateTime.Parse(Encoder.Decode(_licenseData.LastCheck));
        }

        if (Key != string.Empty || HardwareId != string.Empty)
        {
            ClearLicenseInfo();
        }        
    }

    /// <summary>
    /// Saves a blank record rather than deleting the file, so the plist keeps empty fields and
    /// AgreeLicense -1.
    /// </summary>
    public static void ClearLicenseInfo() {
        UnityEngine.Debug.Log("Clear license info!");
        _licenseData = new LicenseData();

        LicenseMigrationController.SaveLicenseData(_licenseData);
    }

    public static string GetUniqueId() {
        return SystemInfo.deviceUniqueIdentifier;
    }

    /// <summary>
    /// Returns the text of the first non-empty physical address among the network interfaces, or an
    /// empty string if there is none.
    /// </summary>
    public static string GetMacAddress()
    {
        string res = string.Empty;
        NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
        foreach (NetworkInterface ni in nis)
        {
            PhysicalAddress pa = ni.GetPhysicalAddress();
            if (pa.ToString() != string.Empty)
            {
                res = pa.ToString();
                return res;
            }
        }
        return res;
    }

    /// <summary>
    /// The first call records the current time as the start date, and later calls read it back.
    /// This must run before GetDaysPassed, because GetDayOfValidation parses the stored string and
    /// needs the key to exist.
    /// </summary>
    public static void DayOfValidation()
    {
        if (PlayerPrefs.HasKey(DAY_OF_VALIDATION))
        {
            startDate = Convert.ToDateTime(PlayerPrefs.GetString(DAY_OF_VALIDATION));
        }
        else
        {
            startDate = DateTime.Now;
            PlayerPrefs.SetString(DAY_OF_VALIDATION, startDate.ToString());
        }
    }

    static DateTime GetDayOfValidation()
    {
        return DateTime.Parse(PlayerPrefs.GetString(DAY_OF_VALIDATION));
    }

    public static void SetAppBlocked()
    {
        // Any non-empty value counts as blocked, because IsAppBlocked tests only for emptiness.
        PlayerPrefs.SetString(APP_BLCOKED, APP_BLCOKED);
    }

    public static bool IsAppBlocked()
    {
        return !string.IsNullOrEmpty(PlayerPrefs.GetString(APP_BLCOKED));
    }

    public static int GetDaysPassed()
    {
        today = DateTime.Now;
        // The "0" format rounds total days to a whole number; for example, 7.6 days gives 8.
        // IsSevenDaysPassed therefore turns true once the rounded count reaches 8, which is after
        // about 7.5 days.
        return int.Parse(today.Subtract(GetDayOfValidation()).TotalDays.ToString("0"));
    }

    public static bool IsSevenDaysPassed()
    {
        return GetDaysPassed() > 7;
    }
}
