// Stand-in for the in-process COM server of the separate SQL tuning application: only the members
// that src/TuningLab.cs calls. There is no COM under Mono, so these are plain classes that the
// plug-in creates with new. The lab opens no window: it records and prints what it was opened
// with, keeps the advised sink so that a caller can raise the lab's callbacks, and records the
// last action performed.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Quest.Toad.Interop.QPRB
{
	public interface IInProcTuningLabEvents
	{
		void OnClearActions();
		void OnAddAction(string ActionName, string Caption, bool Checked, bool Enabled, string Category, string MainMenuLocation);
		void OnDeploySolution(string aOriginalSQLText, string aOriginalParsingUser, string aOriginalExplainPlan, string aDeploySQLText, string aDeployParsingUser, string aDeployExplainPlan, string ConnectionInfo);
		void OnOpenScript(string ScriptText);
		void OnCreateBaseline(string aSQLText, string aParsingUser, string aExplainPlan, string ConnectionInfo);
		void OnAnalyzeObject(string CurrentOwner, string ObjectTypes, string ObjectList);
		void OnReturnSQL(string SQLText);
		void OnRunScript(string ScriptText);
		void OnSpecialUse(string Text);
	}

	public class InProcTuningLabClass : IConnectionPointContainer, IConnectionPoint
	{
		/// <summary>
		/// Set only by a test: the class then cannot be created, as when the application is not
		/// registered.
		/// </summary>
		public static bool NotRegistered;
		/// <summary>
		/// The last lab that was opened, or null.
		/// </summary>
		public static InProcTuningLabClass Opened;

		public int SupportedEvents { get; set; }
		public int CallingProductId { get; private set; }
		public IInProcTuningLabEvents Sink { get; private set; }
		public string SqlText { get; private set; }
		public string ParsingUser { get; private set; }
		public string ExplainPlan { get; private set; }
		public string ConnectionXML { get; private set; }
		public bool FullTuningLab { get; private set; }
		public string LastAction { get; private set; }

		public InProcTuningLabClass()
		{
			if (NotRegistered)
				throw new COMException("Class not registered", unchecked((int)0x80040154));
		}

		public void IInProcTuningLab2_set_CallingProductId(int productId)
		{
			CallingProductId = productId;
		}

		public void OpenTuningLab(string sqlText, string parsingUser, string explainPlan, string connectionXML, bool fullTuningLab, int parentWindow,
			out int successCode, out string errorDescription, out object session)
		{
			SqlText = sqlText;
			ParsingUser = parsingUser;
			ExplainPlan = explainPlan;
			ConnectionXML = connectionXML;
			FullTuningLab = fullTuningLab;
			Opened = this;
			Console.WriteLine("Tuning lab opened: SQL [{0}], parsing user [{1}], plan [{2}], full lab {3}, calling product {4}, supported events {5}",
				sqlText, parsingUser, explainPlan, fullTuningLab, CallingProductId, SupportedEvents);
			Console.WriteLine("Connection XML: " + connectionXML);
			successCode = 1;
			errorDescription = string.Empty;
			session = null;
		}

		public void PerformAction(string actionName)
		{
			LastAction = actionName;
		}

		public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
		{
			if (riid != typeof(IInProcTuningLabEvents).GUID)
				throw new ArgumentException("No connection point for " + riid);
			ppCP = this;
		}

		public void Advise(object pUnkSink, out int pdwCookie)
		{
			Sink = (IInProcTuningLabEvents)pUnkSink;
			pdwCookie = 1;
		}

		public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
		{
			throw new NotImplementedException();
		}

		public void GetConnectionInterface(out Guid pIID)
		{
			throw new NotImplementedException();
		}

		public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
		{
			throw new NotImplementedException();
		}

		public void Unadvise(int dwCookie)
		{
			throw new NotImplementedException();
		}

		public void EnumConnections(out IEnumConnections ppEnum)
		{
			throw new NotImplementedException();
		}
	}
}
