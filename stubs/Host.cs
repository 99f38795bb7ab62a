// Stand-in for the road-design CAD host: loads the subassembly DLL named by the first argument,
// creates the subassembly by reflection and calls it as the host does.
using System;
using System.Reflection;

namespace Host
{
    class Program
    {
        static void Main(string[] args)
        {
            Type subassemblyType = Assembly.LoadFrom(args[0]).GetType("Subassembly.Querungsbord_V2021", true);
            object subassembly = Activator.CreateInstance(subassemblyType);
            foreach (string call in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            {
                subassemblyType.GetMethod(call).Invoke(subassembly, null);
            }
        }
    }
}
