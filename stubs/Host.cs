// Stand-in for the host program, the database IDE that loads the tuning lab plug-in: only the
// members that src/TuningLab.cs calls. It has no servers, no resources and no dialogs; what the
// plug-in asks of it is recorded, and printed where it would open a window.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;

namespace Quest.Toad.Trl
{
	public interface ITrl
	{
	}
}

namespace Quest.Toad.Db
{
	public interface IConnectMediator
	{
		string HostName { get; }
		string UserName { get; }
		string Password { get; }
		string Database { get; }
		bool WindowsAuthentication { get; }
	}

	/// <summary>
	/// Type is "SqlServer", "SqlAzure", "MySQL", "Oracle" or "DB2".
	/// </summary>
	public interface IConnection
	{
		string Type { get; }
		IConnectMediator ConnectOptions { get; }
	}

	public interface IHasConnection
	{
		IConnection Connection { get; }
	}

	public class ConnectMediator : IConnectMediator
	{
		public string HostName { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public string Database { get; set; }
		public bool WindowsAuthentication { get; set; }
	}

	public class Connection : IConnection
	{
		public string Type { get; set; }
		public IConnectMediator ConnectOptions { get; set; }
	}
}

namespace Quest.Toad.Client
{
	using Quest.Toad.Db;

	public class MainForm
	{
		public IConnection Connection { get; set; }
		public BarManager BarManager { get; } = new BarManager();
		public List<Form> Documents { get; } = new List<Form>();

		public MainForm()
		{
			// The host's actions menu "SqlTuning" of the category "Core".
			new BarSubItem(BarManager, "SQL Tuning").Name = "SqlTuning";
		}

		public void AddDocument(Form document)
		{
			Documents.Add(document);
		}
	}

	public static class Global
	{
		public static MainForm MainForm { get; set; }

		public static IConnection CurrentConnection
		{
			get { return MainForm.Connection; }
		}

		/// <summary>
		/// The host's resource lookup. The stand-in has no resources and returns the text given.
		/// </summary>
		public static string GetString(Type owner, string text)
		{
			return text;
		}
	}

	public interface ISqlDocument
	{
		void SetConnection(IConnection connection);
		void ReceiveSql(string sql);
	}

	public class SqlDocument : Quest.Toad.Editor.EditorForm, ISqlDocument
	{
		public IConnection Connection { get; private set; }

		/// <summary>
		/// Opens a new SQL document in the main form.
		/// </summary>
		public static ISqlDocument NewSqlDocument()
		{
			SqlDocument document = new SqlDocument();
			Global.MainForm.AddDocument(document);
			return document;
		}

		public void SetConnection(IConnection connection)
		{
			Connection = connection;
		}
	}
}

namespace Quest.Toad.Editor
{
	public class EditorForm : Form
	{
		public string Sql { get; private set; } = "";
		/// <summary>
		/// The host runs the script on the server; the stand-in has none and records the run.
		/// </summary>
		public bool ScriptExecuted { get; private set; }

		public void ReceiveSql(string sql)
		{
			Sql += sql;
		}

		public void ExecuteSqlScript()
		{
			ScriptExecuted = true;
		}
	}
}

namespace Quest.Toad.Util
{
	public static class Encryption
	{
		/// <summary>
		/// The stand-in host keeps passwords as typed, so there is nothing to decrypt.
		/// </summary>
		public static string Decrypt(string password)
		{
			return password;
		}
	}
}

namespace Quest.Toad.Gui.Confirmations
{
	public enum ConfirmationButtons
	{
		Buttons
	}

	public static class ConfirmationForm
	{
		public static string LastCaption { get; set; }
		public static string LastText { get; set; }

		/// <summary>
		/// Records and prints the confirmation instead of showing a modal dialog.
		/// </summary>
		public static void Show(ConfirmationButtons buttons, string caption, string text)
		{
			LastCaption = caption;
			LastText = text;
			Console.WriteLine("Confirmation: " + caption + ": " + text);
		}
	}
}

namespace Quest.Toad.ActionManagement
{
	public class ActionMenu
	{
		public string Category { get; private set; }
		public string Name { get; private set; }

		public ActionMenu(string category, string name)
		{
			Category = category;
			Name = name;
		}
	}

	public static class ActionManager
	{
		public static ActionMenu GetSubMenu(string category, string name)
		{
			return new ActionMenu(category, name);
		}
	}

	public static class ActionsRenderer
	{
		/// <summary>
		/// The sub-menu on the bar manager named as the action menu, or null.
		/// </summary>
		public static BarSubItem FindMenu(BarManager manager, ActionMenu menu)
		{
			return manager.Items.Find(item => item is BarSubItem && item.Name == menu.Name) as BarSubItem;
		}
	}
}

namespace Quest.Toad.SQLTuning
{
	using Quest.Toad.Db;

	public static class SQLTuning
	{
		public const int ProductID = 4;
		/// <summary>
		/// What the last tuning session was opened with.
		/// </summary>
		public static string Shown { get; private set; }

		public static void Show(Guid parent, string connectionInfo, string sql, string explainPlan, string parsingUser, bool fullTuningLab, int productID)
		{
			Shown = string.Format("SQL tuning session: parent {0}, connection {1}, SQL {2}, plan {3}, parsing user {4}, full lab {5}, product {6}",
				parent, connectionInfo, sql, explainPlan, parsingUser, fullTuningLab, productID);
			Console.WriteLine(Shown);
		}
	}

	public class LTOptimizer
	{
		/// <summary>
		/// What the last optimizer was opened with, and the thread it was opened on.
		/// </summary>
		public static string Opened { get; set; }
		public static Thread OpenedOn { get; private set; }

		public IConnectMediator ConnectionOptions { get; set; }
		public string SqlText { get; set; }

		public void OpenOptimizer()
		{
			OpenedOn = Thread.CurrentThread;
			Opened = string.Format("Optimizer: host {0}, database {1}, SQL {2}", ConnectionOptions.HostName, ConnectionOptions.Database, SqlText);
			Console.WriteLine(Opened);
		}
	}
}

namespace Quest.Toad.Plugin
{
	public static class Plugin
	{
		public static Thread CreateThread(ThreadStart start)
		{
			return new Thread(start);
		}
	}
}
