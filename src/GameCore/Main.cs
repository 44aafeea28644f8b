/*
 * Finds already-loaded script assemblies by file name and drives their startup, and can also build
 * those assemblies from script folders at runtime. On Awake in play mode, each LibHandler in libs
 * looks up its assembly, then a type named EntryClass in every lib is called through four phases:
 * Main, BeforeLoad, Load, AfterLoad. Each phase runs for all libs before the next phase starts.
 * Any failure while invoking is logged, not thrown. The compile path expands .csscript files
 * through a template into temporary .cs files, compiles the folder with CodeDom into TempCompiled,
 * and then deletes the generated files.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Reflection;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
using Debug = UnityEngine.Debug;

namespace GameCore
{
    public class Main : MonoBehaviour
    {
        /// <summary>
        /// Passed as the only argument to each EntryClass.Main; when null, Main is invoked with no
        /// arguments, so a Main that takes one parameter then fails and the failure is logged.
        /// </summary>
        public string parameter;
        private static string mainLibPath;

        /// <summary>
        /// One script library: the source folder it builds from, the assembly name it is matched
        /// by, and the loaded or compiled assembly once found.
        /// </summary>
        public class LibHandler
        {
            public Assembly assembly;
            public string compiledPath;
            public string scriptFolderPath;
            /// <summary>
            /// The folder sits under Assets in "Libs~"; Unity does not import folders whose name
            /// ends in a tilde, so these sources are not compiled by the editor itself.
            /// </summary>
            public string scriptFolderFullPath { get { return Application.dataPath + "/Libs~/" + scriptFolderPath; } }
            public string assemblyName;
            /// <summary>
            /// Extra reference paths added after the loaded assemblies when compiling; Main.Load
            /// fills it with the compiled paths of the libs that precede this one.
            /// </summary>
            public string[] referencedAssemblies;
            public bool buildOnly;
            public bool needToCompile = true;
            bool isEditor = true;

            public LibHandler(string scriptFolderPath, string assemblyName)
            {
                this.scriptFolderPath = scriptFolderPath;
                this.assemblyName = assemblyName;
            }

            public void Load()
            {
                // Matches on the assembly's file name without its extension; stays null when no
                // loaded assembly matches, and Invoke then does nothing. Location is read instead of
                // CodeBase, which throws for dynamic assemblies on .NET; those have no file.
                this.assembly = System.AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => !x.IsDynamic && System.IO.Path.GetFileNameWithoutExtension(x.Location) == assemblyName);
            }

            /// <summary>
            /// Looks up the first type named exactly EntryClass in any namespace and its public
            /// method of that name. The target is null, so only a static method can run; an
            /// instance method, an overloaded name or an exception thrown inside the method all end
            /// in the catch below.
            /// </summary>
            public void Invoke(string methodName, object parameter = null)
            {
                try
                {
                    // A missing assembly, type or method makes the call do nothing, without any
                    // log.
                    var assemblyTypes = assembly != null ? assembly.GetTypes() : null;
                    var t = assemblyTypes != null ? assemblyTypes.FirstOrDefault(x => x.Name == "EntryClass") : null;
                    var mainMethod = t != null ? t.GetMethod(methodName) : null;
                    if (mainMethod != null)
                    {
                        mainMethod.Invoke(null, parameter == null ? null : new object[] { parameter });
                    }
                }
                catch (System.Exception exp)
                {
                    Debug.LogException(exp);
                }
            }

            /// <summary>
            /// Only template folders take part. For each .csscripttemplate found at any depth,
            /// every .csscript in that same folder becomes a .cs file beside it, but .csscript
            /// files in its subfolders do not.
            /// </summary>
            void Compile()
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                var fullFolder = scriptFolderFullPath;

                List<string> templates = new List<string>(System.IO.Directory.GetFiles(fullFolder, "*.csscripttemplate", System.IO.SearchOption.AllDirectories));
                List<string> temporaryFilePaths = new List<string>();
                foreach (var templatePath in templates)
                {
                    string templateFolder = System.IO.Path.GetDirectoryName(templatePath);
                    string templateContent = System.IO.File.ReadAllText(templatePath);
                    // The template is flattened to a single line before substitution, while the
                    // script text keeps its own line breaks.
                    templateContent = templateContent.Replace("\t", "").Replace("\n", "").Replace("\r", "");
                    foreach (var scriptsPath in System.IO.Directory.GetFiles(templateFolder, "*.csscript"))
                    {
                        string csScript = System.IO.File.ReadAllText(scriptsPath);
                        string csPath = System.IO.Path.ChangeExtension(scriptsPath, ".cs");
                        string csFileContent = templateContent;
                        // Text between the inclass tags is taken greedily, and [\d\D] also matches
                        // line breaks. Group 1 fills the template's <#inclass#> slot, and the
                        // script text goes into <#content#>.
                        var match = csScript.RegexMatch("<#inclass#>([\\d\\D]*)</#inclass#>");
                        string inclass = match.Groups[1].ToString();
                        csScript = match.Replace(csScript, "");
                        // For example, Player.csscript fills <#filename#> with "Player" and is
                        // written out as Player.cs.
                        csFileContent = csFileContent.Replace("<#filename#>", System.IO.Path.GetFileNameWithoutExtension(scriptsPath));
                        csFileContent = csFileContent.Replace("<#content#>", csScript + "\n");
                        csFileContent = csFileContent.Replace("<#inclass#>", inclass ?? "");
                        System.IO.File.WriteAllText(csPath, csFileContent);
                        temporaryFilePaths.Add(csPath);
                    }
                }

                // If compilation throws, the exception is logged and assembly keeps whatever value
                // it had before.
                try
                {
                    this.assembly = Compile(fullFolder, out compiledPath);
                }
                catch (System.Exception exp)
                {
                    Debug.LogException(exp);
                }

                // The generated .cs files are removed whether or not the build succeeded, because
                // the build exception is caught above.
                temporaryFilePaths.ForEach(x => System.IO.File.Delete(x));

                Debug.Log(assemblyName + " compile time:" + sw.Elapsed.TotalSeconds);
                // The relative output path under TempCompiled is prefixed with the parent of
                // Application.dataPath, giving the path that later libs receive as a reference.
                compiledPath = System.IO.Path.GetDirectoryName(Application.dataPath) + "/" + compiledPath;
            }

            public System.Reflection.Assembly Compile(string folderPath, out string outputFilePath)
            {
                CompilerParameters compilerParameters = new CompilerParameters();
                compilerParameters.GenerateExecutable = false;
                string compiledFolderName = "TempCompiled";
                if (!Directory.Exists(compiledFolderName))
                {
                    Directory.CreateDirectory(compiledFolderName);
                }

                // Each build gets a unique file name from the tick count, for example
                // GameCore_<ticks>.dll.
                if (isEditor)
                {
                    //编译器会校验如果文件名相同就直接跳过编译
                    outputFilePath = string.Format(compiledFolderName + "/{0}_{1}.dll", assemblyName, System.DateTime.Now.Ticks.ToString());
                }
                else
                {
                    outputFilePath = string.Format(compiledFolderName + "/{0}.dll", assemblyName);
                }

                compilerParameters.OutputAssembly = outputFilePath;
                compilerParameters.CompilerOptions = "/debug /nowarn:CS4014,CS1998,CS0219,CS0414,CS0169";
                if (isEditor)
                {
                    compilerParameters.CompilerOptions += " /define:UNITY_EDITOR ";
                }
                if (Debug.isDebugBuild)
                {
                    compilerParameters.CompilerOptions += " /define:DEBUG,TRACE";
                }
                // /recurse hands every .cs file under the folder, at any depth, to the compiler,
                // so the empty file array passed below still compiles the whole folder.
                compilerParameters.CompilerOptions += " /recurse:" + folderPath + "/*.cs";
                compilerParameters.IncludeDebugInformation = true;
                compilerParameters.WarningLevel = 4;
                // Every loaded assembly with a file is referenced, except earlier TempCompiled
                // outputs, Assembly-CSharp-Editor* and paths containing ".Editor.".
                foreach (var assem in System.AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!assem.IsDynamic)
                    {
                        bool isTempCompiled = assem.Location.Contains("TempCompiled");
                        bool isEditorAssembly = System.IO.Path.GetFileNameWithoutExtension(assem.Location).StartsWith("Assembly-CSharp-Editor");
                        if (!isTempCompiled && !isEditorAssembly && !assem.Location.Contains(".Editor."))
                            compilerParameters.ReferencedAssemblies.Add(assem.Location);
                    }
                }

                if (referencedAssemblies != null)
                {
                    referencedAssemblies.Foreach(x => compilerParameters.ReferencedAssemblies.Add(x));
                }


                var earlyCSharp = new CSharpCodeProvider(
                   new Dictionary<string, string> { { "CompilerVersion", "v4.6" } }
                    );
                CompilerResults result = earlyCSharp.CompileAssemblyFromFile(compilerParameters, System.Array.Empty<string>());

                // Each warning and error is logged with the Assets path trimmed off; none of them
                // throws here.
                var errors = result.Errors;
                for (int i = 0; i < errors.Count; i++)
                {
                    CompilerError err = errors[i];
                    string msg = err.ToString().Replace(Application.dataPath + "/", "");
                    if (err.IsWarning)
                    {
                        Debug.LogWarning(msg);
                    }
                    else
                    {
                        Debug.LogError(msg);
                    }
                }
                return result.CompiledAssembly;
            }
        }

        /// <summary>
        /// Order matters: each lib is given the compiled paths of the libs before it, and every
        /// phase runs in this order. mainLib is the first entry.
        /// </summary>
        public static LibHandler[] libs = new[]
        {
            new LibHandler("GameCore", "GameCore"),
        };
        public static LibHandler mainLib => libs[0];

        private void Awake()
        {
            CreateEmptySlnIfNotExists();
            Load();
        }

        void CreateEmptySlnIfNotExists()
        {

        }

        /// <summary>
        /// Does nothing outside play mode.
        /// </summary>
        public void Load()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            float startStamp = Time.realtimeSinceStartup;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<LibHandler> loadedLibs = new List<LibHandler>();
            foreach (var lib in libs)
            {
                // The first lib gets an empty array, and the second gets the first lib's
                // compiledPath.
                lib.referencedAssemblies = loadedLibs.Select(x => x.compiledPath).ToArray();
                lib.Load();
                loadedLibs.Add(lib);
            }

            foreach (var lib in libs)
            {
                lib.Invoke("Main", parameter);
            }


            // Every lib finishes Main before any BeforeLoad runs, so later phases can rely on all
            // Main calls having run.
            foreach (var lib in libs)
            {
                lib.Invoke("BeforeLoad");
            }
            foreach (var lib in libs)
            {
                lib.Invoke("Load");
            }
            foreach (var lib in libs)
            {
                lib.Invoke("AfterLoad");
            }

            Debug.Log("Load time:" + sw.Elapsed.TotalSeconds + ". Version:" + Application.version);
        }
    }
}
