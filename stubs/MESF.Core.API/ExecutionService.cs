// Stand-in for the MESF.Core.API execution service, which runs stored procedures on the MES
// database server. Here the database is a folder of JSON files, one per procedure, named after
// the method: a list of calls, { "parameters": { ... }, "tables": [ [ { row }, ... ], ... ] }.
// A request gets the tables of the first call whose listed parameters all equal its own.
using System.Globalization;
using System.Text.Json;
using MESF.Core.API.Models;

namespace MESF.Core.API.Services;

/// <summary>Runs a stored procedure and returns its result sets.</summary>
public interface IExecutionService
{
    ExecuteResponse ExecuteWithoutUser(ExecuteRequest request);
}

/// <summary>Answers each procedure from its JSON file in the data folder.</summary>
public class JsonFileExecutionService(string dataFolder) : IExecutionService
{
    public ExecuteResponse ExecuteWithoutUser(ExecuteRequest request)
    {
        string path = Path.Combine(dataFolder, request.Method + ".json");
        if (!File.Exists(path))
        {
            return new ExecuteResponse { ErrorMessage = $"Could not find stored procedure '{request.Method}'." };
        }

        using JsonDocument document = JsonDocument.Parse(File.ReadAllText(path));
        foreach (JsonElement call in document.RootElement.EnumerateArray())
        {
            if (call.TryGetProperty("parameters", out JsonElement expected) && !Matches(expected, request.Parameters))
            {
                continue;
            }

            return new ExecuteResponse
            {
                Tables = call.GetProperty("tables").EnumerateArray()
                    .Select(table => new ResultTable { Rows = table.EnumerateArray().Select(ReadRow).ToList() })
                    .ToList()
            };
        }

        // No call matches: the procedure selects nothing.
        return new ExecuteResponse { Tables = new List<ResultTable> { new() } };
    }

    private static bool Matches(JsonElement expected, List<Parameter> parameters)
    {
        foreach (JsonProperty property in expected.EnumerateObject())
        {
            object? value = parameters.FirstOrDefault(p => p.Name == property.Name)?.Value;
            string? actual = value switch
            {
                null or DBNull => null,
                DateTime date => date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                _ => Convert.ToString(value, CultureInfo.InvariantCulture)
            };
            string? wanted = property.Value.ValueKind switch
            {
                JsonValueKind.Null => null,
                JsonValueKind.String => property.Value.GetString(),
                JsonValueKind.True => bool.TrueString,
                JsonValueKind.False => bool.FalseString,
                _ => property.Value.GetRawText()
            };
            if (actual != wanted)
            {
                return false;
            }
        }

        return true;
    }

    private static Dictionary<string, object> ReadRow(JsonElement row)
    {
        return row.EnumerateObject().ToDictionary(column => column.Name, column => ReadValue(column.Value));
    }

    // Values come back as a data reader gives them.
    private static object ReadValue(JsonElement value)
    {
        return value.ValueKind switch
        {
            JsonValueKind.Null => DBNull.Value,
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.String => value.GetString()!,
            JsonValueKind.Number when value.TryGetInt32(out int whole) => whole,
            JsonValueKind.Number when value.TryGetInt64(out long large) => large,
            JsonValueKind.Number => value.GetDecimal(),
            _ => value.GetRawText()
        };
    }
}
