// Stand-in for the request and response models of the MESF.Core.API framework, which is not
// served here: only the members that MES.Framework.API reads and sets.
namespace MESF.Core.API.Models;

/// <summary>A call of a stored procedure by name, with its parameters.</summary>
public class ExecuteRequest
{
    public string Method { get; set; } = string.Empty;

    public List<Parameter> Parameters { get; set; } = new();
}

/// <summary>One named parameter of a stored procedure call.</summary>
public class Parameter
{
    public string Name { get; set; } = string.Empty;

    public object? Value { get; set; }
}

/// <summary>The result sets of a call, or the error it raised.</summary>
public class ExecuteResponse
{
    public string? ErrorMessage { get; set; }

    public List<ResultTable> Tables { get; set; } = new();
}

/// <summary>One result set: each row maps its column names to the values read.</summary>
public class ResultTable
{
    public List<Dictionary<string, object>> Rows { get; set; } = new();
}
