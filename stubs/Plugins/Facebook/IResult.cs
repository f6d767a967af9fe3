// Stand-in for the Facebook SDK's request result (Facebook.Unity.IResult): the stand-in only ever hands out failures.

namespace Facebook.Unity
{
    public interface IResult
    {
        /// <summary>Why the request failed; the stand-in's results always carry one.</summary>
        string Error { get; }
    }
}
