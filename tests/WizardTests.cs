using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ChannelWizard;
using ChannelWizard.Stubs;
using EnvDTE;
using Extensibility;
using Microsoft.Win32;
using Xunit;

// One class, so that the tests, which share the SDK's registry key, run one after another.
public class WizardTests
{
	/// <summary>
	/// Every test rewrites this machine-wide value; DialogReportsMissingKeyAndUnreadableConfig
	/// deletes it and points it at the empty temp folder.
	/// </summary>
	const string SdkKey = @"SOFTWARE\ElraLor\Quest3DSDK";
	/// <summary>
	/// Execute writes files only for this context;
	/// ExecuteRefusesOtherContextAndCancelAndReportsFailure shows that another value leaves the
	/// folder empty.
	/// </summary>
	const string NewProject = "{0F90E1D0-4999-11d1-B6D1-00A0C90F2744}";

	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own empty folder.
	/// </summary>
	readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

	public WizardTests()
	{
		// Walks up from the build output, trimming a trailing '/' so GetDirectoryName drops a
		// whole segment, until a folder containing Wizard/ is found.
		string checkout = AppDomain.CurrentDomain.BaseDirectory;
		while (!Directory.Exists(Path.Combine(checkout, "Wizard")))
			checkout = Path.GetDirectoryName(checkout.TrimEnd('/'));
		SetInstallDir(checkout);
		Directory.CreateDirectory(folder);
	}

	static void SetInstallDir(string dir)
	{
		Registry.LocalMachine.CreateSubKey(SdkKey).SetValue("InstallDir", Windows(dir));
	}

	/// <summary>
	/// Solution calls and the registry value are compared and stored with backslashes, so forward
	/// slashes are turned round first.
	/// </summary>
	static string Windows(string path)
	{
		return path.Replace('/', '\\');
	}

	static T Find<T>(Form form, string name) where T : Control
	{
		// Searches nested controls too; throws IndexOutOfRangeException when no control has that
		// name.
		return (T)form.Controls.Find(name, true)[0];
	}

	// Runs call while a timer answers, as a user would, the new-channel dialog (with fill) and any
	// message box it opens; returns the message box's text, or null when none opened.
	static string Answer(Action<frmNewChannel> fill, Action call)
	{
		string message = null;
		// A Windows Forms timer ticks on this thread only while a message loop runs, here the
		// modal loops opened inside call.
		using (Timer timer = new Timer { Interval = 50 })
		{
			timer.Tick += delegate
			{
				// Copied to a list because dismissing a form changes OpenForms during the loop.
				foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
				{
					if (!form.Visible)
						continue;
					if (form is frmNewChannel)
					{
						if (fill != null)
							fill((frmNewChannel)form);
					}
					else
					{
						// Any other visible form is taken as the message box and its text read
						// from the non-public msgbox_text field; with several boxes the last text
						// wins.
						message = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
						// Setting DialogResult ends the modal loop so call can return.
						form.DialogResult = DialogResult.OK;
					}
				}
			};
			timer.Start();
			call();
		}
		return message;
	}

	// Does Visual Studio's part: connects the add-in and runs it as the wizard of project "Shape".
	string Execute(VisualStudio host, string context, bool exclusive, Action<frmNewChannel> fill)
	{
		Connect wizard = new Connect();
		Array custom = new object[0];
		wizard.OnConnection(host.DTE, ext_ConnectMode.ext_cm_Startup, host.AddIn, ref custom);
		wizard.OnStartupComplete(ref custom);
		// Places the project at folder\Shape; the exclusive flag selects between adding to the
		// open solution and creating a new one.
		object[] contextParams = { context, "Shape", Windows(folder) + "\\Shape", "\\", exclusive, "Shape", false };
		object[] customParams = new object[0];
		wizardResult result = wizardResult.wizardResultSuccess;
		// Only Execute runs under Answer, so connection and shutdown must open no dialog.
		string message = Answer(fill, () => wizard.Execute(host.DTE, IntPtr.Zero, ref contextParams, ref customParams, ref result));
		wizard.OnBeginShutdown(ref custom);
		wizard.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
		return message;
	}

	/// <summary>
	/// baseClass indexes the list asserted in the dialog test: 0 is CPlainChannel, 1 is
	/// CShapeChannel.
	/// </summary>
	static Action<frmNewChannel> Choose(int baseClass, bool dotNet, bool propertyPage)
	{
		return form =>
		{
			Find<ComboBox>(form, "cmbBaseClass").SelectedIndex = baseClass;
			form.ClassName = "Spinner";
			form.HumanReadable = "Spinning shape";
			Find<CheckBox>(form, "chkDotNet").Checked = dotNet;
			Find<CheckBox>(form, "chkPropertyPage").Checked = propertyPage;
			Find<Button>(form, "btnOk").PerformClick();
		};
	}

	string Read(string path)
	{
		string text = File.ReadAllText(Path.Combine(folder, path));
		// Every file read must have all its "[$" markers replaced.
		Assert.DoesNotContain("[$", text);
		return text;
	}

	[Fact]
	public void DialogListsBaseClassesAndEnablesOkOnlyForValidNames()
	{
		using (frmNewChannel form = new frmNewChannel())
		{
			form.Show();
			ComboBox baseClass = Find<ComboBox>(form, "cmbBaseClass");
			Button ok = Find<Button>(form, "btnOk");
			// The list and the values below come from the config under InstallDir.
			Assert.Equal(new[] { "CPlainChannel", "CShapeChannel" }, baseClass.Items.Cast<string>());
			baseClass.SelectedIndex = 1;
			Assert.Equal("CShapeChannel", form.BaseClassName);
			Assert.Equal("ShapeChannel.h", form.BaseFileName);
			Assert.Equal("SHAPECHANNEL_GUID", form.ChannelGuidDef);
			Assert.Equal("sdkcore.lib sdkshape.lib", form.Libraries);
			Assert.Equal("ShapeTypes.h,ShapeMath.h", form.Includes);

			// A valid class name alone keeps OK disabled until HumanReadable is set; underscores
			// and digits pass, a space does not.
			form.ClassName = "Spinner_2";
			Assert.False(ok.Enabled);
			form.HumanReadable = "Spinning shape";
			Assert.True(ok.Enabled);
			form.ClassName = "Spinner 2";
			Assert.False(ok.Enabled);
		}
	}

	[Fact]
	public void DialogReportsMissingKeyAndUnreadableConfig()
	{
		// false makes the delete quiet when the key is already missing.
		Registry.LocalMachine.DeleteSubKeyTree(SdkKey, false);
		using (frmNewChannel form = new frmNewChannel())
			Assert.StartsWith("Unable to read SDK information from registry", Answer(null, form.Show));

		SetInstallDir(folder);
		using (frmNewChannel form = new frmNewChannel())
			Assert.StartsWith("Unable to read SDK information from Xml config files", Answer(null, form.Show));

		Directory.CreateDirectory(Path.Combine(folder, "Wizard", "Dll"));
		// An unclosed root element makes the config unreadable.
		File.WriteAllText(Path.Combine(folder, "Wizard", "Dll", "ChannelWizard.xml"), "<baseclasses>");
		using (frmNewChannel form = new frmNewChannel())
			Assert.StartsWith("Unable to read SDK information from Xml config files", Answer(null, form.Show));
	}

	[Fact]
	public void ExecuteWritesBothProjectsAndSavesTheSolutionInPlace()
	{
		// The open solution has a name, so the non-exclusive run adds both projects to it and
		// saves it under that same name.
		VisualStudio host = new VisualStudio("8.0", "\\Channels.sln");
		Assert.Null(Execute(host, NewProject, false, Choose(1, false, true)));

		string vcproj = Read("Shape/Shape.vcproj");
		Assert.Contains("Version=\"8.00\" Name=\"Shape\"", vcproj);
		Assert.Contains(";SPINNER_EXPORTS\"", vcproj);
		Assert.Contains("AdditionalDependencies=\"sdkcore.lib sdkshape.lib\"", vcproj);
		Assert.DoesNotContain("ManagedExtensions", vcproj);
		// 38 characters is a braced GUID.
		string guid = vcproj.Split(new[] { "ProjectGUID=\"" }, StringSplitOptions.None)[1].Substring(0, 38);
		string header = Read("Shape/Spinner.h");
		Assert.StartsWith("//" + guid, header);
		string guidStruct = header.Split(new[] { "SPINNER_GUID = " }, StringSplitOptions.None)[1].Split(';')[0];
		// The header's GUID struct, spaces removed, must match the "X" form of the project GUID,
		// ignoring case.
		Assert.Equal(new Guid(guid).ToString("X"), guidStruct.Replace(" ", ""), true);
		Assert.Contains("#include \"ShapeChannel.h\"\n#include \"ShapeTypes.h\"\n#include \"ShapeMath.h\"\n", header);
		Assert.Contains("class SPINNER_API Spinner : public CShapeChannel", header);
		Assert.Contains("Spinner::Spinner() : CShapeChannel(SHAPECHANNEL_GUID)", Read("Shape/Spinner.cpp"));
		Read("Shape/stdafx.h");
		Read("Shape/stdafx.cpp");

		Assert.Contains("Name=\"Shape_Int\"", Read("Shape_Int/Shape_Int.vcproj"));
		Assert.Contains("class SPINNER_API Spinner_Int : public CShapeChannel_Int", Read("Shape_Int/Spinner_Int.h"));
		Assert.Contains("CShapeChannel_Int(SHAPECHANNEL_GUID, IDD_PROPPAGE)", Read("Shape_Int/Spinner_Int.cpp"));
		string rc = Read("Shape_Int/Spinner_Int.rc");
		Assert.Contains("CAPTION \"Spinning shape\"", rc);
		Assert.Contains("IDS_CHANNEL_GUID \"" + guid + "\"", rc);
		Read("Shape_Int/resource.h");
		Read("Shape_Int/stdafx.h");
		Read("Shape_Int/stdafx.cpp");

		string project = Windows(folder) + "\\Shape";
		// Doubled backslashes are collapsed before comparing.
		Assert.Equal(new[] { "AddFromFile(" + project + "\\Shape.vcproj, False)", "AddFromFile(" + project + "_Int\\Shape_Int.vcproj, False)", "SaveAs(\\Channels.sln)" },
			host.SolutionCalls.Select(call => call.Replace("\\\\", "\\")));
	}

	[Fact]
	public void ExecuteFollowsHostVersionExclusiveDotNetAndEmptyBaseClass()
	{
		// Host 7.10 is written as is, while 8.0 becomes "8.00" and 9.0 "9.00".
		VisualStudio host = new VisualStudio("7.10", "\\Channels.sln");
		Assert.Null(Execute(host, NewProject, true, Choose(0, true, false)));

		string vcproj = Read("Shape/Shape.vcproj");
		Assert.Contains("Version=\"7.10\"", vcproj);
		Assert.Contains("ManagedExtensions=\"TRUE\"", vcproj);
		Assert.Contains("AdditionalDependencies=\"\"", vcproj);
		// The plain base class has no extra includes, leaving a blank line after its header.
		Assert.Contains("#include \"PlainChannel.h\"\n\nstatic const GUID", Read("Shape/Spinner.h"));
		Assert.Contains("CPlainChannel(SPINNER_GUID)", Read("Shape/Spinner.cpp"));
		// With the property page unchecked no Shape_Int project is written.
		Assert.False(Directory.Exists(Path.Combine(folder, "Shape_Int")));
		string parent = Windows(folder);
		// Exclusive closes the solution, creates one named after the project in the parent folder
		// and saves it there.
		Assert.Equal(new[] { "Close(True)", "Create(" + parent + ", Shape)", "AddFromFile(" + parent + "\\Shape\\Shape.vcproj, False)", "SaveAs(" + parent + "\\Shape.sln)" },
			host.SolutionCalls.Select(call => call.Replace("\\\\", "\\")));

		// A second run in the same folder overwrites Shape.vcproj.
		Assert.Null(Execute(new VisualStudio("9.0", "\\Channels.sln"), NewProject, false, Choose(1, false, true)));
		Assert.Contains("Version=\"9.00\"", Read("Shape/Shape.vcproj"));
	}

	[Fact]
	public void ExecuteRefusesOtherContextAndCancelAndReportsFailure()
	{
		VisualStudio host = new VisualStudio("8.0", "\\Channels.sln");
		Assert.Null(Execute(host, "{0F90E1D1-4999-11d1-B6D1-00A0C90F2744}", false, Choose(1, false, true)));
		Assert.Null(Execute(host, NewProject, false, form => Find<Button>(form, "btnCancel").PerformClick()));
		Assert.Empty(Directory.GetFileSystemEntries(folder));
		// Neither the refused context nor Cancel touches the solution.
		Assert.Empty(host.SolutionCalls);

		host.Version = "10.0";
		// Host version 10.0 ends in the error message box with no solution calls.
		Assert.StartsWith("An error occured generating a new channel project: ", Execute(host, NewProject, false, Choose(1, false, true)));
		Assert.Empty(host.SolutionCalls);
	}
}
