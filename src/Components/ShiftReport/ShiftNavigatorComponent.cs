/*
 * Draws a single centred header line for a shift PDF: the production date, Day or Night shift, the
 * crew, and the shift's start and end times converted from UTC to Eastern time.
 */
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Components.ShiftReport
{
    public class ShiftNavigatorComponent : IComponent
    {
        private readonly ShiftInfo _shiftInfo;

        private static readonly TimeZoneInfo EstTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

        public ShiftNavigatorComponent(ShiftInfo shiftInfo)
        {
            _shiftInfo = shiftInfo;
        }

        public void Compose(IContainer container)
        {
            var localStart = TimeZoneInfo.ConvertTimeFromUtc(_shiftInfo.CurrentStart, EstTimeZone);
            var localEnd = TimeZoneInfo.ConvertTimeFromUtc(_shiftInfo.CurrentEnd, EstTimeZone);
            // Any shift code starting with N, in either case, shows as Night. Every other code,
            // and a null one, shows as Day.
            string shiftDisplay = _shiftInfo.CurrentShift?.ToUpper().StartsWith("N") == true ? "Night" : "Day";

            container.Row(row =>
            {
                row.RelativeItem().AlignCenter().Text(text =>
                {
                    // The production date is printed as given, without the time zone conversion
                    // applied to the start and end times.
                    text.Span($"{_shiftInfo.CurrentProductionDate:dddd, MMMM d, yyyy}").FontSize(14);
                    text.Span("   |   ").FontSize(14);
                    text.Span(shiftDisplay + " Shift").Bold().FontSize(14);
                    text.Span("   |   ").FontSize(14);
                    text.Span("Crew " + _shiftInfo.CurrentCrew).FontSize(14);
                    text.Span("   |   ").FontSize(14);
                    text.Span($"{localStart:HH:mm} - {localEnd:HH:mm}").FontSize(14);
                });
            });
        }
    }
}
