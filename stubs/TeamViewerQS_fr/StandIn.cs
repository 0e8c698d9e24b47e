// A plain stand-in for TeamViewer QuickSupport, which can't be had here: it only says that it started.
using System;

namespace TeamViewerQS_fr;

internal static class StandIn
    {
        public static void Main()
        {
            Console.WriteLine("TeamViewer QuickSupport stand-in started");
        }
    }
