using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Subassembly
{
    /// <summary>
    /// Forwards four parameterless calls to a proxy object loaded from a DLL that is built from a
    /// text template when needed; every instance shares the same static proxy and method handles.
    /// </summary>
    class Querungsbord_V2021
    {
        /// <summary>
        /// Set only by InitializeMethods, so if loading fails it stays null.
        /// </summary>
        static object _subassemblyProxy = null;
        static MethodInfo _DrawMethod = null;
        static MethodInfo _GetLogicalNamesMethod = null;
        static MethodInfo _GetInputParametersMethod = null;
        static MethodInfo _GetOutputParametersMethod = null;
        /// <summary>
        /// Runs once before first use of the class and compiles the DLL when it is missing or when
        /// the template was written later than the DLL; if the DLL exists but the template does
        /// not, the existing DLL is loaded as is.
        /// </summary>
        static Querungsbord_V2021()
        {
            string currentpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dllFile = Path.Combine(currentpath, "74198a9f1dad4ad3bc28d3df7c9e18df_Proxy.dll");
            // The template is looked up beside the host executable, while the DLL lives beside
            // this assembly, so the two directories can differ.
            string processPath = Path.GetDirectoryName(Application.ExecutablePath);
            string templateFile = Path.Combine(processPath, "ProxyDllTemplate.tpl");
            bool needCompile = false;
            if (!File.Exists(dllFile))
            {
                needCompile = true;
            }
            else
            {
                if (File.Exists(templateFile))
                {
                    DateTime dllFileTime = File.GetLastWriteTime(dllFile);
                    DateTime templateFileTime = File.GetLastWriteTime(templateFile);
                    if (dllFileTime < templateFileTime)
                    {
                        needCompile = true;
                    }
                }
                //if dll exists, and template file doesn't exist, do initialize directly
            }
            if (needCompile)
            {
                // When neither the DLL nor the template exists, this throws, and the exception
                // surfaces as a TypeInitializationException on first use of the class.
                string templateCodes = File.ReadAllText(templateFile);
                // The placeholders are replaced literally, so the template must contain these
                // exact tokens.
                string sourceCodes = templateCodes.Replace("%SubassemblyClassName_Proxy%", "Querungsbord_V2021");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "74198a9f1dad4ad3bc28d3df7c9e18df");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.0.1361.0");
                string[] assembliesReferenced = new string[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
                if (File.Exists(dllFile))
                {
                    // Deleting before compiling means that after a failed compile no DLL remains,
                    // and the next load compiles again.
                    File.Delete(dllFile);
                }
                CompileCodes(sourceCodes, assembliesReferenced, dllFile);
            }
            //Initiate method pointer
            InitializeMethods(dllFile);
        }
        static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly proxyAssembly = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw if the type is absent; any failure here is
                // rethrown wrapped with the DLL path.
                Type proxyType = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Querungsbord_V2021", true);
                // GetMethod returns null for a missing name, which only fails later when Invoke is
                // called.
                _DrawMethod = proxyType.GetMethod("Draw");
                _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(proxyType);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Failed to load proxy from " + dllFile + "!", e);
            }
        }
        static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // Builds a class library with debug information at the given output path.
            CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            parameters.GenerateExecutable = false;
            using (var provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(parameters, sourceCodes);
                if (results.Errors.HasErrors)
                {
                    // The message lists every compiler error, one per line.
                    throw new ApplicationException("Failed to compile assembly from source!" + Environment.NewLine + string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>()));
                }
            }
        }
        /// <summary>
        /// Passes no arguments, so the proxy method must take none; any result is discarded and
        /// exceptions thrown by the proxy arrive wrapped in TargetInvocationException.
        /// </summary>
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
