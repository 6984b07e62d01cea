/*
 * Tests drive TuningLabManager through the host classes and check what they record. Each test
 * builds a main form with a connection through Host, then calls Start or TuneSQL. It then reads
 * InProcTuningLabClass.Opened, ConfirmationForm, LTOptimizer or the main form's documents.
 * Callback tests take the sink the plug-in advised on the lab and raise its events directly, then
 * check the bar menu, editors and sessions that result. Host must run first, since the main form's
 * connection is what the lab is opened on.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Quest.Toad.ActionManagement;
using Quest.Toad.Client;
using Quest.Toad.Db;
using Quest.Toad.Editor;
using Quest.Toad.Gui.Confirmations;
using Quest.Toad.Interop.QPRB;
using Quest.Toad.SQLTuning;
using Quest.Toad.ToadTuningLab;
using Xunit;

// The stand-ins hold static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TuningLabTests
{
	/// <summary>
	/// Expected connection XML for user sa on SRV1 and Sales, compared as a whole string, so
	/// element order matters. The password appears exactly as given to Host.
	/// </summary>
	const string SqlAuthXml = "<ConnectionInfo><ConnectionType>1</ConnectionType><ConnectionName>SRV1</ConnectionName><ConnectID>-1</ConnectID><DBContext>Sales</DBContext><WindowsAuthentication>False</WindowsAuthentication><UserName>sa</UserName><Password>secret</Password></ConnectionInfo>";

	// The host's main form with a connection to SRV1; an empty user means Windows authentication.
	static MainForm Host(string type, string user = "sa", string database = "Sales")
	{
		// Clearing these lets a null later in a test show that nothing was opened or prompted
		// during that test.
		InProcTuningLabClass.Opened = null;
		ConfirmationForm.LastCaption = null;
		// An empty user switches on Windows authentication, as the first TuneSQL case shows: no
		// UserName or Password elements.
		ConnectMediator options = new ConnectMediator { HostName = "SRV1", Database = database, UserName = user, Password = "secret", WindowsAuthentication = user.Length == 0 };
		Global.MainForm = new MainForm { Connection = new Connection { Type = type, ConnectOptions = options } };
		return Global.MainForm;
	}

	// Tunes a statement on SqlServer and returns the sink that the plug-in advised on the lab.
	static IInProcTuningLabEvents OpenLab(Guid parent = default(Guid))
	{
		Host("SqlServer");
		TuningLabManager.TuneSQL(parent, "select 1", "", "", false, SQLTuning.ProductID);
		// Opened is set by OpenTuningLab and Sink by Advise. If the lab never opened, this throws
		// instead of returning a sink.
		return InProcTuningLabClass.Opened.Sink;
	}

	[Fact]
	public void StartOpensTheFullLabOnTheMainFormsConnection()
	{
		Host("SqlServer");
		TuningLabManager.Start(null, null);
		InProcTuningLabClass lab = InProcTuningLabClass.Opened;
		// Start opens the lab with empty SQL, plan and parsing user.
		Assert.Equal(new[] { "", "", "" }, new[] { lab.SqlText, lab.ExplainPlan, lab.ParsingUser });
		Assert.True(lab.FullTuningLab);
		Assert.Equal(SQLTuning.ProductID, lab.CallingProductId);
		Assert.Equal(27, lab.SupportedEvents);
		Assert.Equal(SqlAuthXml, lab.ConnectionXML);
	}

	[Theory]
	// The example in the code's comment: Windows authentication writes no user name or password.
	[InlineData("SqlServer", "", "Sales", "", "<ConnectionInfo><ConnectionType>1</ConnectionType><ConnectionName>SRV1</ConnectionName><ConnectID>-1</ConnectID><DBContext>Sales</DBContext><WindowsAuthentication>True</WindowsAuthentication></ConnectionInfo>")]
	// A parsing user replaces the database as DBContext.
	[InlineData("SqlAzure", "sa", "Sales", "dbo", "<ConnectionInfo><ConnectionType>1</ConnectionType><ConnectionName>SRV1</ConnectionName><ConnectID>-1</ConnectID><DBContext>dbo</DBContext><WindowsAuthentication>False</WindowsAuthentication><UserName>sa</UserName><Password>secret</Password></ConnectionInfo>")]
	// With neither a database nor a parsing user, DBContext is left out.
	[InlineData("SqlServer", "sa", "", "", "<ConnectionInfo><ConnectionType>1</ConnectionType><ConnectionName>SRV1</ConnectionName><ConnectID>-1</ConnectID><WindowsAuthentication>False</WindowsAuthentication><UserName>sa</UserName><Password>secret</Password></ConnectionInfo>")]
	public void TuneSqlOpensTheLabWithTheConnectionXml(string type, string user, string database, string parsingUser, string xml)
	{
		Host(type, user, database);
		// fullTuningLab false here, so the lab's FullTuningLab must come back false.
		TuningLabManager.TuneSQL(Guid.NewGuid(), "select * from t", "plan", parsingUser, false, SQLTuning.ProductID);
		InProcTuningLabClass lab = InProcTuningLabClass.Opened;
		Assert.Equal(new[] { "select * from t", "plan", parsingUser }, new[] { lab.SqlText, lab.ExplainPlan, lab.ParsingUser });
		Assert.False(lab.FullTuningLab);
		Assert.Equal(xml, lab.ConnectionXML);
	}

	[Theory]
	[InlineData("MySQL")]
	[InlineData("Oracle")]
	public void TuneSqlOnMySqlOrOracleOpensNothing(string type)
	{
		Host(type);
		TuningLabManager.TuneSQL(Guid.NewGuid(), "select 1", "", "", false, SQLTuning.ProductID);
		// For MySQL and Oracle, neither the lab opens nor the install prompt appears.
		Assert.Null(InProcTuningLabClass.Opened);
		Assert.Null(ConfirmationForm.LastCaption);
	}

	[Fact]
	public void TuneSqlOnDb2OpensTheOptimizerOnItsOwnThread()
	{
		LTOptimizer.Opened = null;
		Host("DB2");
		TuningLabManager.TuneSQL(Guid.NewGuid(), "select 1 from sysibm.sysdummy1", "", "", false, SQLTuning.ProductID);
		// The optimizer opens on another thread, so this waits up to 10000 ms. SpinUntil returns
		// false on timeout, which fails the test instead of hanging.
		Assert.True(SpinWait.SpinUntil(() => LTOptimizer.Opened != null, 10000));
		Assert.Equal("Optimizer: host SRV1, database Sales, SQL select 1 from sysibm.sysdummy1", LTOptimizer.Opened);
		// OpenedOn is the thread that ran OpenOptimizer, so it must differ from the test thread.
		Assert.NotSame(Thread.CurrentThread, LTOptimizer.OpenedOn);
		Assert.Null(InProcTuningLabClass.Opened);
	}

	[Fact]
	public void AnUnregisteredLabShowsTheInstallPrompt()
	{
		Host("SqlServer");
		InProcTuningLabClass.NotRegistered = true;
		try
		{
			TuningLabManager.Start(null, null);
		}
		finally
		{
			// Reset in finally so a failed assertion cannot leave the lab constructor throwing for
			// later tests.
			InProcTuningLabClass.NotRegistered = false;
		}
		Assert.Equal("Installation", ConfirmationForm.LastCaption);
		Assert.Equal("Some SQL Tuning files are not available. Please install or reinstall SQL Tuning application.", ConfirmationForm.LastText);
	}

	[Fact]
	public void TheLabsActionsFillTheTuningBar()
	{
		IInProcTuningLabEvents sink = OpenLab();
		BarSubItem bar = ActionsRenderer.FindMenu(Global.MainForm.BarManager, ActionManager.GetSubMenu("Core", "SqlTuning"));
		// With no category and no main-menu location, the item becomes a button on the bar itself.
		// Checked maps to Down.
		sink.OnAddAction("Explain", "Explain plan", true, false, null, null);
		sink.OnAddAction("Rewrite", "Rewrite", false, true, "Optimize", null);
		sink.OnAddAction("Index", "Indexes", false, true, "Optimize", null);
		// An item with a main-menu location does not land on the bar, which is why only 2 links
		// follow.
		sink.OnAddAction("Elsewhere", "Elsewhere", false, true, null, "File");

		Assert.Equal(2, bar.Links.Count);
		BarButtonItem explain = (BarButtonItem)bar.Links[0];
		Assert.Equal(new object[] { "Explain", "Explain plan", true, false }, new object[] { explain.Name, explain.Caption, explain.Down, explain.Enabled });
		BarSubItem optimize = (BarSubItem)bar.Links[1];
		Assert.Equal("Optimize", optimize.Caption);
		// Items sharing a category go into one sub-menu, in the order added.
		Assert.Equal(new[] { "Rewrite", "Index" }, optimize.Links.Select(item => item.Name));
		// Clicking a button passes its name to the lab's PerformAction.
		optimize.Links[1].PerformClick();
		Assert.Equal("Index", InProcTuningLabClass.Opened.LastAction);

		sink.OnClearActions();
		Assert.Empty(bar.Links);
		sink.OnAddAction("Rewrite", "Rewrite", false, true, "Optimize", null);
		BarSubItem newOptimize = (BarSubItem)Assert.Single(bar.Links);
		// After clearing, the same category builds a fresh sub-menu rather than reusing the old
		// one.
		Assert.NotSame(optimize, newOptimize);
		Assert.Equal("Rewrite", Assert.Single(newOptimize.Links).Name);
	}

	[Fact]
	public void OpenScriptOpensAnEditorHoldingTheScript()
	{
		IInProcTuningLabEvents sink = OpenLab();
		// An empty script opens no editor.
		sink.OnOpenScript("");
		Assert.Empty(Global.MainForm.Documents);
		sink.OnOpenScript("select 1");
		EditorForm editor = (EditorForm)Assert.Single(Global.MainForm.Documents);
		// The editor receives the script followed by a line break, and it is not run.
		Assert.Equal("select 1\r\n", editor.Sql);
		Assert.False(editor.ScriptExecuted);
	}

	[Fact]
	public void RunScriptOpensAndRunsAnEditorUnlessTheScriptIsANumber()
	{
		IInProcTuningLabEvents sink = OpenLab();
		// Surrounding spaces, a thousands separator and a decimal still count as a number, so no
		// editor opens.
		sink.OnRunScript(" 1,000.5 ");
		Assert.Empty(Global.MainForm.Documents);
		sink.OnRunScript("select 1");
		EditorForm editor = (EditorForm)Assert.Single(Global.MainForm.Documents);
		Assert.Equal("select 1\r\n", editor.Sql);
		// A non-numeric script is both placed in an editor and executed.
		Assert.True(editor.ScriptExecuted);
	}

	[Fact]
	public void ReturnSqlOpensASqlDocumentOnTheLabsConnection()
	{
		IInProcTuningLabEvents sink = OpenLab();
		sink.OnReturnSQL("select 2");
		SqlDocument document = (SqlDocument)Assert.Single(Global.MainForm.Documents);
		// The returned SQL goes to a new SQL document bound to the main form's connection.
		Assert.Same(Global.MainForm.Connection, document.Connection);
		Assert.Equal("select 2", document.Sql);
	}

	[Fact]
	public void CreateBaselineOpensATuningSessionUnderTheLabsParent()
	{
		Guid parent = Guid.NewGuid();
		IInProcTuningLabEvents sink = OpenLab(parent);
		sink.OnCreateBaseline("select 3", "dbo", "plan", "<ConnectionInfo/>");
		// The baseline session uses the parent Guid given to TuneSQL, the callback's connection
		// info, full lab true and SQLTuning.ProductID.
		Assert.Equal("SQL tuning session: parent " + parent + ", connection <ConnectionInfo/>, SQL select 3, plan plan, parsing user dbo, full lab True, product " + SQLTuning.ProductID, SQLTuning.Shown);
	}

	[Fact]
	public void ClosingTheCloseFormClosesTheFormItWasGiven()
	{
		Form lab = new Form();
		// The form is shown so that Close on it disposes it. IsDisposed then proves the close form
		// closed it.
		lab.Show();
		TuningLabCloseForm closeForm = new TuningLabCloseForm(lab);
		closeForm.Show();
		closeForm.Close();
		Assert.True(lab.IsDisposed);
	}
}
