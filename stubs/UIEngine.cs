// Stand-in for the host's UI engine, which renders the interactive test screens: this one shows the
// screen on the console and reads the user's answer from standard input.
namespace UIEngine
{
    /// <summary>
    /// A named parameter shown on a test screen.
    /// </summary>
    public class SubTestParam
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Interface to the UI engine that shows the interactive test screens.
    /// </summary>
    public class uiEngineServerInterfaces
    {
        /// <summary>
        /// Shows the screen for the device with its parameters and asks for the result.
        /// </summary>
        public Task InvokeUI(string idmName, int screen, string deviceId, List<SubTestParam> parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Console.WriteLine($"[{idmName} screen {screen}] device {deviceId}");
            parameters.ForEach(parameter => Console.WriteLine($"  {parameter.Name} = {parameter.Value}"));
            Console.WriteLine("Result (Pass or Fail)?");
            return Task.CompletedTask;
        }

        /// <summary>
        /// The answer on the screen: one line of standard input, empty while there is none yet.
        /// </summary>
        public Task<string> GetTestStatus()
        {
            return Task.FromResult(Console.ReadLine()?.Trim());
        }

        /// <summary>
        /// The console screen takes no error codes, so there are none.
        /// </summary>
        public Task<List<string>> GetTestErrorCodes()
        {
            return Task.FromResult(new List<string>());
        }
    }
}
