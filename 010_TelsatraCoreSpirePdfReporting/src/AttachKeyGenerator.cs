/*
 * Returns increasing eight-digit lowercase hex keys from a shared static counter, starting at
 * "00000001".
 */
namespace Telsatra.CoreSpirePdfReporting
{
    internal static class AttachKeyGenerator
    {
        static int _counter = 0;

        public static string NextKey()
        {
            _counter++;
            return _counter.ToString("x8");
        }
    }
}
