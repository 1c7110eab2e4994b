// The start: does the phone's part, creating the app and handing it to the stand-in's host loop.
using VoiceNotes;
using WindowsPhone;

namespace PhoneHost
{
    internal static class Program
    {
        private static void Main()
        {
            HostLoop.Run(new App());
        }
    }
}
