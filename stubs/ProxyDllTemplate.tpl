// Stand-in for the CAD host's proxy template: the subassembly compiles it into its proxy DLL.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        static void Report(string call)
        {
            Console.WriteLine("%SubassemblyClassName_Proxy%." + call + " %XamlFileName_Proxy% %Version_Proxy%");
        }
        public void Draw()
        {
            Report("Draw");
        }
        public void GetLogicalNames()
        {
            Report("GetLogicalNames");
        }
        public void GetInputParameters()
        {
            Report("GetInputParameters");
        }
        public void GetOutputParameters()
        {
            Report("GetOutputParameters");
        }
    }
}
