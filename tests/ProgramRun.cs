// Runs the built program as a user does, with a HOME of its own, and the stand-in API server.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;

public sealed class ProgramRun
{
	public static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");

	public readonly string Home = Directory.CreateTempSubdirectory("zf3d-").FullName;
	public string BaseUrl;
	public string Output = string.Empty;
	public string Errors = string.Empty;
	public int ExitCode;

	// Runs the program until it quits, or, with untilOutput, until it prints that and is ended.
	public ProgramRun Start(string untilOutput, params string[] args)
	{
		ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Home };
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory.Replace("/tests/bin/", "/bin/"), "FbxToZf3d.dll"));
		foreach (string arg in args)
		{
			info.ArgumentList.Add(arg);
		}
		info.Environment["HOME"] = Home;
		info.Environment.Remove("WWW_BASE_URL");
		if (BaseUrl != null)
		{
			info.Environment["WWW_BASE_URL"] = BaseUrl;
		}
		StringBuilder output = new StringBuilder();
		StringBuilder errors = new StringBuilder();
		using (Process process = Process.Start(info))
		{
			process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
			process.ErrorDataReceived += (sender, e) => { lock (errors) errors.AppendLine(e.Data); };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			Stopwatch clock = Stopwatch.StartNew();
			while (!process.WaitForExit(100) && clock.Elapsed.TotalSeconds < 60)
			{
				lock (output)
				{
					if (untilOutput != null && output.ToString().Contains(untilOutput))
					{
						break;
					}
				}
			}
			// what follows the awaited output gets a second to finish before the program is ended
			if (!process.WaitForExit(1000))
			{
				process.Kill();
			}
			process.WaitForExit();
			ExitCode = process.ExitCode;
		}
		Output = output.ToString();
		Errors = errors.ToString();
		return this;
	}

	// Converts data/FBX into HOME/out/NAME.zf3d, NAME being the FBX's, with the options before; the
	// output folder is given as a user in HOME would, relative.
	public ProgramRun Convert(string untilOutput, string fbx, params string[] options)
	{
		Directory.CreateDirectory(HomePath("out"));
		string[] conversion = { "-textureDir", Data, "-fbxFileName", Path.Combine(Data, fbx), "-outDirectory", "out", "-outFileName", Path.ChangeExtension(fbx, "zf3d") };
		return Start(untilOutput, [.. options, .. conversion]);
	}

	public string HomePath(string relative)
	{
		return Path.Combine(Home, relative);
	}

	public string Plist(string name)
	{
		return HomePath("Library/Preferences/" + name + ".plist");
	}

	// Tests in this process keep their PlayerPrefs and license record in a HOME of their own.
	[ModuleInitializer]
	internal static void UseOwnHome()
	{
		Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("zf3d-").FullName);
	}

	public static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}
}

// The stand-in API server, started once for the tests that need it.
public sealed class ApiServerFixture : IDisposable
{
	private readonly Process mServer;
	public readonly string BaseUrl;

	public ApiServerFixture()
	{
		int port = ProgramRun.FreePort();
		BaseUrl = "http://127.0.0.1:" + port;
		string server = Path.Combine(AppContext.BaseDirectory.Replace("/tests/bin/", "/stubs/ApiServer/bin/"), "ApiServer.dll");
		mServer = Process.Start(new ProcessStartInfo("dotnet", "\"" + server + "\" " + port) { RedirectStandardOutput = true });
		mServer.StandardOutput.ReadLine();
	}

	public void Dispose()
	{
		mServer.Kill();
		mServer.WaitForExit();
	}
}
