/*
 * Requests the device's INFO report with a checksum appended, and hands the reply text to
 * InfoQueryResult.TryParse, which decides whether the reply is accepted.
 */
using Dordetec.Functional;
using static Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries.Query;


namespace Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries
{
    public class InfoQuery : Query<InfoQueryResult>
    {
        public InfoQuery() : base(true)
        {
        }

        protected override string Message => "INFO";

        protected override Option<InfoQueryResult> TryParseResponse(string input) => InfoQueryResult.TryParse(input);
    }
}
