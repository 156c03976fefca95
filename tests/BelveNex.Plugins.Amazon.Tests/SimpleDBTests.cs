/*
 * Runs AMSIMPLEDB steps against the emulator to check domains, attribute writes, reads and
 * conditional deletes, metadata, select queries with paging, and error messages. Step builds any
 * step element, and People seeds a domain with two items. Rows joins each row's cells with '=' so
 * that results compare as flat strings. Domains persist between runs, so several tests write data
 * in one run and read or fail against it in a later one. Each test uses its own domain names.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BelveNex.Plugins.Amazon.Tests
{
    [Collection("emulator")]
    public class SimpleDBTests
    {
        private readonly Emulator emulator;

        public SimpleDBTests(Emulator emulator)
        {
            this.emulator = emulator;
        }

        /// <summary>
        /// Each call is one separate run of the given steps under the AMSIMPLEDB tag.
        /// </summary>
        private TaskResult Run(string steps) => emulator.Run("AMSIMPLEDB", steps);

        /// <summary>
        /// With parts null the element closes itself; otherwise parts become its children. Example:
        /// Step("create_domain", "d") ends in DOMAINNAME='d' /&gt;, and settings fill the gap
        /// before the close.
        /// </summary>
        private static string Step(string activity, string domain, string settings = "", string parts = null) =>
            $"<AMSIMPLEDB ACTIVITY='{activity}' SESSION='s' DOMAINNAME='{domain}' {settings}" + (parts == null ? "/>" : $">{parts}</AMSIMPLEDB>");

        /// <summary>Creates the domain with items ann (city Oslo, age 31) and bob (city Rome).</summary>
        private static string People(string domain) => Step("create_domain", domain)
            + Step("put_attributes", domain, "ITEMNAME='ann'", "<ATTRIBUTE NAME='city' VALUE='Oslo'/><ATTRIBUTE NAME='age' VALUE='31'/>")
            + Step("put_attributes", domain, "ITEMNAME='bob'", "<ATTRIBUTE NAME='city' VALUE='Rome'/>");

        /// <summary>
        /// Always reads item ann into the 'ann' dataset; with ATTRIBUTES empty, all of ann's
        /// attributes come back, as the put test shows.
        /// </summary>
        private static string Get(string domain, string names = "") => Step("get_attributes", domain, $"ITEMNAME='ann' ATTRIBUTES='{names}' DATASET='ann'");

        private const string List = "<AMSIMPLEDB ACTIVITY='list_domains' SESSION='s' MAXNO='10' DATASET='domains'/>";

        /// <summary>
        /// QUERY is double-quoted so that select expressions can hold single-quoted values; 'next'
        /// receives the next token.
        /// </summary>
        private static string Query(string query) =>
            $"<AMSIMPLEDB ACTIVITY='query' SESSION='s' QUERY=\"{query}\" DATASET='rows' RESULTVARIABLE='next'/>";

        /// <summary>
        /// A row ['age', '31'] becomes 'age=31', and a query row becomes item=attribute=value, such
        /// as 'bob=city=Rome'.
        /// </summary>
        private static string[] Rows(TaskResult result, string dataset) =>
            result.Runner.Datasets[dataset].Rows.Select(r => string.Join("=", r)).ToArray();

        [Fact]
        public void CreateSessionIsUsedByLaterSteps()
        {
            Assert.Equal(0, Run(List).ExitCode);
        }

        [Fact]
        public void EndSessionForgetsTheConnection()
        {
            var result = Run("<AMSIMPLEDB ACTIVITY='end_session' SESSION='s'/>" + List);
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("no session named 's'", result.Output);
        }

        [Fact]
        public void CreateDomainMakesAnEmptyDomain()
        {
            var result = Run(Step("create_domain", "empty-domain") + Step("get_domain_meta_data", "empty-domain", "DATASET='meta'")).Succeeded();
            // A fresh domain reports 0 for each of its first six metadata values.
            Assert.Equal(new object[] { "0", "0", "0", "0", "0", "0" }, result.Runner.Datasets["meta"].Rows.Single().Take(6));
        }

        [Fact]
        public void PutAttributesAddsOrReplacesValues()
        {
            // REPLACE swaps Oslo for Bergen, while the age without REPLACE is added beside 31, so
            // age holds two values.
            var result = Run(People("put-domain")
                + Step("put_attributes", "put-domain", "ITEMNAME='ann'", "<ATTRIBUTE NAME='city' VALUE='Bergen' REPLACE='true'/><ATTRIBUTE NAME='age' VALUE='32'/>")
                + Get("put-domain")).Succeeded();
            Assert.Equal(new[] { "age=31", "age=32", "city=Bergen" }, Rows(result, "ann").OrderBy(r => r));
        }

        [Fact]
        public void GetAttributesReadsTheNamedOnes()
        {
            var result = Run(People("get-domain") + Get("get-domain", "age")).Succeeded();
            Assert.Equal(new[] { "age=31" }, Rows(result, "ann"));
        }

        [Fact]
        public void DeleteAttributesHonoursItsCondition()
        {
            string delete = "<ATTRIBUTE NAME='age'/>";
            // The condition city=Oslo holds, so age is removed and only city remains.
            var result = Run(People("delete-domain")
                + Step("delete_attributes", "delete-domain", "ITEMNAME='ann' ATTRIBUTENAME='city' ATTRIBUTEVALUE='Oslo' ISEXIST='true'", delete)
                + Get("delete-domain")).Succeeded();
            Assert.Equal(new[] { "city=Oslo" }, Rows(result, "ann"));

            // A second run on the same domain, with a condition that does not hold, fails with
            // E8003 and deletes nothing.
            var failed = Run(Step("delete_attributes", "delete-domain", "ITEMNAME='ann' ATTRIBUTENAME='city' ATTRIBUTEVALUE='x' ISEXIST='false'", delete));
            Assert.Equal(1, failed.ExitCode);
            Assert.Contains("[E8003]", failed.Output);
            Assert.Contains("Conditional check failed", failed.Output);
        }

        [Fact]
        public void GetDomainMetaDataCountsTheItems()
        {
            var result = Run(People("meta-domain") + Step("get_domain_meta_data", "meta-domain", "DATASET='meta'")).Succeeded();
            object[] row = result.Runner.Datasets["meta"].Rows.Single();
            // These six values depend only on People's two items, which hold three values in all,
            // so the domain must hold nothing else.
            Assert.Equal(new object[] { "2", "7", "3", "10", "2", "6" }, row.Take(6));
        }

        [Fact]
        public void QueryGivesMatchingItemsAndTheNextToken()
        {
            // Only bob is in Rome, and with no rows left the next token is empty.
            var result = Run(People("query-domain") + Query("select * from `query-domain` where city = 'Rome'")).Succeeded();
            Assert.Equal(new[] { "bob=city=Rome" }, Rows(result, "rows"));
            Assert.Equal("", result.Runner.Variables["next"]);

            // limit 1 returns ann first and leaves a non-empty token.
            var paged = Run(Query("select city from `query-domain` limit 1")).Succeeded();
            Assert.Equal(new[] { "ann=city=Oslo" }, Rows(paged, "rows"));
            Assert.False(string.IsNullOrEmpty(paged.Runner.Variables["next"]));

            // The first query sets next; the second matches nothing and resets next to empty, so
            // the variable always reflects the last query.
            var last = Run(Query("select city from `query-domain` limit 1") + Query("select * from `query-domain` where city = 'Paris'")).Succeeded();
            Assert.Empty(Rows(last, "rows"));
            Assert.Equal("", last.Runner.Variables["next"]);
        }

        [Fact]
        public void AnInvalidQueryNamesTheQuery()
        {
            // The malformed select fails with E8009 and quotes the expression.
            var result = Run(Query("select from nowhere"));
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("[E8009] The query expression 'select from nowhere' is not valid.", result.Output);
        }

        [Fact]
        public void DeleteDomainThenUsingItNamesTheDomain()
        {
            // Reading attributes from a deleted domain fails with E8008, which names the domain.
            var result = Run(Step("create_domain", "deleted-domain") + Step("delete_domain", "deleted-domain") + Get("deleted-domain"));
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("[E8008] The domain 'deleted-domain' does not exist.", result.Output);
        }

        [Fact]
        public void ListDomainsPagesByItsNextToken()
        {
            // Domains of other tests may be listed too, so the pages are compared with a full
            // unpaged listing, not with fixed names.
            Run(Step("create_domain", "page-one") + Step("create_domain", "page-two") + Step("create_domain", "page-three")).Succeeded();
            var all = Run("<AMSIMPLEDB ACTIVITY='list_domains' SESSION='s' DATASET='domains'/>").Succeeded();
            var paged = new List<string>();
            // An empty token asks for the first page.
            string token = "";
            do
            {
                // MAXNO 2 caps each page; each page must hold one or two names and hand back the
                // token for the next, which is empty once the list ends.
                var page = Run($"<AMSIMPLEDB ACTIVITY='list_domains' SESSION='s' MAXNO='2' NEXTTOKEN='{token}' DATASET='domains' RESULTVARIABLE='next'/>").Succeeded();
                Assert.InRange(Rows(page, "domains").Length, 1, 2);
                paged.AddRange(Rows(page, "domains"));
                token = page.Runner.Variables["next"];
            } while (token != "");
            // Concatenated pages must equal the full listing, in the same order.
            Assert.Equal(Rows(all, "domains"), paged);
            Assert.Contains("page-three", paged);
        }

        [Fact]
        public void AConditionalPutThatFailsStoresNothing()
        {
            // ann's city is Oslo, so the condition city=Rome fails.
            var result = Run(People("guarded-domain")
                + Step("put_attributes", "guarded-domain", "ITEMNAME='ann' ATTRIBUTENAME='city' ATTRIBUTEVALUE='Rome' ISEXIST='true'", "<ATTRIBUTE NAME='age' VALUE='99'/>"));
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("[E8003] The SimpleDB request failed: Conditional check failed.", result.Output);
            // A fresh read shows age still 31, so the failed put stored nothing.
            Assert.Equal(new[] { "age=31", "city=Oslo" }, Rows(Run(Get("guarded-domain")).Succeeded(), "ann").OrderBy(r => r));
        }

        [Fact]
        public void AnUnknownDomainIsNamedInTheQuerysMessage()
        {
            // A query on an unknown domain names it in the E8008 message.
            var result = Run(Query("select * from `no-such-domain`"));
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("[E8008] The domain 'no-such-domain' does not exist.", result.Output);
        }
    }
}
