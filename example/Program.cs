// Plays the analyzer host: Example <IDC db> <RALMETEC db> <output folder> [system GUID]
using System.Collections.Generic;
using System.IO;
using AnalyzerTask;
using Intel.SUR.Common;

AnalyzerTaskExecutionOptions options = new AnalyzerTaskExecutionOptions
{
    IdcDatabaseFilename = args[0],
    RalmetecDatabaseFilename = args[1],
    CollectorDataLocation = Directory.CreateDirectory(args[2]).FullName,
    SystemGuid = args.Length > 3 ? args[3] : "00000000-0000-0000-0000-000000000000",
    Logger = new SvcLogger()
};
new FPSAnalyzerTask.FPSAnalyzerTask(new List<string>()).Execute(options);
