/*
 * Parses the process arguments once, at startup, into a shared settings object. One instance stays
 * alive across scene loads and other code reaches it through a static accessor. After parsing,
 * hasCommandLine is set only when either the five export strings are all non-empty or a
 * registration key was given. Otherwise help text is printed and hasCommandLine stays false.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class CommandLineSettings
{
	public string	texturePath = string.Empty;		// path to directory with texture files
	public string	outDirectory = string.Empty;	// path to output directory
	public string	outFileName = string.Empty;		// output file name
	public string	filename = string.Empty;		// fbx file name
	public string	filePath = string.Empty;		// fbx file path
	public string	registerKey = string.Empty;		// registration key for application

	public bool		isUnregister;		// remove license for the application
	public bool		isRegister;			// register the application with the provided key
	public bool		isVerbose;			// verbose output for the log file
	public bool		hasCommandLine;		// there are arguments in command line

	public bool isValid()
	{
		// filePath is only set by -fbxFileName, so that option must be present for this to be
		// true.
		return texturePath.Length > 0 && filename.Length > 0 && filePath.Length > 0 && outDirectory.Length > 0 && outFileName.Length > 0;
	}

	public bool isValidRegistration()
	{
		// isRegister is only set together with a key, and the length check still rejects an empty
		// key argument.
		return isRegister && registerKey.Length > 0;
	}
};

public class CommandLineReader : MonoBehaviour
{
	public CommandLineSettings	settings;		// all command line settings
	 
	private static CommandLineReader msInstance = null;
	public static CommandLineReader instance{get{return msInstance;}}

	void Awake()
	{
		// The most recent Awake takes over the static instance.
		DontDestroyOnLoad(gameObject);
		msInstance = this;

		initialize();
	}

	// initialization and reading the command line
	private void initialize()
	{
		if (settings == null)
			settings = new CommandLineSettings();

		string[] commandLineArgs = System.Environment.GetCommandLineArgs();

		if (commandLineArgs != null)
		{
			int numArgs = commandLineArgs.Length;

			if (numArgs > 0)
			{
				// The loop has no increment of its own because processArgument advances index
				// itself: by one for flags and unknown tokens, including the executable path, and
				// by two for options that take a value.
				for (int i = 0; i < numArgs; )
				{
					print("=========== " + commandLineArgs[i]);
					processArgument(commandLineArgs[i], commandLineArgs, ref i);
				}
			}
		}

		if (!settings.isValid() && !settings.isValidRegistration())
		{
			printHelp();
		}
		else
		{
			print("continue export");
			settings.hasCommandLine = true;
		}
	}

	private void processArgument(string argument, string[] commandLineArgs, ref int index)
	{
		switch (argument)
		{
			case "-textureDir":
				++index;
				// If an option is last and has no value, index passes the end and parsing stops
				// with the field unchanged. For example, "C:/tex" becomes "C:/tex/".
				if (index < commandLineArgs.Length)
					settings.texturePath = commandLineArgs[index] + "/";
				break;
			case "-fbxFileName":
				++index;
				if (index < commandLineArgs.Length)
				{
					// The raw argument is kept as a fallback in case GetFileName throws.
					settings.filename = commandLineArgs[index];
					try
					{
						settings.filename = Path.GetFileName(commandLineArgs[index]);
					}
					catch (System.Exception e)
					{
						print("Catch crash at file name: " + commandLineArgs[index] + ". Exception :" + e.Message);
					}
					try
					{
						settings.filePath = "file://" + Path.GetDirectoryName(Path.GetFullPath(commandLineArgs[index])) + "/";
					}
					catch (System.Exception e)
					{
						print("Catch crash at file path : " + commandLineArgs[index] + ". Exception :" + e.Message);
					}

				}
				break;
			case "-outDirectory":
				++index;
				if (index < commandLineArgs.Length)
					settings.outDirectory = commandLineArgs[index];
				break;
			case "-outFileName":
				++index;
				if (index < commandLineArgs.Length)
					settings.outFileName = commandLineArgs[index];
				break;
			case "-registerKey":
				++index;
				if (index < commandLineArgs.Length)
				{
					print("============== register with key");
					settings.isRegister = true;
					settings.registerKey = commandLineArgs[index];
				}
				break;
			case "-unregister":
				settings.isUnregister = true;
				break;
			case "-verbose":
				settings.isVerbose = true;
				break;
		}

		++index;
	}

	// print help message 
	private void printHelp()
	{

		print("Wrong input parameters. \n");
		print("textureDir : " + settings.texturePath);
		print("fbxFileName : " + settings.filename);
		print("outDirectory : " + settings.outDirectory);
		print("outFileName : " + settings.outFileName);
		
		print("Mandatory parameters:\n");
		print("-textureDir -- path to directory with textures\n");
		print("-fbxFileName -- full path and name of FBX file\n");
		print("-outDirectory -- path to output directory\n");
		print("-outFileName -- name of output file\n");
		print("Optional parameters:\n");
		print("-verbose -- turn on verbose mode\n");
		print("-registerKey -- a license key to register the application");
		print("-unregister -- remove license for the application");
	}
};
