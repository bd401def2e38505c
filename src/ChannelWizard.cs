namespace ChannelWizard
{
	using Extensibility;
	using EnvDTE;
	using System;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.IO;
	using System.Text;

	public class ChannelInfo
	{
		private string channelName = "";
		private string humanReadable = "";
		private string baseClass = "";
		private string baseGUIDDefine = "";
		private string baseClassHeaderFile = "";
		private string includes = "";
		private string libraries = "";
		private bool dotNet = false;
		
		public ChannelInfo(string ChannelName, string HumanReadable, string BaseClass
					   , string BaseClassHeaderFile, string BaseGuidDefine, string Includes
					   , string Libraries, bool DotNet)
		{
			channelName = ChannelName;
			humanReadable = HumanReadable;
			baseClass = BaseClass;
			baseClassHeaderFile = BaseClassHeaderFile;
			baseGUIDDefine = BaseGuidDefine;
			includes = Includes;
			libraries = Libraries;
			dotNet = DotNet;
		}
		
		#region accessors
		public string ChannelName
		{
			get
			{
				return channelName;
			}
		}
		public string HumanReadable
		{
			get
			{
				return humanReadable;
			}
		}
		public string BaseClass
		{
			get
			{
				return baseClass;
			}
		}
		public string BaseClassHeaderFile
		{
			get
			{
				return baseClassHeaderFile;
			}
		}
		public string BaseGuidDefine
		{
			get
			{
				return baseGUIDDefine;
			}
		}
		public string Libraries
		{
			get
			{
				return libraries;
			}
		}
		public string Includes
		{
			get
			{
				return includes;
			}
		}
		public bool DotNet
		{
			get
			{
				return dotNet;
			}
		}
		#endregion
	}

	
	[GuidAttribute("945A4774-AF5E-4268-A8CD-70C492153B8E"), ProgId("ChannelWizard.Connect")]
	public class Connect : IDTExtensibility2, IDTWizard
	{
		private _DTE applicationObject;
		private AddIn addInInstance;

		/// <summary>
		///		Implements the constructor for the Add-in object.
		/// </summary>
		public Connect()
		{
		}
		
		/// <summary>
		///		Implements the OnConnection method of the IDTExtensibility2 interface.
		///		Receives notification that the Add-in is being loaded.
		/// </summary>
		/// <param term='application'>
		///		Root object of the host application.
		/// </param>
		/// <param term='connectMode'>
		///		Describes how the Add-in is being loaded.
		/// </param>
		/// <param term='addInInst'>
		///		Object representing this Add-in.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			applicationObject = (_DTE)application;
			addInInstance = (AddIn)addInInst;
		}

		/// <summary>
		///		Implements the OnDisconnection method of the IDTExtensibility2 interface.
		///		Receives notification that the Add-in is being unloaded.
		/// </summary>
		/// <param term='disconnectMode'>
		///		Describes how the Add-in is being unloaded.
		/// </param>
		/// <param term='custom'>
		///		Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
		}
		
		/// <summary>
		///		Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
		///		Receives notification when the collection of Add-ins has changed.
		/// </summary>
		/// <param term='custom'>
		///		Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
		{
		}
		
		/// <summary>
		///		Implements the OnStartupComplete method of the IDTExtensibility2 interface.
		///		Receives notification that the host application has completed loading.
		/// </summary>
		/// <param term='custom'>
		///		Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>
		///		Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
		///		Receives notification that the host application is being unloaded.
		/// </summary>
		/// <param term='custom'>
		///		Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom)
		{
		}


		public virtual void Execute(object application
						, IntPtr hwndOwner
						, ref object[] contextParams
						, ref object[] customParams
						, ref wizardResult retVal)
		{
			try
			{

				applicationObject = application as _DTE;
				if (applicationObject == null) return ;
				
				frmNewChannel dialog;
				// The wizard only runs when the first context parameter is this project-type GUID;
				// any other context returns without doing anything.
				if (contextParams.Length > 0 
					&& contextParams[0] is string
					&& ((string)contextParams[0]) == "{0F90E1D0-4999-11d1-B6D1-00A0C90F2744}")
				{
					dialog = new frmNewChannel();
					// Both the class and human-readable names start as the trimmed project name,
					// which the dialog may then change.
					dialog.ClassName = ((string)contextParams[1]).Trim() ;
					dialog.HumanReadable = ((string)contextParams[1]).Trim() ;
					dialog.ShowDialog() ;
					
					if ( dialog.DialogResult != DialogResult.OK )
					{
						return ;
					}
				}
				else
				{
					return ;
				}


				// contextParams[4] is true when a new solution is wanted; the current one is then
				// closed and a new one created in the project folder.
				bool addToSolution = (bool)contextParams[4];
				Solution soln = applicationObject.Solution;

				// Determine where the project is being created and what its name is
				string projectName = contextParams[1] as string;
				string vcProjPath = contextParams[2] as string;
				// Assumes the path contains a backslash; with none, index is -1 and Substring
				// throws, which the catch below reports.
				int index = vcProjPath.LastIndexOf("\\");
				string projectDir = vcProjPath.Substring(0, index);

				// If we were supposed to create a new solution
				// close the current one and create a new solution with the name the user
				// chose
				if ( addToSolution && soln != null )
				{
					soln.Close(true);
					soln.Create(projectDir, projectName);
				}

				// Create the channel information object
				ChannelInfo info = new ChannelInfo(dialog.ClassName, dialog.HumanReadable
					   , dialog.BaseClassName, dialog.BaseFileName, dialog.ChannelGuidDef
					   , dialog.Includes, dialog.Libraries, dialog.DotNet);
				   				   
				// Create the project files
				string destination = (string)contextParams[2];
				// Keeps the trailing backslash, so later joins with "\\" produce a doubled
				// separator, which Windows paths accept.
				destination = destination.Substring(0, destination.LastIndexOf("\\") + 1);
				// projectName is the raw project name from contextParams[1], not the trimmed name
				// shown in the dialog, so folders and .vcproj files use the untrimmed form.
				CopyChannelFiles(info, projectName, GetProjectTemplatesDir(), destination, dialog.CreateChannel, dialog.CreatePropertyPage);

				// Add the projects to the solution
				if (dialog.CreateChannel)
					soln.AddFromFile(destination + "\\" + projectName + "\\" + projectName + ".vcproj", false);

				if (dialog.CreatePropertyPage)
					soln.AddFromFile(destination + "\\" + projectName + "_Int\\" + projectName + "_Int.vcproj", false);

				// Save the solution as the project name
				if (!addToSolution)
					soln.SaveAs(soln.FullName);
				else
				{	
					// A new solution is saved under the project name in the project folder;
					// otherwise the existing solution is saved in place.
					soln.SaveAs(projectDir + "\\" + projectName + ".sln");
				}
			}
			catch(Exception e)
			{
				// Every failure, including registry and file errors, ends here, and retVal is left
				// unchanged.
				MessageBox.Show("An error occured generating a new channel project: " + e.Message + "\n" + e.StackTrace);
			}
		}
		
		private string GetProjectTemplatesDir()
		{
			// The SDK location is read only from HKLM; a missing key or value throws, and Execute
			// reports that in a message box.
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\ElraLor\\Quest3DSDK", false);
			if ( key == null )
				throw new ApplicationException("Error reading registry");
				
			string directory = key.GetValue("InstallDir") as string;
			key.Close();
			if ( directory == null )
				throw new ApplicationException("Unable to locate Quest3DSDK installation directory");
				
			string vsDir = "";
			// The host version string picks the template set; the first match wins, and an
			// unmatched version leaves vsDir empty, so the path ends at the Templates folder.
			if ( applicationObject.Version.IndexOf("7.") >= 0 )
				vsDir = "VS71";
			else if ( applicationObject.Version.IndexOf("8.") >= 0 )
				vsDir = "VS80";
			else if ( applicationObject.Version.IndexOf("9.") >= 0 )
				vsDir = "VS90";
				
			return directory + "\\Wizard\\Templates\\" + vsDir;
		}
		
		private void CopyChannelFiles(ChannelInfo info, string projectName, string templatePath, string destination, bool createChannel , bool createDialog )
		{
			// One GUID per run is shared by the channel project and its property-page project, so
			// both refer to the same identifier.
			Guid channelGuid = Guid.NewGuid();
			// The braces and upper case are relied on by BuildGuidStructString's fixed offsets and
			// are written as-is into every template.
			string strChannelGuid = "{" + channelGuid.ToString().ToUpper() + "}";
			string strGuidStruct = BuildGuidStructString(strChannelGuid);

			//
			// Copy channel files
			//
								
			string channelTemplate = templatePath + ((info.DotNet)?"\\ChannelDotNet":"\\Channel");
			string channelProject = destination + "\\" + projectName;
			string channelClass = info.ChannelName;
			
			if (createChannel )
			{
				if (!Directory.Exists(channelProject))
					Directory.CreateDirectory(channelProject);

				// Existing files are overwritten; each copy is followed by tag replacement in
				// place.
				File.Copy(channelTemplate + "\\default.vcproj", channelProject + "\\" + projectName + ".vcproj", true);
				ReplaceTags(channelProject + "\\" + projectName + ".vcproj", info, projectName, strChannelGuid, strGuidStruct);
				// Source files take the channel class name, while the folder and .vcproj take the
				// project name; the two may differ.
				File.Copy(channelTemplate + "\\Channel.cpp", channelProject + "\\" + channelClass + ".cpp", true);
				ReplaceTags(channelProject + "\\" + channelClass + ".cpp", info, projectName, strChannelGuid, strGuidStruct);
				File.Copy(channelTemplate + "\\Channel.h", channelProject + "\\" + channelClass + ".h", true);
				ReplaceTags(channelProject + "\\" + channelClass + ".h", info, projectName, strChannelGuid, strGuidStruct);
				File.Copy(channelTemplate + "\\stdafx.h", channelProject + "\\stdafx.h", true);
				ReplaceTags(channelProject + "\\stdafx.h", info, projectName, strChannelGuid, strGuidStruct);
				File.Copy(channelTemplate + "\\stdafx.cpp", channelProject + "\\stdafx.cpp", true);
				ReplaceTags(channelProject + "\\stdafx.cpp", info, projectName, strChannelGuid, strGuidStruct);
			}

			//
			// Copy the channel property page files if needed
			//
			if ( createDialog)
			{
				// The property-page project lives in a sibling folder with the "_Int" suffix,
				// matching the path Execute adds to the solution.
				string uiChannelTemplate = templatePath + ((info.DotNet)?"\\ChannelDotNet_Int":"\\Channel_Int");
				string uiChannelProject = destination + "\\" + projectName + "_Int";
				if (!Directory.Exists(uiChannelProject))
					Directory.CreateDirectory(uiChannelProject);

				File.Copy(uiChannelTemplate + "\\default.vcproj", uiChannelProject + "\\" + projectName + "_Int.vcproj", true);
				ReplaceTags(uiChannelProject + "\\" + projectName + "_Int.vcproj", info, projectName, strChannelGuid, strGuidStruct);
				File.Copy(uiChannelTemplate + "\\Channel_Int.cpp", uiChannelProject + "\\" + channelClass + "_Int.cpp", true);
				ReplaceTags(uiChannelProject + "\\" + channelClass + "_Int.cpp", info, projectName, strChannelGuid, strGuidStruct);
				File.Copy(uiChannelTemplate + "\\Channel_Int.h", uiChannelProject + "\\" + channelClass + "_Int.h", true);
				ReplaceTags(uiChannelProject + "\\" + channelClass + "_Int.h", info, projectName, strChannelGuid, strGuidStruct);
				File.Copy(uiChannelTemplate + "\\Channel_Int.rc", uiChannelProject + "\\" + channelClass + "_Int.rc", true);
				ReplaceTags(uiChannelProject + "\\" + channelClass + "_Int.rc", info, projectName, strChannelGuid, strGuidStruct);
				File.Copy(uiChannelTemplate + "\\resource.h", uiChannelProject + "\\resource.h", true);
				ReplaceTags(uiChannelProject + "\\resource.h", info, projectName, strChannelGuid, strGuidStruct);
				File.Copy(uiChannelTemplate + "\\stdafx.h", uiChannelProject + "\\stdafx.h", true);
				ReplaceTags(uiChannelProject + "\\stdafx.h", info, projectName, strChannelGuid, strGuidStruct);
				File.Copy(uiChannelTemplate + "\\stdafx.cpp", uiChannelProject + "\\stdafx.cpp", true);
				ReplaceTags(uiChannelProject + "\\stdafx.cpp", info, projectName, strChannelGuid, strGuidStruct);
			}

		}
		
		/// <summary>
		/// Turns a braced, upper-case GUID into a C initializer. Removing the dashes leaves "{"
		/// plus 32 hex digits plus "}", so offset 1 starts the digits; the fields are taken as 8,
		/// 4, 4 digits, then eight 2-digit bytes. Example: "{12345678-9ABC-DEF0-1122-334455667788}"
		/// gives "{ 0x12345678, 0x9ABC, 0xDEF0, { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 }
		/// }". Input without the braces would shift every offset by one.
		/// </summary>
		private string BuildGuidStructString(string guidString)
		{
			guidString = guidString.Replace("-", "");
			StringBuilder builder = new StringBuilder();
			builder.Append("{ 0x");
			builder.Append(guidString.Substring(1, 8));
			builder.Append(", 0x");
			builder.Append(guidString.Substring(9, 4));
			builder.Append(", 0x");
			builder.Append(guidString.Substring(13, 4));
			builder.Append(", { 0x");						
			builder.Append(guidString.Substring(17, 2));
			builder.Append(", 0x");
			builder.Append(guidString.Substring(19, 2));
			builder.Append(", 0x");
			builder.Append(guidString.Substring(21, 2));
			builder.Append(", 0x");
			builder.Append(guidString.Substring(23, 2));
			builder.Append(", 0x");
			builder.Append(guidString.Substring(25, 2));
			builder.Append(", 0x");
			builder.Append(guidString.Substring(27, 2));
			builder.Append(", 0x");
			builder.Append(guidString.Substring(29, 2));
			builder.Append(", 0x");
			builder.Append(guidString.Substring(31, 2));
			builder.Append(" } }");
			return builder.ToString();
		}

		private void ReplaceTags(string fileName, ChannelInfo info
							   , string projectName, string channelGuid, string guidStructString)
		{
			string toReplace_ChannelName = "[$CHANNEL_NAME$]";
			string toReplace_ChannelDefine = "[$CHANNEL_NAME_DEFINE$]";
			string toReplace_ChannelGUID = "[$CHANNEL_GUID$]";
			string toReplace_ChannelGUIDStruct = "[$CHANNEL_GUID_STRUCT$]";
			string toReplace_ChannelExports = "[$CHANNEL_EXPORTS$]";
			string toReplace_HumanReadable = "[$HUMAN_READABLE$]";
			string toReplace_ChannelGUIDComment = "[$CHANNEL_GUID_COMMENT$]";
			string toReplace_ProjectName = "[$PROJECT_NAME$]";
			
			// The upper-cased channel name also forms the exports define, e.g. "Foo" gives
			// "FOO_EXPORTS".
			string channelDefine = info.ChannelName.ToUpper();
			string channelExportsDefine = channelDefine + "_EXPORTS";
			string channelGuidComment = "//" + channelGuid;
			
			string toReplace_BaseClass = "[$CHANNEL_BASE_CLASS$]";
			string toReplace_BaseClassHeader = "[$CHANNEL_BASECLASS_HEADER$]";
			// An empty header name removes the tag rather than emitting an include of "".
			string baseClassInc = (info.BaseClassHeaderFile == "")? "" : "#include \"" + info.BaseClassHeaderFile + "\"";
			string toReplace_BaseClassIID = "[$CHANNEL_BASEGUID_DEFINE$]";
			string baseClassIID = (info.BaseGuidDefine == "")? (channelDefine + "_GUID") : info.BaseGuidDefine;

			string toReplace_Libs = "[$LIBRARIES$]";
			string libs = info.Libraries ;

			string toReplace_AdditionalHeader = "[$CHANNEL_ADDITIONAL_HEADER$]";
			string additionalHeaderIncludes = FormatIncludes(info);
			
			StreamReader reader = File.OpenText(fileName);
			string template = reader.ReadToEnd();
			reader.Close();
			
			// Replace a bunch of stuff
			template = template.Replace(toReplace_ChannelName, info.ChannelName);
			template = template.Replace(toReplace_ChannelDefine, channelDefine);
			template = template.Replace(toReplace_ChannelGUID, channelGuid);
			template = template.Replace(toReplace_ChannelGUIDStruct, guidStructString);
			template = template.Replace(toReplace_ChannelGUIDComment, channelGuidComment);
			template = template.Replace(toReplace_HumanReadable, info.HumanReadable);
			template = template.Replace(toReplace_ChannelExports, channelExportsDefine);
			template = template.Replace(toReplace_ProjectName, projectName);
			template = template.Replace(toReplace_BaseClass, info.BaseClass);
			// An empty replacement would also clear the tag, so RemoveString here gives the same
			// result as Replace with "".
			if ( additionalHeaderIncludes.Length > 0 )
				template = template.Replace(toReplace_AdditionalHeader, additionalHeaderIncludes);
			else
				template = RemoveString(template, toReplace_AdditionalHeader);

			if ( libs.Length > 0 )
				template = template.Replace(toReplace_Libs, libs);
			else
				template = RemoveString(template, toReplace_Libs);

			if ( baseClassInc.Length > 0 )
				template = template.Replace(toReplace_BaseClassHeader, baseClassInc);
			else
				template = RemoveString(template, toReplace_BaseClassHeader);
				
			// When no base GUID define is given, the channel's own define is used, e.g. channel
			// "Foo" gives "FOO_GUID".
			template = template.Replace(toReplace_BaseClassIID, baseClassIID);

			// Write it to the new file
			File.Delete(fileName);
			FileStream new_file = File.OpenWrite(fileName);
			// Encoding.Default is the machine's ANSI code page, so characters outside it in names
			// or includes are lost when written.
			byte[] arr = System.Text.Encoding.Default.GetBytes(template);
			new_file.Write(arr, 0, arr.Length);
			new_file.Close();
		}
		
		private string GetChannelGuidStructString(string channelGuid)
		{
			return "";
		}

		private string FormatIncludes(ChannelInfo info)
		{
			// Includes are comma-separated; empty pieces, such as from "a.h,,b.h" or a trailing
			// comma, are skipped. Spaces around names are kept as typed.
			string[] includes = info.Includes.Split(',');
			StringBuilder builder = new StringBuilder();
			foreach(string s in includes)
			{
				if (s.Length > 0)
				{
					builder.Append("#include \"");
					builder.Append(s);
					builder.Append("\"\n");
				}
			}
			return builder.ToString();
		}

		private string RemoveString(string source, string toRemove)
		{
			// Searches from the start again after each removal, so every occurrence is removed; an
			// empty toRemove would never end, but only non-empty tags are passed.
			for(int index = source.IndexOf(toRemove); index != -1; index = source.IndexOf(toRemove))
			{
				source = source.Remove(index, toRemove.Length);
			}
			return source;
		}
	}
}
