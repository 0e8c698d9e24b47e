using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic.Devices;

namespace SupportSyreRa_fr.My;

// What Visual Basic's own My namespace gives a console program, made from the Visual Basic runtime.
internal static class MyProject
    {
        public static readonly Computer Computer = new Computer();
        public static readonly ConsoleApplicationBase Application = new ConsoleApplicationBase();
    }
