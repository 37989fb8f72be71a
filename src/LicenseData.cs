/*
 * Holds the stored license fields that LicenseMigrationController reads from and writes to a
 * plist; LicenseInfo passes the string fields through Encoder before they are stored here.
 */
using UnityEngine;

public class LicenseData {

    public string ActivationCode;
    /// <summary>
    /// GetAgreeLicense treats only 1 as accepted, and -1 is the unset default.
    /// </summary>
    public int AgreeLicense;
    public string HardwareId;
    public string LastCheck;
    public string License;
    public string LicenseKey;
    public string NextCheck;
    public string SchemeId;

    public LicenseData(string activationCode, int agreeLicense, string hardwareId, string lastCheck, string license, string licenseKey, string nextCheck, string schemeId)
    {
        ActivationCode = activationCode;
        AgreeLicense = agreeLicense;
        HardwareId = hardwareId;
        LastCheck = lastCheck;
        License = license;
        LicenseKey = licenseKey;
        NextCheck = nextCheck;
        SchemeId = schemeId;
    }

    /// <summary>
    /// Empty strings and AgreeLicense -1 form the blank record that ClearLicenseInfo saves.
    /// </summary>
    public LicenseData()
    {
        ActivationCode = string.Empty;
        AgreeLicense = -1;
        HardwareId = string.Empty;
        LastCheck = string.Empty;
        License = string.Empty;
        LicenseKey = string.Empty;
        NextCheck = string.Empty;
        SchemeId = string.Empty;
    }
}
