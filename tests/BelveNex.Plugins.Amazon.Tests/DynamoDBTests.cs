/*
 * Runs DynamoDB steps end to end through the task runner against a shared emulator, then checks
 * the exit code, the printed output and the datasets the steps leave behind. Each test builds a
 * task as a string of AMDYNAMODB elements with the helpers below, all on session 's', passes it to
 * the emulator's Run and reads the datasets from the result's runner. AMVARIABLE elements set
 * variables that later steps' settings expand, so several tests can check that names and values
 * reach the service only after expansion.
 */
using System.Linq;
using BelveNex.Plugins.Types;
using Xunit;

namespace BelveNex.Plugins.Amazon.Tests
{
    /// <summary>
    /// xUnit gives every class in the emulator collection the same fixture and runs those classes
    /// one after another, so each test here uses a table name of its own.
    /// </summary>
    [Collection("emulator")]
    public class DynamoDBTests
    {
        private readonly Emulator emulator;

        public DynamoDBTests(Emulator emulator)
        {
            this.emulator = emulator;
        }

        private TaskResult Run(string steps) => emulator.Run("AMDYNAMODB", steps);

        /// <summary>
        /// Settings are pasted into the element as written, so each must be a whole attribute such
        /// as NAME='x'; an empty string leaves only the activity and the session.
        /// </summary>
        private static string Step(string activity, string settings) => $"<AMDYNAMODB ACTIVITY='{activity}' SESSION='s' {settings}/>";

        /// <summary>
        /// The hash key is always named id; an empty range gives a table with a hash key only,
        /// which DescribeTableWithAHashKeyOnly confirms by finding a null RangeKey.
        /// </summary>
        private static string Table(string name, string range = "", string hashType = "String") =>
            Step("create_table", $"NAME='{name}' HASH='id' HASHTYPE='{hashType}' RANGE='{range}' RANGETYPE='Number' READ='5' WRITE='5'");

        /// <summary>
        /// Each pair is split at '=' into an ATTRIBUTE child, so Item("t", "id=a", "n=1") gives two
        /// children, NAME='id' VALUE='a' and NAME='n' VALUE='1', which the runner adds to the
        /// binder's attribute list.
        /// </summary>
        private static string Item(string table, params string[] pairs) =>
            $"<AMDYNAMODB ACTIVITY='create_item' SESSION='s' TABLE='{table}'>"
            + string.Concat(pairs.Select(p => $"<ATTRIBUTE NAME='{p.Split('=')[0]}' VALUE='{p.Split('=')[1]}'/>")) + "</AMDYNAMODB>";

        private static string Describe(string name) => Step("describe_table", $"NAME='{name}' RESULTDATASET='table'");

        /// <summary>
        /// Cells are cast to string, so this suits only columns whose cells hold text.
        /// </summary>
        private static string[] Column(DataSet data, string column) =>
            data.Rows.Select(r => (string)r[System.Array.IndexOf(data.Columns, column)]).ToArray();

        /// <summary>
        /// Single throws unless the dataset has exactly one row, and the cell comes back untyped,
        /// so callers can check its type too, as 5L does for ReadCapacity.
        /// </summary>
        private static object Cell(TaskResult result, string dataset, string column) =>
            result.Runner.Datasets[dataset].Rows.Single()[System.Array.IndexOf(result.Runner.Datasets[dataset].Columns, column)];

        [Fact]
        public void CreateSessionIsUsedByLaterSteps()
        {
            Assert.Equal(0, Run(Step("list_tables", "RESULTDATASET='tables'")).ExitCode);
        }

        [Fact]
        public void EndSessionForgetsTheConnection()
        {
            // end_session drops 's', so the next step fails, the runner prints the session
            // lookup's message and the task ends with 1.
            var result = Run(Step("end_session", "") + Step("list_tables", "RESULTDATASET='tables'"));
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("no session named 's'", result.Output);
        }

        [Fact]
        public void DescribeTableWithAHashKeyOnly()
        {
            // The variable is set before the table steps, so %name% in both NAME settings expands
            // to hash-table.
            var result = Run("<AMVARIABLE NAME='name' VALUE='hash-table'/>" + Table("%name%") + Describe("%name%")).Succeeded();
            Assert.Equal("hash-table", Cell(result, "table", "TableName"));
            Assert.Equal("id", Cell(result, "table", "HashKey"));
            Assert.Null(Cell(result, "table", "RangeKey"));
            Assert.Equal(5L, Cell(result, "table", "ReadCapacity"));
        }

        [Fact]
        public void CreateTableWithARangeKey()
        {
            var result = Run(Table("range-table", "n") + Describe("range-table")).Succeeded();
            Assert.Equal("n", Cell(result, "table", "RangeKey"));
        }

        [Fact]
        public void ListTablesNamesEachTable()
        {
            // The list is checked only for this table's name, so other tables in the emulator do
            // not affect the result.
            var result = Run(Table("listed-table") + Step("list_tables", "RESULTDATASET='tables'")).Succeeded();
            Assert.Contains("listed-table", Column(result.Runner.Datasets["tables"], "TableName"));
        }

        [Fact]
        public void UpdateTableSendsTheExpandedName()
        {
            var result = Run("<AMVARIABLE NAME='name' VALUE='updated-table'/>" + Table("updated-table")
                + Step("update_table", "NAME='%name%' READ='7' WRITE='8'") + Describe("updated-table")).Succeeded();
            Assert.Equal(7L, Cell(result, "table", "ReadCapacity"));
            Assert.Equal(8L, Cell(result, "table", "WriteCapacity"));
        }

        [Fact]
        public void DeleteTableSendsTheExpandedName()
        {
            var result = Run("<AMVARIABLE NAME='name' VALUE='deleted-table'/>" + Table("deleted-table")
                + Step("delete_table", "NAME='%name%'") + Step("list_tables", "RESULTDATASET='tables'")).Succeeded();
            Assert.DoesNotContain("deleted-table", Column(result.Runner.Datasets["tables"], "TableName"));
        }

        [Fact]
        public void CreateItemWithANumericKeyExpandsNamesAndValues()
        {
            var result = Run("<AMVARIABLE NAME='c' VALUE='red'/>" + Table("number-table", "", "Number") + Item("number-table", "id=7", "colour=%c%")
                + Step("get_item", "TABLE='number-table' HASH='7' HASHTYPE='Number' RESULTDATASET='item'")).Succeeded();
            // The numeric key and the expanded %c% both come back as text: 7 as "7" and %c% as
            // "red".
            Assert.Equal("7", Cell(result, "item", "id"));
            Assert.Equal("red", Cell(result, "item", "colour"));
        }

        [Fact]
        public void GetItemByHashAndRangeKey()
        {
            // Both items share hash a and differ only in n, so RANGE='2' alone picks the one whose
            // v is two.
            var result = Run(Table("get-table", "n") + Item("get-table", "id=a", "n=1", "v=one") + Item("get-table", "id=a", "n=2", "v=two")
                + Step("get_item", "TABLE='get-table' HASH='a' RANGE='2' RANGETYPE='Number' RESULTDATASET='item'")).Succeeded();
            Assert.Equal("two", Cell(result, "item", "v"));
        }

        [Fact]
        public void QueryWithARangeKeyCondition()
        {
            // Of the four items, (a,2) and (a,3) match hash a and n >= 2; (b,3) fails on the hash
            // and (a,1) on the range, and DynamoDB returns query results in ascending range order,
            // hence 2 then 3.
            var result = Run(Table("query-table", "n") + Item("query-table", "id=a", "n=1") + Item("query-table", "id=a", "n=2")
                + Item("query-table", "id=a", "n=3") + Item("query-table", "id=b", "n=3")
                + Step("query", "TABLE='query-table' HASH='a' RANGE='2' RANGETYPE='Number' OPERATOR='GE' RESULTDATASET='found'")).Succeeded();
            Assert.Equal(new[] { "2", "3" }, Column(result.Runner.Datasets["found"], "n"));
            Assert.Equal(new[] { "a", "a" }, Column(result.Runner.Datasets["found"], "id"));
        }

        [Fact]
        public void ScanGivesEveryItem()
        {
            var result = Run(Table("scan-table") + Item("scan-table", "id=a", "x=1") + Item("scan-table", "id=b", "y=2")
                + Step("scan", "TABLE='scan-table' RESULTDATASET='all'")).Succeeded();
            DataSet all = result.Runner.Datasets["all"];
            // Scan order isn't fixed, so the ids are sorted; the columns are the union of the
            // items' attribute names, id, x and y, even though no item has both x and y.
            Assert.Equal(new[] { "a", "b" }, Column(all, "id").OrderBy(v => v));
            Assert.Equal(new[] { "x", "y" }, all.Columns.Except(new[] { "id" }).OrderBy(c => c));
        }

        [Fact]
        public void DeleteItemRemovesIt()
        {
            var result = Run(Table("delete-item-table") + Item("delete-item-table", "id=a") + Item("delete-item-table", "id=b")
                + Step("delete_item", "TABLE='delete-item-table' HASH='a'") + Step("scan", "TABLE='delete-item-table' RESULTDATASET='left'")).Succeeded();
            // Only b is left after a is deleted by its hash key alone, since this table has no
            // range key.
            Assert.Equal(new[] { "b" }, Column(result.Runner.Datasets["left"], "id"));
        }

        [Fact]
        public void AnUnknownTableFailsWithItsCode()
        {
            var result = Run(Describe("no-such-table"));
            Assert.Equal(1, result.ExitCode);
            // The output must hold a line ending in the service's error code, and the runner's
            // failure line with the plug-in's code DynamoDBFailed in brackets and the service's
            // message.
            Assert.Contains("ResourceNotFoundException\n", result.Output);
            Assert.Contains("[DynamoDBFailed] The DynamoDB request failed: Requested resource not found", result.Output);
        }
    }
}
