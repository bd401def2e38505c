// The start: does Visual Studio's part for the add-in, with the stand-in in stubs/.
// Arguments: project name, destination folder, exclusive (true/false), host version (8.0 when left out).
using System;
using System.IO;
using ChannelWizard;
using ChannelWizard.Stubs;
using EnvDTE;
using Microsoft.Win32;

class Program
{
	static void Main(string[] args)
	{
		string project = args[0];
		string folder = Path.GetFullPath(args[1]).Replace('/', '\\');
		bool exclusive = args.Length > 2 && bool.Parse(args[2]);
		string version = args.Length > 3 ? args[3] : "8.0";

		// As the SDK's installer would: InstallDir is the folder that holds Wizard/.
		string sdk = AppDomain.CurrentDomain.BaseDirectory;
		while (!Directory.Exists(Path.Combine(sdk, "Wizard")))
			sdk = Path.GetDirectoryName(sdk.TrimEnd('/'));
		Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ElraLor\Quest3DSDK").SetValue("InstallDir", sdk.Replace('/', '\\'));

		VisualStudio host = new VisualStudio(version, folder + "\\Channels.sln");
		Connect wizard = new Connect();
		Array custom = new object[0];
		wizard.OnConnection(host.DTE, Extensibility.ext_ConnectMode.ext_cm_Startup, host.AddIn, ref custom);
		wizard.OnStartupComplete(ref custom);

		object[] context = { "{0F90E1D0-4999-11d1-B6D1-00A0C90F2744}", project, folder + "\\" + project, "\\", exclusive, project, false };
		object[] customParams = new object[0];
		wizardResult result = wizardResult.wizardResultSuccess;
		wizard.Execute(host.DTE, IntPtr.Zero, ref context, ref customParams, ref result);

		foreach (string call in host.SolutionCalls)
			Console.WriteLine("Solution." + call);
		wizard.OnBeginShutdown(ref custom);
		wizard.OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
	}
}
