// Does the host's part for one SeldeRex adapter: creates it by class name with a connection string
// and an ActiveMeasurements table, initializes and starts it, hands it the measurements read from
// standard input, and prints what it publishes.
//
//   dotnet run --project example -- <AdapterClass> ["<connection string>"] [<metadata.csv>]
//
// Each input line is one batch of TAG=VALUE[:FLAGS] items timestamped now, or "wait MS".
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using GSF.TimeSeries;
using GSF.TimeSeries.Adapters;
using SeldeRex;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <AdapterClass> [\"<connection string>\"] [<metadata.csv>]");
    return 2;
}

Type adapterType = typeof(SCADACalcBase).Assembly.GetType($"SeldeRex.{args[0]}");

if (adapterType is null || adapterType.IsAbstract || !typeof(AdapterBase).IsAssignableFrom(adapterType))
{
    Console.Error.WriteLine($"No SeldeRex adapter is named \"{args[0]}\".");
    return 2;
}

AdapterBase adapter = (AdapterBase)Activator.CreateInstance(adapterType);
DataSet dataSource = new();
dataSource.Tables.Add(ReadActiveMeasurements(args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "ActiveMeasurements.csv")));

// As the host does, a singleton left without a connection string gets its template.
string connectionString = args.Length > 1 ? args[1] : adapter is ISCADACalc { IsSingleton: true } singleton ? singleton.SingletonConnectionStringTemplate : "";

adapter.Name = adapterType.Name;
adapter.DataSource = dataSource;
adapter.ConnectionString = connectionString;
adapter.StatusMessage += (_, message) => Console.Error.WriteLine(message);
adapter.ProcessException += (_, exception) => Console.Error.WriteLine($"[Exception] {exception.Message}");

if (adapter is FacileActionAdapterBase calculation)
    calculation.NewMeasurements += (_, measurements) => Print(measurements);

try
{
    adapter.Initialize();
}
catch (Exception ex)
{
    Console.Error.WriteLine($"Initialize failed: {ex.Message}");
    return 1;
}

adapter.Start();

string line;

while ((line = Console.ReadLine()) is not null)
{
    string[] items = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);

    if (items.Length == 0)
        continue;

    try
    {
        if (items[0] == "wait")
        {
            Thread.Sleep(int.Parse(items[1]));
            continue;
        }

        List<IMeasurement> batch = items.Select(ParseMeasurement).ToList();

        // As the host routes, the adapter is handed only the measurements among its inputs (all
        // when it has none), and nothing when none of them is.
        List<IMeasurement> routed = adapter.InputMeasurementKeys is { Length: > 0 } inputs ? batch.Where(measurement => inputs.Contains(measurement.Key)).ToList() : batch;

        if (routed.Count > 0)
        {
            if (adapter is FilterAdapterBase filter)
                filter.HandleNewMeasurements(routed);
            else
                ((FacileActionAdapterBase)adapter).QueueMeasurementsForProcessing(routed);
        }

        if (adapter is FilterAdapterBase)
            Print(batch);
    }
    catch (Exception ex)
    {
        Console.Error.WriteLine($"[Exception] {ex.Message}");
    }
}

Console.WriteLine(adapter.Status);
adapter.Stop();
adapter.Dispose();

return 0;

// Reads a CSV whose first line names the columns into an ActiveMeasurements table of text columns.
static DataTable ReadActiveMeasurements(string fileName)
{
    DataTable table = new("ActiveMeasurements");
    string[] lines = File.ReadAllLines(fileName);

    foreach (string column in lines[0].Split(','))
        table.Columns.Add(column.Trim());

    foreach (string row in lines.Skip(1).Where(row => row.Trim().Length > 0))
        table.Rows.Add(row.Split(',').Select(field => field.Trim()).ToArray<object>());

    return table;
}

// Parses TAG=VALUE[:FLAGS], where FLAGS are MeasurementStateFlags names joined by commas.
IMeasurement ParseMeasurement(string item)
{
    string[] parts = item.Split('=', 2);
    string[] valueAndFlags = parts[1].Split(':', 2);
    MeasurementKey key = AdapterBase.ParseInputMeasurementKeys(dataSource, false, parts[0])[0];

    if (ReferenceEquals(key, MeasurementKey.Undefined))
        throw new ArgumentException($"No point tag \"{parts[0]}\" is in the metadata.");

    return new Measurement
    {
        Key = key,
        Value = double.Parse(valueAndFlags[0], CultureInfo.InvariantCulture),
        Timestamp = DateTime.UtcNow,
        StateFlags = valueAndFlags.Length > 1 ? Enum.Parse<MeasurementStateFlags>(valueAndFlags[1], true) : MeasurementStateFlags.Normal
    };
}

static void Print(IEnumerable<IMeasurement> measurements)
{
    foreach (IMeasurement measurement in measurements)
        Console.WriteLine($"{measurement.Key.Metadata.TagName} = {measurement.AdjustedValue.ToString(CultureInfo.InvariantCulture)} [{measurement.StateFlags}]");
}
