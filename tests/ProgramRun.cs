// Runs the built program as a user does, with a HOME of its own.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

public sealed class ProgramRun
{
	public static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");

	public readonly string Home = Directory.CreateTempSubdirectory("zf3d-").FullName;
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
			if (!process.HasExited)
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

	public string HomePath(string relative)
	{
		return Path.Combine(Home, relative);
	}
}
