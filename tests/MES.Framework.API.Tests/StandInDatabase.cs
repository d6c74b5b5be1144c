using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace MES.Framework.API.Tests;

/// <summary>A data folder of the tests' own for the execution stand-in, and the program started on it.</summary>
internal static class StandInDatabase
{
    /// <summary>Each procedure answers every call with the result sets given.</summary>
    public static string Folder(params (string Method, object[] Tables)[] procedures)
    {
        string folder = Directory.CreateTempSubdirectory("mes-data-").FullName;
        foreach (var (method, tables) in procedures)
        {
            File.WriteAllText(Path.Combine(folder, method + ".json"), JsonSerializer.Serialize(new[] { new { tables } }));
        }

        return folder;
    }

    public static WebApplicationFactory<Program> On(this WebApplicationFactory<Program> factory, string dataFolder, string? uploadsFolder = null)
    {
        return factory.WithWebHostBuilder(builder =>
        {
            builder.UseSetting("ExecutionService:DataFolder", dataFolder);
            if (uploadsFolder != null)
                builder.UseSetting("AppSettings:UploadsFolder", uploadsFolder);
        });
    }
}
