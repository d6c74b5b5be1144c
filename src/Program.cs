/*
 * Configures and runs the web host: controllers, four report services created once per request
 * scope, and one shared execution service that reads from the folder named by
 * ExecutionService:DataFolder under the content root; then maps controller routes.
 */
using MES.Framework.API.Services;
using MESF.Core.API.Services;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddScoped<IShiftReportService, ShiftReportService>();
builder.Services.AddScoped<IM1ShiftReportService, M1ShiftReportService>();
builder.Services.AddScoped<IInspectionReportService, InspectionReportService>();
builder.Services.AddScoped<IInspectionDashboardService, InspectionDashboardService>();
// Stand-in for the MES database: stored procedures answered from the JSON files of this folder.
builder.Services.AddSingleton<IExecutionService>(new JsonFileExecutionService(
    Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["ExecutionService:DataFolder"]!)));

var app = builder.Build();

app.MapControllers();

app.Run();

public partial class Program { }
