/*
 * Requests the SUMMARY report with a checksum and leaves acceptance of the reply entirely to
 * Summary.TryParse.
 */
using Dranetra.Data;
using Dordetec.Functional;
using static Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries.Query;

namespace Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries
{
    public class SummaryQuery : Query<Summary>
    {
        public SummaryQuery() : base(true)
        {
        }

        protected override string Message => "SUMMARY";

        protected override Option<Summary> TryParseResponse(string input) => Summary.TryParse(input);
    }
}
