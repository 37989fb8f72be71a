using System;
using System.Collections;
using System.IO;
using Plist;
using Xunit;

/// <summary>
/// IClassFixture starts one ApiServerFixture for all tests of this class and passes it to the
/// constructor.
/// </summary>
public class LicenseTests : IClassFixture<ApiServerFixture>
{
	/// <summary>
	/// The main plist's name; the older records sit in "unity.Valnorix LLC.FBXTool v.1.0xx" plists
	/// beside it.
	/// </summary>
	private const string MainPlist = "Valnorix LLC.FBXTool";
	private readonly ApiServerFixture mServer;

	public LicenseTests(ApiServerFixture server)
	{
		mServer = server;
	}

	// An activated license record as LicenseInfo.SetLicense stores it.
	private static void WriteRecord(string path, DateTime lastCheck)
	{
		Hashtable record = new Hashtable();
		record["ActivationCode"] = Encoder.Encode("activation");
		record["AgreeLicense"] = "1";
		record["HardwareId"] = Encoder.Encode("hardware");
		// lastCheck decides whether the program checks the license at start, and it is written
		// with DateTime.ToString in the current culture's format.
		record["LastCheck"] = Encoder.Encode(lastCheck.ToString());
		record["License"] = Encoder.Encode("1");
		record["LicenseKey"] = Encoder.Encode("KEY-1");
		record["NextCheck"] = Encoder.Encode("86400");
		record["SchemeId"] = Encoder.Encode("3");
		PListManager.SavePlistToFile(path, record);
	}

	private static Hashtable ReadRecord(string path)
	{
		Hashtable record = new Hashtable();
		PListManager.ParsePListFile(path, ref record);
		return record;
	}

	private static void WriteTrialStart(ProgramRun run, DateTime firstDay)
	{
		string prefs = run.HomePath(".config/unity3d/Valnorix LLC/FBXTool/prefs.json");
		Directory.CreateDirectory(Path.GetDirectoryName(prefs));
		// DayOfValidation is the first day of the trial, written with DateTime.ToString and placed
		// into the JSON text without escaping.
		File.WriteAllText(prefs, "{\"DayOfValidation\":\"" + firstDay + "\"}");
	}

	[Fact]
	public void RegisterKeyIsRefusedAndNothingStored()
	{
		ProgramRun run = new ProgramRun { BaseUrl = mServer.BaseUrl };
		// The server refuses the key, and the refusal must leave no main plist behind.
		run.Start("License activation refused", "-registerKey", "ABC-123");

		Assert.Contains("License activation refused: No license matches the key 'ABC-123'.", run.Output);
		Assert.False(File.Exists(run.Plist(MainPlist)));
	}

	[Fact]
	public void UnregisterRemovesCurrentAndOlderRecords()
	{
		ProgramRun run = new ProgramRun();
		// A record in the main plist and in two older plists, all of which -unregister must
		// delete.
		string[] plists = { run.Plist(MainPlist), run.Plist("unity.Valnorix LLC.FBXTool v.1.029"), run.Plist("unity.Valnorix LLC.FBXTool v.1.028") };
		Array.ForEach(plists, p => WriteRecord(p, DateTime.Now));
		run.Start("License removed.", "-unregister");

		Assert.All(plists, p => Assert.False(File.Exists(p)));
	}

	[Fact]
	public void ConversionAfterSevenDayTrialIsRefused()
	{
		ProgramRun run = new ProgramRun();
		// Nine days back is past the seven-day trial, so nothing is written to out and the prefs
		// gain AppBlocked.
		WriteTrialStart(run, DateTime.Now.AddDays(-9));
		run.Convert("Conversion finished.", "quad.fbx");

		Assert.Contains("The trial period has ended", run.Output);
		Assert.Empty(Directory.GetFileSystemEntries(run.HomePath("out")));
		Assert.Contains("AppBlocked", File.ReadAllText(run.HomePath(".config/unity3d/Valnorix LLC/FBXTool/prefs.json")));
	}

	[Fact]
	public void ConversionInsideTrialIsWritten()
	{
		ProgramRun run = new ProgramRun();
		// Six days back is still inside the trial, so the file is converted; a null untilOutput
		// lets the run go until the program quits.
		WriteTrialStart(run, DateTime.Now.AddDays(-6));
		run.Convert(null, "quad.fbx");

		Assert.True(File.Exists(run.HomePath("out/quad.zf3d")));
		Assert.DoesNotContain("AppBlocked", File.ReadAllText(run.HomePath(".config/unity3d/Valnorix LLC/FBXTool/prefs.json")));
	}

	// NeedCheck asks for a check when the last check lies at or after the current time.
	[Fact]
	public void RefusedCheckClearsStoredRecord()
	{
		// A last check one day ahead forces a check against the server at start; after the refusal
		// the plist still exists, with License and LicenseKey blanked.
		ProgramRun run = new ProgramRun { BaseUrl = mServer.BaseUrl };
		WriteRecord(run.Plist(MainPlist), DateTime.Now.AddDays(1));
		run.Start("License check refused", Array.Empty<string>());

		Assert.Contains("License check refused: No license matches the key 'KEY-1'.", run.Output);
		Hashtable record = ReadRecord(run.Plist(MainPlist));
		Assert.Equal(string.Empty, record["License"]);
		Assert.Equal(string.Empty, record["LicenseKey"]);
	}

	[Fact]
	public void UnreachableServiceShowsErrorDialog()
	{
		// FreePort returns a port that was free a moment ago, so nothing listens at this URL and
		// the request fails.
		ProgramRun run = new ProgramRun { BaseUrl = "http://127.0.0.1:" + ProgramRun.FreePort() };
		WriteRecord(run.Plist(MainPlist), DateTime.Now.AddDays(1));
		run.Start("License check not reached", Array.Empty<string>());

		Assert.Contains("[critical] Conection error!: ", run.Errors);
		Assert.Contains("License check not reached: ", run.Output);
		// Unlike a refusal, a failed connection leaves the stored License untouched.
		Assert.Equal(Encoder.Encode("1"), ReadRecord(run.Plist(MainPlist))["License"]);
	}

	[Fact]
	public void RecordInOlderPlistIsMigrated()
	{
		ProgramRun run = new ProgramRun();
		// Only an older plist holds the record; at start the program copies it into the main plist
		// with the key still encoded.
		WriteRecord(run.Plist("unity.Valnorix LLC.FBXTool v.1.029"), DateTime.Now);
		run.Start("In First", Array.Empty<string>());

		Assert.Equal(Encoder.Encode("KEY-1"), ReadRecord(run.Plist(MainPlist))["LicenseKey"]);
	}
}
