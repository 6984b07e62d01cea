// Does the host's part: a main form with a connection made from the arguments, then the host's
// tuning action. Arguments: type host database user password [sql [parsing-user]].
using System;
using Quest.Toad.Client;
using Quest.Toad.Db;
using Quest.Toad.ToadTuningLab;

static class Program
{
	static void Main(string[] args)
	{
		if (args.Length < 5)
		{
			Console.WriteLine("usage: Example.exe type host database user password [sql [parsing-user]]");
			return;
		}
		ConnectMediator options = new ConnectMediator { HostName = args[1], Database = args[2], UserName = args[3], Password = args[4], WindowsAuthentication = args[3].Length == 0 };
		Global.MainForm = new MainForm { Connection = new Connection { Type = args[0], ConnectOptions = options } };
		if (args.Length > 5)
			TuningLabManager.TuneSQL(Guid.NewGuid(), args[5], string.Empty, args.Length > 6 ? args[6] : string.Empty, false, Quest.Toad.SQLTuning.SQLTuning.ProductID);
		else
			TuningLabManager.Start(null, null);
	}
}
