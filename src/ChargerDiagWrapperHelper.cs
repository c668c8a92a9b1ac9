/*
 * Adapts the charger diagnostic wrapper to the EmptyDiagWrapperHelper base by passing its results
 * through and deriving item ids from its configuration text; Run is not supported and returns
 * false.
 */
using Torritix.Common.DiagWrapper.Helper;
using Torritix.TechHub.Common.Utilities.DiagWrapper;
using Torritix.TechHub.Common.Utilities.Helpers;
using System.Text.RegularExpressions;

namespace Torritix.TechHub.Plugins
{
    class ChargerDiagWrapperHelper : EmptyDiagWrapperHelper
    {
        private readonly ChargerDiagnosticWrapper.DiagWrapper _wrapper;

        public ChargerDiagWrapperHelper()
        {
            _wrapper = new ChargerDiagnosticWrapper.DiagWrapper();
        }

        public override string GetResultsString()
        {
            return _wrapper.GetResults();
        }

        public override List<string> GetValidItemIds()
        {
            // Greedy matching takes the second-to-last comma field of each line, so "a,b,c,d"
            // yields "c"; lines with fewer than two commas produce no id.
            Regex configRegEx = new Regex(".*,(.*),.*");

            return configRegEx.Matches(_wrapper.GetConfiguration()).Select(m => m.Groups[1]?.Value).ToList();
        }

        #region Run
        public override bool Run(int testCase, string itemId, RunTestCallback RunTestcb)
        {
            // Not applicable to the Charger diagnostic wrapper
            return false;
        }
        #endregion

        public override List<DiagResultInfo> GetResultList()
        {
            // The five tuple items are passed to DiagResultInfo in their original order.
            return _wrapper.GetResultList().Select(info => new DiagResultInfo(info.Item1, info.Item2, info.Item3, info.Item4, info.Item5)).ToList();
        }
    }
}
