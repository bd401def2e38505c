// A plain stand-in for Visual Studio, which hosts the add-in and is not rebuilt here: it answers
// only the automation members the add-in calls (_DTE.Version and Solution; Solution's Close,
// Create, AddFromFile, SaveAs and FullName) and records each call on the solution, so that a run
// can show what the add-in asked of its host.
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using EnvDTE;

namespace ChannelWizard.Stubs
{
	public class VisualStudio
	{
		public string Version;
		public string SolutionFullName;
		public List<string> SolutionCalls = new List<string>();
		public readonly _DTE DTE;
		public readonly AddIn AddIn;

		public VisualStudio(string version, string solutionFullName)
		{
			Version = version;
			SolutionFullName = solutionFullName;
			Solution solution = (Solution)new Automation(typeof(Solution), SolutionCall).GetTransparentProxy();
			DTE = (_DTE)new Automation(typeof(_DTE), (name, args) => name == "get_Version" ? (object)Version : name == "get_Solution" ? solution : null).GetTransparentProxy();
			AddIn = (AddIn)new Automation(typeof(AddIn), (name, args) => null).GetTransparentProxy();
		}

		private object SolutionCall(string name, object[] args)
		{
			if (name == "get_FullName")
				return SolutionFullName;
			SolutionCalls.Add(name + "(" + string.Join(", ", args) + ")");
			return null;
		}

		private class Automation : RealProxy
		{
			private readonly System.Func<string, object[], object> answer;

			public Automation(System.Type type, System.Func<string, object[], object> answer) : base(type)
			{
				this.answer = answer;
			}

			public override IMessage Invoke(IMessage msg)
			{
				IMethodCallMessage call = (IMethodCallMessage)msg;
				return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
			}
		}
	}
}
