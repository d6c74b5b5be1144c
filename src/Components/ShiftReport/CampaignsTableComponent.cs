/*
 * Renders the shift report's heats table as a QuestPDF component, or a "No heats for this shift"
 * note when the list is empty. The constructor stores the rows and the set of hidden column keys,
 * substituting empty collections for null. Compose then builds the column layout, the header band
 * and one row of cells per heat. All three stages query IsVisible with the same keys in the same
 * order. The table places cells strictly in sequence, so each row's cell count must match the
 * defined columns. Drawing the coloured heat dot relies on GanttChartComponent.GetColors.
 */
using MES.Framework.API.Models.ShiftReport;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;

namespace MES.Framework.API.Components.ShiftReport
{
	/// <summary>
	/// Heats table component used by the heats section. Renders a header band, bordered rows,
	/// a colored dot for each heat, and conditional columns
	/// (Rejects, Cobbles, Chg Yield Loss, Rld Yield Loss) based on the section's column picker.
	/// </summary>
	public class CampaignsTableComponent : IComponent
	{
		private readonly List<CampaignRow> _campaigns;
		/// <summary>
		/// Holds the column picker's keys. The yield-loss keys are the full names "Charged Yield
		/// Loss" and "Rolled Yield Loss", not the shortened header labels.
		/// </summary>
		private readonly HashSet<string> _hiddenColumns;

		public CampaignsTableComponent(List<CampaignRow> campaigns, HashSet<string>? hiddenColumns = null)
		{
			_campaigns = campaigns ?? new List<CampaignRow>();
			_hiddenColumns = hiddenColumns ?? new HashSet<string>();
		}

		private bool IsVisible(string column) => !_hiddenColumns.Contains(column);

		/// <summary>
		/// Converts seconds to hours. A null value gives an empty cell, so a missing duration is
		/// not shown as 0. For example, 5400 seconds becomes 1.5, which is passed on for two
		/// decimal places.
		/// </summary>
		private static string FormatHours(int? clippedSecs)
		{
			if (!clippedSecs.HasValue)
			{
				return "";
			}

			return ShiftReportNumberFormatter.Fixed(clippedSecs.Value / 3600.0, 2);
		}

		public void Compose(IContainer container)
		{
			// With 1 to 8 heats, ShowEntire keeps the whole block (title plus table) on a single
			// page. Larger tables are left free to break across pages.
			var tableContainer = (_campaigns.Any() && _campaigns.Count <= 8) ? container.ShowEntire() : container;

			tableContainer.Column(column =>
			{
				// An empty list gets the title and a note but no table, so no header is drawn
				// without rows.
				if (!_campaigns.Any())
				{
					column.Item().Text("Heats").FontSize(14).Bold();
					column.Item().Height(8);
					column.Item().Text("No heats for this shift").FontSize(10).Italic();
					return;
				}

				column.Item().Text("Heats").FontSize(14).Bold();
				column.Item().Height(6);

				column.Item().Table(table =>
				{
					// There are seven fixed columns plus up to four optional ones. Removing a
					// definition here without removing the matching header and row cells would
					// shift every later cell into the wrong column.
					table.ColumnsDefinition(columns =>
					{
						columns.RelativeColumn(1.2f); // Heat
						columns.RelativeColumn(1);     // Tons Charged
						columns.RelativeColumn(1);     // Billet Qty
						columns.RelativeColumn(1);     // Tons Rolled
						columns.RelativeColumn(1);     // Billet Qty Rolled
						columns.RelativeColumn(0.8f);  // TPH
						columns.RelativeColumn(1);     // Hrs Rolled

						if (IsVisible("Rejects"))
						{
							columns.RelativeColumn(0.8f); // Rejects
						}

						if (IsVisible("Cobbles"))
						{
							columns.RelativeColumn(0.8f); // Cobbles
						}

						if (IsVisible("Charged Yield Loss"))
						{
							columns.RelativeColumn(1); // Chg Yield Loss
						}

						if (IsVisible("Rolled Yield Loss"))
						{
							columns.RelativeColumn(1); // Rld Yield Loss
						}
					});

					// Each header cell is added under the same IsVisible test as its column
					// definition, keeping the header aligned with the columns.
					table.Header(header =>
					{
						header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Heat").FontSize(8).Bold();
						header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Tons Charged").FontSize(8).Bold();
						header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Billet Qty").FontSize(8).Bold();
						header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Tons Rolled").FontSize(8).Bold();
						header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Billet Qty Rolled").FontSize(8).Bold();
						header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("TPH").FontSize(8).Bold();
						header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Hrs Rolled").FontSize(8).Bold();

						if (IsVisible("Rejects"))
						{
							header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Rejects").FontSize(8).Bold();
						}

						if (IsVisible("Cobbles"))
						{
							header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Cobbles").FontSize(8).Bold();
						}

						if (IsVisible("Charged Yield Loss"))
						{
							header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Chg Yield Loss").FontSize(8).Bold();
						}

						if (IsVisible("Rolled Yield Loss"))
						{
							header.Cell().Background("#eeeeee").Padding(3).AlignCenter().Text("Rld Yield Loss").FontSize(8).Bold();
						}
					});

					// Every heat adds exactly one cell per defined column, in definition order, so
					// cells wrap onto the next row correctly.
					foreach (var campaign in _campaigns)
					{
						// Heat
						table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).Row(row =>
						{
							// A null HeatId falls back to the type's default value. A dot is still
							// drawn for such a row, using whatever colours GetColors returns for
							// that default.
							var colors = GanttChartComponent.GetColors(campaign.HeatId ?? default);
							// The dot sits on a 12-wide, 10-high canvas with a radius-4 circle
							// centred in it. The paint object is created and disposed on each
							// draw.
							row.ConstantItem(12).Height(10).Canvas(
							(canvas, space) =>
							{
								using (var paint = new SKPaint())
								{
									paint.Color = colors.border;
									paint.IsAntialias = true;
									paint.Style = SKPaintStyle.Fill;
									canvas.DrawCircle(space.Width / 2, space.Height / 2, 4, paint);
								}
							});
							// Adds a 3-point gap between the dot and the heat name.
							row.ConstantItem(3);
							row.RelativeItem().AlignMiddle().Text(campaign.HeatName ?? "-").FontSize(8);
						});

						// Tons Charged
						table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(ShiftReportNumberFormatter.Fixed(campaign.ChargedColdTons, 2)).FontSize(8);

						// Billet Qty
						table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(campaign.ChargedBillets?.ToString() ?? "").FontSize(8);

						// Tons Rolled
						table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(ShiftReportNumberFormatter.Fixed(campaign.RolledColdTons, 2)).FontSize(8);

						// Billet Qty Rolled
						table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(campaign.RolledBillets?.ToString() ?? "").FontSize(8);

						// TPH
						table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text((campaign.Duration ?? 0) > 0 ? ShiftReportNumberFormatter.Fixed(campaign.TonsPerHour, 2, "-") : "-").FontSize(8);

						// Hrs Rolled
						var hoursRolled = FormatHours(campaign.Duration);
						// Hours come from the same Duration that gates the TPH cell. A zero
						// duration therefore shows 0 hours but "-" for TPH.
						table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(hoursRolled).FontSize(8);

						// Rejects
						if (IsVisible("Rejects"))
						{
							// Null counts render as empty text rather than 0.
							table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(campaign.RejectedBillets?.ToString() ?? "").FontSize(8);
						}

						// Cobbles
						if (IsVisible("Cobbles"))
						{
							table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(campaign.Cobbles?.ToString() ?? "").FontSize(8);
						}

						// Yield Loss
						if (IsVisible("Charged Yield Loss"))
						{
							// Yield losses go through the percent formatter, with "-" as its
							// fallback text.
							table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(ShiftReportNumberFormatter.PercentFixed(campaign.ChargedYieldLoss, 2, "-")).FontSize(8);
						}

						if (IsVisible("Rolled Yield Loss"))
						{
							table.Cell().BorderBottom(1).BorderColor("#e0e0e0").Padding(3).AlignCenter().Text(ShiftReportNumberFormatter.PercentFixed(campaign.RolledYieldLoss, 2, "-")).FontSize(8);
						}
					}
				});
			});
		}
	}
}
