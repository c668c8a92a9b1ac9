// Stand-in for the host SDK's diagnostic wrapper helper: the interface a plug-in's wrapper helper
// implements and an empty base to override.
namespace Torritix.Common.DiagWrapper.Helper
{
    /// <summary>
    /// Called by a wrapper while a test runs, with each result it produces.
    /// </summary>
    public delegate void RunTestCallback(DiagResultInfo result);

    /// <summary>
    /// Access to a device's diagnostic wrapper.
    /// </summary>
    public interface IDiagWrapperHelper
    {
        string GetResultsString();

        List<string> GetValidItemIds();

        bool Run(int testCase, string itemId, RunTestCallback RunTestcb);

        List<DiagResultInfo> GetResultList();
    }

    /// <summary>
    /// A wrapper helper with no device: no ids, no results, no test run.
    /// </summary>
    public class EmptyDiagWrapperHelper : IDiagWrapperHelper
    {
        public virtual string GetResultsString() => string.Empty;

        public virtual List<string> GetValidItemIds() => new List<string>();

        public virtual bool Run(int testCase, string itemId, RunTestCallback RunTestcb) => false;

        public virtual List<DiagResultInfo> GetResultList() => new List<DiagResultInfo>();
    }

    /// <summary>
    /// One result reported by a diagnostic wrapper.
    /// </summary>
    public class DiagResultInfo
    {
        public DiagResultInfo(string itemId, string testName, string result, string errorCode, string description)
        {
            ItemId = itemId;
            TestName = testName;
            Result = result;
            ErrorCode = errorCode;
            Description = description;
        }

        public string ItemId { get; }

        public string TestName { get; }

        public string Result { get; }

        public string ErrorCode { get; }

        public string Description { get; }
    }
}
