/*
 * Holds one attachment: a stream with real and display file names, a key taken from
 * AttachKeyGenerator at construction, and an Attached flag that starts false.
 */
namespace Telsatra.CoreSpirePdfReporting
{
    using Telsatra.CoreReporting.Interfaces;

    internal class SpireAttach
    {
        public SpireAttach()
        {
            Key = AttachKeyGenerator.NextKey();
            Attached = false;
        }

        public string Key { get; }

        public string RealFileName { get; set; }
        public string DisplayFileName { get; set; }
        public System.IO.Stream Stream { get; set; }
        public bool Attached { get; set; }
    }
}
