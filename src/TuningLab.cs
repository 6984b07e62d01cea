/*
 * Launches an in-process SQL tuning component for the current connection and routes its callbacks
 * back into the host UI. TuningLabManager.TuneSQL sends DB2 connections to an optimizer that runs
 * on its own thread. For other connection types it builds a TuningLab, whose constructor turns the
 * connection into XML; OpenTuningLab then creates the COM object, subscribes a TuningLabEventsSink
 * through its connection point, and opens it. The sink turns the component's events into submenu
 * items, editor windows or SQL documents, and sends menu clicks back to the component by action
 * name. TuningLabCloseForm closes a given form whenever it is itself closed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Data;
using System.Runtime.InteropServices;
using System.Collections;
using System.Xml;
using Quest.Toad.Trl;
using Quest.Toad.Client;
using Quest.Toad.Util;
using Quest.Toad.Interop.QPRB;



namespace Quest.Toad.ToadTuningLab
{
	public class TuningLabManager
	{
		/// <summary>
		/// The type check reads Global.MainForm.Connection, but the DB2 optimizer takes its options
		/// from Global.CurrentConnection. The DB2 branch returns as soon as the thread starts, so
		/// the optimizer opens without blocking the caller.
		/// </summary>
		public static void TuneSQL(Guid parentDocumentForm, string sqlText, string explainPlan, string parsingUser, bool fullTuningLab, int productID)
		{
			if (Global.MainForm.Connection.Type == "DB2")
			{
				Quest.Toad.SQLTuning.LTOptimizer optimizer = new Quest.Toad.SQLTuning.LTOptimizer();
				optimizer.ConnectionOptions = Global.CurrentConnection.ConnectOptions;
				optimizer.SqlText = sqlText;
				Thread DB2Thread = Quest.Toad.Plugin.Plugin.CreateThread(new ThreadStart(optimizer.OpenOptimizer));
				DB2Thread.Start();
				return;
			}

			TuningLab tuningLab = new TuningLab(parentDocumentForm, Global.MainForm.Connection, sqlText, explainPlan, parsingUser, fullTuningLab, productID);
			tuningLab.OpenTuningLab();
		}

		/// <summary>
		/// Both arguments are ignored; the full tuning lab opens with empty SQL, plan and parsing
		/// user and no parent form.
		/// </summary>
		public static void Start(object sender, ITrl[] trls)
		{
			TuneSQL(Guid.Empty, string.Empty, string.Empty, string.Empty, true, Quest.Toad.SQLTuning.SQLTuning.ProductID);
		}
	}

	/// <summary>
	/// Holds the launch parameters plus the COM object and connection point for one session.
	/// Exposes its connection through IHasConnection so the sink's OnReturnSQL can attach new SQL
	/// documents to it.
	/// </summary>
	public class TuningLab : Quest.Toad.Db.IHasConnection
	{
        private Guid parentDocumentForm;
		private Quest.Toad.Db.IConnection connection;
		/// <summary>
		/// Stays null for every connection type except SqlServer and SqlAzure, and that makes
		/// OpenTuningLab do nothing.
		/// </summary>
		private string connectionXML = "";
		private string sqlText = "";
		private string explainPlan = "";
		private string parsingUser = "";
		private bool fullTuningLab;
		private int productID;
		/// <summary>
		/// Remains -1 until Advise returns the subscription cookie for the sink.
		/// </summary>
		private int connectionPointCookie = -1;

		InProcTuningLabClass m_inProcTuningLab = null;
		System.Runtime.InteropServices.ComTypes.IConnectionPoint m_connectionPoint = null;




		public TuningLab(Guid parentDocumentForm, Quest.Toad.Db.IConnection connection, string sqlText, string explainPlan, string parsingUser, bool fullTuningLab, int productID)
		{
			this.connection = connection;
			this.parentDocumentForm = parentDocumentForm;
			this.sqlText = sqlText;
			this.explainPlan = explainPlan;
			this.parsingUser = parsingUser;
			// This must come after parsingUser is assigned, because the SQL Server builder reads
			// that field to choose the database context.
			this.connectionXML = BuildTuningLabConnectionXML(connection);
			this.fullTuningLab = fullTuningLab;
			this.productID = productID;
		}

		public Guid ParentFormGuid
		{
			get { return parentDocumentForm; }
			set { parentDocumentForm = value; }
		}

		/// <summary>
		/// Opens tuninglab.
		/// </summary>
		public void OpenTuningLab()
		{
			try
			{
				// A null or empty XML skips the whole launch silently, with no message to the
				// user.
				if (!string.IsNullOrEmpty(this.connectionXML))
				{
                    m_inProcTuningLab = new InProcTuningLabClass();
                    System.Runtime.InteropServices.ComTypes.IConnectionPointContainer cpc = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)this.m_inProcTuningLab;
                    TuningLabEventsSink tuningLabEventsSink = new TuningLabEventsSink(this, m_inProcTuningLab);

                    // The sink is advised before OpenTuningLab is called, so events raised while
                    // the component opens already reach it.
                    Guid IID_IInProcTuningLabEvents = typeof(IInProcTuningLabEvents).GUID;
                    cpc.FindConnectionPoint(ref IID_IInProcTuningLabEvents, out m_connectionPoint);
                    m_connectionPoint.Advise(tuningLabEventsSink, out this.connectionPointCookie);

                    m_inProcTuningLab.SupportedEvents = 27;
                    String strErrorDescription;
                    Object vSession;
                    int bSuccessCode;

                    // Create form for parent window handle
                    Form Parent = new Form();
                    Parent.Visible = false;
                    m_inProcTuningLab.IInProcTuningLab2_set_CallingProductId(productID);
                    m_inProcTuningLab.OpenTuningLab(sqlText, parsingUser, explainPlan, connectionXML, fullTuningLab,
                        Parent.Handle.ToInt32(), out bSuccessCode, out strErrorDescription, out vSession);
                }
			}
			catch (FileNotFoundException)
			{
				Quest.Toad.Gui.Confirmations.ConfirmationForm.Show(
                           Quest.Toad.Gui.Confirmations.ConfirmationButtons.Buttons,
                           Global.GetString(typeof(TuningLab), "Installation"),
                           Global.GetString(typeof(TuningLab), "Some SQL Tuning files are not available. Please install or reinstall SQL Tuning application."));
			}
			catch (COMException)
			{

                Quest.Toad.Gui.Confirmations.ConfirmationForm.Show(
                          Quest.Toad.Gui.Confirmations.ConfirmationButtons.Buttons,
                          Global.GetString(typeof(TuningLab), "Installation"),
                          Global.GetString(typeof(TuningLab), "Some SQL Tuning files are not available. Please install or reinstall SQL Tuning application."));
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive. Unknown types return null, and so do the MySQL,
		/// Oracle and DB2 builders, so only SqlServer and SqlAzure produce XML.
		/// </summary>
		private string BuildTuningLabConnectionXML(Quest.Toad.Db.IConnection connection)
		{
			switch (connection.Type)
			{
				case "SqlServer":
				case "SqlAzure":
					return BuildSqlServerConnectionXML(connection);
				case "MySQL":
					return BuildMySQLConnectionXML(connection);
				case "Oracle":
					return BuildOracleConnectionXML(connection);
				case "DB2":
					return BuildDB2ConnectionXML(connection);
				default:
					break;
			}
			return null;
		}

		private string BuildSqlServerConnectionXML(Quest.Toad.Db.IConnection connection)
		{
			Quest.Toad.Db.IConnectMediator connInfo = connection.ConnectOptions;
			string hostName = connInfo.HostName;
			string userName = connInfo.UserName;
			string password = connInfo.Password;
			string dbName = connInfo.Database;
			// A non-empty parsing user replaces the database name. For example, parsing user
			// "Sales" with database "master" gives DBContext "Sales". parsingUser must not be null
			// here, or Length throws.
			if (parsingUser.Length > 0)
			{
				dbName = parsingUser;
			}
			bool isWindowsAuth = connInfo.WindowsAuthentication;

			// Builds XML of the form
			// <ConnectionInfo><ConnectionType>1</ConnectionType><ConnectionName>host</ConnectionName><ConnectID>-1</ConnectID>…</ConnectionInfo>.
			// DBContext and the credential elements are optional, and InnerText escapes any markup
			// characters in the values.
			XmlDocument xmlDoc = new XmlDocument();
			XmlElement rootElement = xmlDoc.CreateElement("ConnectionInfo");
			xmlDoc.AppendChild(rootElement);
			XmlElement aNode = xmlDoc.CreateElement(@"ConnectionType");
			aNode.InnerText = "1";
			rootElement.AppendChild(aNode);

			aNode = xmlDoc.CreateElement(@"ConnectionName");
			aNode.InnerText = hostName;
			rootElement.AppendChild(aNode);

			aNode = xmlDoc.CreateElement(@"ConnectID");
			aNode.InnerText = "-1";
			rootElement.AppendChild(aNode);

			if (dbName != null && dbName.Length > 0)
			{
				aNode = xmlDoc.CreateElement(@"DBContext");
				aNode.InnerText = dbName;
				rootElement.AppendChild(aNode);
			}

			aNode = xmlDoc.CreateElement(@"WindowsAuthentication");
			// bool.ToString writes "True" or "False".
			aNode.InnerText = isWindowsAuth.ToString();
			rootElement.AppendChild(aNode);

			// Credentials are written only for SQL authentication; the stored password goes
			// through Encryption.Decrypt before it is written.
			if (!isWindowsAuth)
			{
				aNode = xmlDoc.CreateElement(@"UserName");
				aNode.InnerText = userName;
				rootElement.AppendChild(aNode);

				aNode = xmlDoc.CreateElement(@"Password");
				aNode.InnerText = Encryption.Decrypt(password);
				rootElement.AppendChild(aNode);
			}
			// InnerXml returns the element markup without an XML declaration.
			return xmlDoc.InnerXml;
		}
		/// <summary>
		/// Get MySQL connection. Currently not supported.
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
	private static string BuildMySQLConnectionXML(Quest.Toad.Db.IConnection connection)
		{
				 return null;
		}

		/// <summary>
		/// Get Oracle connection. Currently not supported.
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
	private static string BuildOracleConnectionXML(Quest.Toad.Db.IConnection connection)
		{
				 return null;
		}

		/// <summary>
		/// Get DB2 connection. Currently not supported.
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
	private static string BuildDB2ConnectionXML(Quest.Toad.Db.IConnection connection)
		{
				 return null;
		}
		#region IHasConnection Members

		public Quest.Toad.Db.IConnection Connection
		{
			get { return connection; }
		}

		#endregion
	}

	/// <summary>
	/// TuningLab events and callbacks.
	/// </summary>
	sealed class TuningLabEventsSink : IInProcTuningLabEvents
	{
		private TuningLab tuningLab;
		private InProcTuningLabClass inProcTuningLabClass;
		/// <summary>
		/// Maps each category name to its submenu, so repeated categories reuse one submenu;
		/// OnClearActions empties it together with the bar.
		/// </summary>
		private Hashtable categories = new Hashtable();

		public TuningLabEventsSink(TuningLab tuningLab, InProcTuningLabClass inProcTuningLabClass)
		{
			this.tuningLab = tuningLab;
			this.inProcTuningLabClass = inProcTuningLabClass;
		}

		/// <summary>
		/// Looks up the "Core"/"SqlTuning" submenu on every call. It returns null if that menu is
		/// not defined or not rendered, and then the menu events change nothing.
		/// </summary>
		static private DevExpress.XtraBars.BarSubItem GetTuningBar()
		{
			ActionManagement.ActionMenu actionMenu = ActionManagement.ActionManager.GetSubMenu("Core", "SqlTuning");
			if (actionMenu != null)
				return ActionManagement.ActionsRenderer.FindMenu(Global.MainForm.BarManager, actionMenu);
			return null;
		}

		/// <summary>
		/// Uses invariant culture with NumberStyles.Any, so "1,234.5" counts as a number. An empty
		/// string returns false without parsing; a null string throws.
		/// </summary>
		static private bool IsStringNumber(string aString)
		{
			double result = 0;
			return aString.Length > 0 && Double.TryParse(aString, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out result);
		}

		#region IInProcTuningLabEvents Members

		public void OnClearActions()
		{
			DevExpress.XtraBars.BarSubItem tuningBar = GetTuningBar();
			if (tuningBar != null)
			{
				tuningBar.ClearLinks();
				// The category map is cleared only when the bar exists, so it stays in step with
				// the bar's links.
				categories.Clear();
			}
		}

		public void OnAddAction(string ActionName, string Caption, bool Checked, bool Enabled, string Category, string MainMenuLocation)
		{
			DevExpress.XtraBars.BarSubItem tuningBar = GetTuningBar();
			// Actions that carry a MainMenuLocation are skipped entirely; only those with a null
			// location are added to the tuning submenu.
			if (tuningBar != null && MainMenuLocation == null)
			{
				DevExpress.XtraBars.BarSubItem categoryItem = tuningBar;
				if (Category != null)
				{
					if (categories.Contains(Category))
						categoryItem = (DevExpress.XtraBars.BarSubItem)categories[Category];
					else
					{
						categoryItem = new DevExpress.XtraBars.BarSubItem(tuningBar.Manager, Category);
						tuningBar.AddItem(categoryItem);
						categories.Add(Category, categoryItem);
					}
				}

				DevExpress.XtraBars.BarButtonItem tuningItem = new DevExpress.XtraBars.BarButtonItem(tuningBar.Manager, Caption);
				// The action name is kept in Name because item_ItemClick sends it back to the
				// component.
				tuningItem.Name = ActionName;
				tuningItem.Caption = Caption;
				tuningItem.Down = Checked;
				tuningItem.Enabled = Enabled;
				tuningItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(item_ItemClick);

				categoryItem.AddItem(tuningItem);
			}
		}

		public void OnDeploySolution(string aOriginalSQLText, string aOriginalParsingUser, string aOriginalExplainPlan, string aDeploySQLText, string aDeployParsingUser, string aDeployExplainPlan, string ConnectionInfo)
		{
			MessageBox.Show("This command has not been implemented at this time.");
		}

		public void OnOpenScript(string ScriptText)
		{
			// Empty text opens nothing; null text would throw on Length.
			if (ScriptText.Length > 0)
			{
				// Open new window
                Editor.EditorForm editorForm = new Editor.EditorForm();
                Global.MainForm.AddDocument(editorForm);

				// Paste the text into the form
                editorForm.ReceiveSql(ScriptText + "\r\n");
			}
		}

		public void OnCreateBaseline(string aSQLText, string aParsingUser, string aExplainPlan, string ConnectionInfo)
		{
			// Opens a new tuning session using the connection info string supplied by the
			// component, not this session's IConnection, under the same parent form GUID.
			Quest.Toad.SQLTuning.SQLTuning.Show(tuningLab.ParentFormGuid, ConnectionInfo, aSQLText, aExplainPlan, aParsingUser, true, Quest.Toad.SQLTuning.SQLTuning.ProductID);
		}

		public void OnAnalyzeObject(string CurrentOwner, string ObjectTypes, string ObjectList)
		{
			MessageBox.Show("This command has not been implemented at this time.");
		}

		public void OnReturnSQL(string SQLText)
		{
			// If no document can be created, the returned SQL is dropped.
			ISqlDocument sqlDocument = SqlDocument.NewSqlDocument();
			if (sqlDocument != null)
			{
				sqlDocument.SetConnection(tuningLab.Connection);
				sqlDocument.ReceiveSql(SQLText);
			}
		}

		public void OnRunScript(string ScriptText)
		{
			// Text that parses as a number, such as "42", is ignored before the length check, so
			// it opens no editor.
			if (IsStringNumber(ScriptText))
			{
				return;
			}

			if (ScriptText.Length > 0)
			{
				// Open new window
				Editor.EditorForm editorForm = new Editor.EditorForm();
				Global.MainForm.AddDocument(editorForm);

				// Paste the text into the form and execute it
                editorForm.ReceiveSql(ScriptText + "\r\n");
				// The script runs only after ReceiveSql has loaded it into the new editor.
				editorForm.ExecuteSqlScript();
			}
		}

		public void OnSpecialUse(string Text)
		{
			MessageBox.Show("This command has not been implemented at this time.");
		}

		#endregion

		private void item_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// e.Item.Name is the ActionName stored in OnAddAction.
			inProcTuningLabClass.PerformAction(e.Item.Name);
		}
	}

    /// <summary>
    /// A helper form that closes the form passed to its constructor whenever it closes itself.
    /// </summary>
    public class TuningLabCloseForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Form parentForm;

        private System.ComponentModel.IContainer components;

        public TuningLabCloseForm(System.Windows.Forms.Form tuningLabForm)
		{			
            parentForm = tuningLabForm;
            
            //
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}


        /// <summary>
        /// Runs for every close reason, user or shutdown, and never sets e.Cancel. The stored form
        /// is not null-checked.
        /// </summary>
        private void TuningLabCloseForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Close the parent form
            parentForm.Close();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only designer components are disposed here; the stored form is left for its own
			// owner to dispose.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // TuningLabCloseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 271);
            this.Name = "TuningLabCloseForm";
            this.Text = "TuningLabCloseForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TuningLabCloseForm_FormClosing);
            this.ResumeLayout(false);
		}
		#endregion
	}
}
