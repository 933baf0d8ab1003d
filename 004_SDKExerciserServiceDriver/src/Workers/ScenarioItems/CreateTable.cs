/*
 * Table variant of the chart-creation item. It adds totals settings and a column order, defaulted
 * to a new TableTotals and an empty sequence, and reports its action as CreateTable.
 */
using System.Collections.Generic;
using System.Linq;
using SDKExerciserService.Driver.Common;
using Qlik.Sense.Client.Visualizations.Components;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("Create new table")]
    public class CreateTable: CreateChart
    {
        public TableTotals Totals { get; set; }

        public IEnumerable<int> ColumnOrder { get; set; }
        public CreateTable()
        {
            Totals = new TableTotals();
            ColumnOrder = Enumerable.Empty<int>();
        }

        public override string Action { get { return "CreateTable"; } }
    }
}
