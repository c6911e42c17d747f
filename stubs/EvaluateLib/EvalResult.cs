// Stand-in for EvaluateLib.EvalResult: the result model the client fills from the server's Evaluate answer.
namespace EvaluateLib.EvalResult
{
    public class ClientEvalResult
    {
        public EvaluatingResult EvalJsonModel { get; set; }
    }

    public class EvaluatingResult
    {
    }
}
