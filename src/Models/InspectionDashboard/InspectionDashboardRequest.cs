/*
 * Carries the dashboard filters, and every field is optional. IsEvent is derived and is true
 * exactly when EventId is set.
 */
using System;

namespace MES.Framework.API.Models.InspectionDashboard;

public class InspectionDashboardRequest
{
    public DateTimeOffset? StartDate { get; set; }
    public DateTimeOffset? EndDate { get; set; }
    public int? EventId { get; set; }
    public string? PeriodLabel { get; set; }
    public bool IsEvent => EventId.HasValue;
}
