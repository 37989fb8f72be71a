/*
 * Checks, in this process, how a service answer is parsed into a Response and how a license record
 * is stored and read. LicenseMigrationController.SaveLicenseData writes the record encoded into
 * the main plist under HOME, and LicenseInfo reads the plain values back.
 */
using System.Collections;
using Plist;
using Xunit;

/// <summary>
/// The Player collection makes xUnit run these tests one at a time with the other in-process tests,
/// since they share one HOME and its plist.
/// </summary>
[Collection("Player")]
public class LicenseRuleTests
{
	[Fact]
	public void ResponseReadsAnswerWithAndWithoutActivationCode()
	{
		Response activated = new Response("{\"code\":\"ok\",\"message\":\"OK\",\"scheme_id\":3,\"scheme_title\":\"T\",\"activation_code\":\"A-1\",\"next_check\":86400}");
		Assert.Equal("ok", activated.Code);
		Assert.Equal("OK", activated.Message);
		Assert.Equal("3", activated.SchemeId);
		Assert.Equal("T", activated.SchemeTitle);
		Assert.Equal("A-1", activated.ActivationCode);
		Assert.Equal(86400, activated.NextCheck);

		// scheme_id comes as a string here but as the number 3 above, and both read as "3";
		// without activation_code the answer leaves ActivationCode null.
		Response checkedOnly = new Response("{\"code\":\"ok\",\"message\":\"OK\",\"scheme_id\":\"3\",\"next_check\":60}");
		Assert.Null(checkedOnly.ActivationCode);
		Assert.Equal(60, checkedOnly.NextCheck);
	}

	[Fact]
	public void RecordIsEncodedAndReadBack()
	{
		// With no record saved yet, GetLicense gives 0.
		Assert.Equal(0, LicenseInfo.GetLicense());

		LicenseData record = new LicenseData(Encoder.Encode("code"), 1, Encoder.Encode("hardware"), string.Empty, Encoder.Encode("0"), Encoder.Encode("KEY-é 2"), string.Empty, string.Empty);
		LicenseMigrationController.SaveLicenseData(record);
		Hashtable stored = new Hashtable();
		PListManager.ParsePListFile(System.Environment.GetEnvironmentVariable("HOME") + "/Library/Preferences/Valnorix LLC.FBXTool.plist", ref stored);
		// The stored value differs from the plain key, so the key is written encoded; the accented
		// letter and the space check that decoding gives it back unchanged.
		Assert.NotEqual("KEY-é 2", stored["LicenseKey"]);

		Assert.Equal("KEY-é 2", LicenseInfo.GetLicenseKey());
		Assert.Equal(0, LicenseInfo.GetLicense());
		// An empty string also survives the Encode and Decode round trip.
		Assert.Equal(string.Empty, Encoder.Decode(Encoder.Encode(string.Empty)));
	}
}
