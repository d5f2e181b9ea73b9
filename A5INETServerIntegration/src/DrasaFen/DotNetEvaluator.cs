using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Text;


namespace DrasaFen
{
    /// <summary>
    /// Evaluator provider capable of evaluating expressions at runtime.
    /// </summary>
    public abstract class Evaluator
    {
        /// <summary>
        /// Compiled types shared by all evaluators, keyed by script, headers and references. Access
        /// is not locked, and entries are never removed, so each distinct script keeps its assembly
        /// loaded for the life of the process.
        /// </summary>
        protected static Dictionary<string, Type> m_Types = new Dictionary<string, Type>();
        /// <summary>
        /// Line counts of generated text placed before the user's headers and script. They are set
        /// by GenerateEventObjectScript and used to map compiler line numbers back to user lines.
        /// </summary>
        protected int m_HeaderPrefixLines = 0;
        protected int m_ScriptPrefixLines = 0;

        /// <summary>
        /// A function that will generate the template source using the specified parameters.
        /// </summary>
        /// <param name="Expression">The expression to evaluate.</param>
        /// <param name="Names">The names of the parameters to the generated function.</param>
        /// <param name="Parameters">The types of the parameters to the generated function.</param>
        /// <returns>The source of the generated function.</returns>
        protected abstract string GenerateEvalTemplate(string Expression, string[] Names, object[] Parameters);

        /// <summary>
        /// A function that will generate the template source using the specified parameters for the Execute action.
        /// </summary>
        /// <param name="Expression">The expression to evaluate.</param>
        /// <param name="Names">The names of the parameters to the generated function.</param>
        /// <param name="Parameters">The types of the parameters to the generated function.</param>
        /// <returns>The source of the generated function.</returns>
        protected abstract string GenerateExecuteTemplate(string Expression, string[] Names, object[] Parameters);

        /// <summary>
        /// A function that will generate the source of a class wrapping the user's script.
        /// </summary>
        /// <param name="Script">The script contens</param>
        /// <param name="Header">Header definitions</param>
        /// <param name="NameSpace">The namespace for the code</param>
        /// <param name="Class">The name of the class</param>
        /// <returns>The source of the generated code.</returns>
        protected abstract string GenerateEventObjectScript(string Script, string Header, string NameSpace, string Class);

        /// <summary>
        /// A function used to create a code provider.
        /// </summary>
        protected abstract CodeDomProvider Provider { get; }

        /// <summary>
        /// Compiles Script into a DLL. Any warning, not only an error, throws an exception listing
        /// every diagnostic, so scripts must compile cleanly at warning level 3.
        /// </summary>
        protected CompilerResults GenerateAssembly(string Script, string References)
        {
            // Obtain a code provider for this language.
            CodeDomProvider provider = Provider;

            // Specify compiler parameters.
            CompilerParameters parms = new CompilerParameters();
            parms.GenerateExecutable = false; // Class Library (DLL)


            parms.WarningLevel = 3;
            parms.TreatWarningsAsErrors = false;
        
            // Keep the generated files and debug information when hosted by the designer process
            string pPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            string pName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
            // When hosted by the "Evbero" process, compiler output is written to TEMP with debug
            // info and kept there. Otherwise the assembly is optimized and built in memory.
            if (String.Compare(pName, "Evbero", true) == 0)
            {
                parms.IncludeDebugInformation = true;
                parms.GenerateInMemory = false;
                parms.TempFiles = new TempFileCollection(System.Environment.GetEnvironmentVariable("TEMP"), true);
                parms.TempFiles.KeepFiles = true;

            }
            else
            {
                parms.CompilerOptions = "/optimize";
                parms.IncludeDebugInformation = false;
                parms.GenerateInMemory = true;
            }
            
            // References are separated by CRLF only. A list separated by a bare LF stays as one
            // entry.
            string[] refs = References.Split(new[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);

            // Add any other imported assemblies.
            parms.ReferencedAssemblies.Add("System.Core.dll");
            parms.ReferencedAssemblies.Add("Microsoft.CSharp.dll");
            parms.ReferencedAssemblies.Add("Microsoft.JScript.dll");            
            // A5DotNet.dll is loaded from the host executable's folder, so generated code can use
            // the reentry types.
            parms.ReferencedAssemblies.Add(Path.Combine(pPath, "A5DotNet.dll"));
            foreach (string item in refs)
            {                
                // The duplicate check runs on the untrimmed item while the trimmed item is added,
                // so entries differing only in whitespace can be added twice.
                if (!parms.ReferencedAssemblies.Contains(item))
                {
                    parms.ReferencedAssemblies.Add(item.Trim());
                }
            }

            // Compile the source file into an assembly.
            CompilerResults results = provider.CompileAssemblyFromSource(parms, Script);

            // Check for errors.
            if (results.Errors.HasErrors
            || results.Errors.HasWarnings)
            {
                StringBuilder errors = new StringBuilder();
                errors.AppendLine();

                for ( int counter = 0; counter < results.Errors.Count; counter++)
                {
                    int line = results.Errors[counter].Line;

                    string prefix = "";
                    // Lines at or past the script prefix are shifted to be relative to the user
                    // script. Lines in the header region are shifted and labelled "in headers".
                    // For example, with a script prefix of 8, compiler line 10 is reported as line
                    // 2.
                    if (line >= m_ScriptPrefixLines)
                    {
                        line -= m_ScriptPrefixLines;
                    }
                    else if (line >= m_HeaderPrefixLines)
                    {
                        line -= m_HeaderPrefixLines;
                        prefix = "in headers ";
                    }

                    string fmt = string.Format("{0} on line {1} at column {2} {3}: {4} : {5}"
                        , (results.Errors[counter].IsWarning) ? "Warning" : "Error"
                        , line
                        , results.Errors[counter].Column
                        , prefix
                        , results.Errors[counter].ErrorNumber
                        , results.Errors[counter].ErrorText
                        );                    

                    errors.AppendLine(fmt);
                }
                throw new Exception(errors.ToString());
            }

            return results;
        }

        /// <summary>
        /// Evaluates dynamic expressions at runtime with arbitrary type
        /// return values.
        /// </summary>
        /// <param name="Expression">A valid JavaScript expression.</param>
        /// <returns>The result of evaluating the expression.</returns>
        public object EvaluateExpression(string Expression, string[] Names, ref object[] UserParameters)
        {
            // get the generated file source
            string source = GenerateEvalTemplate(Expression, Names, UserParameters);

            // compile it
            CompilerResults cr = GenerateAssembly(source, "");

            // get a reference to the generated assembly
            Assembly assembly = cr.CompiledAssembly;

            // create a reference to the generated type within that assembly
            Type type = assembly.GetType("TestExpression.ExpressionScript");

            // create an instance of the type
            object instance = Activator.CreateInstance(type);

            // parameter modifier for the parameter set; ParameterModifier refuses a count of zero
            var parameterModifiers = UserParameters.Length > 0 ? new ParameterModifier(UserParameters.Length) : new ParameterModifier();
            // Marking each argument as by-ref lets InvokeMember copy changed values back into
            // UserParameters, which is why the array is passed by ref.
            for (int i = 0; i < UserParameters.Length; i++)
            {
                parameterModifiers[i] =true;
            }
            // InvoleMember takes an array of modifiers
            ParameterModifier[] allModifiers = new ParameterModifier[]{parameterModifiers};

            // so now we are ready to execute the expression with the user's variable values!
            var ret = type.InvokeMember("Eval",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.IgnoreCase,
                null, instance, UserParameters, allModifiers, null, null);
            return ret;
        }

        /// <summary>
        /// The language match ignores case. Only "JScript" and "CSharp" are accepted, and anything
        /// else throws.
        /// </summary>
        public static object CreateLanguageEventObject(string Language, string UserScript, string Headers, string References)
        {
            Evaluator eval = null;
            if (String.Compare(Language, "JScript", true) == 0)
            {
                eval = new JScriptEvaluator();
            }
            else if (String.Compare(Language, "CSharp", true) == 0)
            {
                eval = new CSharpEvaluator();
            }
            else
            {
                throw new Exception("The language specificied '" + Language + "' is not supported.");
            }
            return eval.CreateEventObject(UserScript, Headers, References);
        }

        /// <summary>
        /// Creates an instance of a class compiled from the user's script,
        /// reusing the compiled type when the same script was compiled before.
        /// </summary>
        /// <returns>An instance of the compiled class.</returns>
        public object CreateEventObject(string UserScript, string Headers, string References)
        {
            // The separator keeps a different split between script, headers and references from
            // producing the same key. For example, script "ab" with headers "c" differs from
            // script "a" with headers "bc".
            const string SEPARATOR = "A5|||A5|||A5";

            // create a reference to the generated type within that assembly
            Type type = null;

            // get unique type
            string key = UserScript + SEPARATOR + Headers + SEPARATOR + References;
            // A cache hit skips compilation, so identical inputs give new instances of one
            // compiled type.
            if (m_Types.ContainsKey(key))
            {
                // if the type already exists, just use it
                type = m_Types[key];
            }
            else
            {
                // create a unique instance of a class to avoid conflicts
                // between multiple instances
                string nameSpaceName = "_" + Guid.NewGuid().ToString().Replace("-","");
                string className = "_" + Guid.NewGuid().ToString().Replace("-","");

                // get the generated file source for a new type
                string script = GenerateEventObjectScript(UserScript, Headers, nameSpaceName, className);

                // compile it
                CompilerResults cr = GenerateAssembly(script, References);

                // get a reference to the generated assembly
                Assembly assembly = cr.CompiledAssembly;

                // This must match the namespace and class passed to GenerateEventObjectScript.
                type = assembly.GetType(nameSpaceName + "." + className);
                m_Types.Add(key, type);
            }

            // create an instance of the type
            object instance = Activator.CreateInstance(type);

            return instance;
        }

        /// <summary>
        /// Executes an expression at runtime with no return
        /// </summary>
        /// <param name="Expression">A valid JavaScript expression.</param>
        /// <returns>The result of evaluating the expression.</returns>
        public object ExecuteScript(string Expression, string[] Names, ref object[] UserParameters)
        {
            // get the generated file source
            string source = GenerateExecuteTemplate(Expression, Names, UserParameters);

            // compile it
            CompilerResults cr = GenerateAssembly(source, "");

            // get a reference to the generated assembly
            Assembly assembly = cr.CompiledAssembly;

            // create a reference to the generated type within that assembly
            Type type = assembly.GetType("TestExpression.ExpressionScript");

            // create an instance of the type
            object instance = Activator.CreateInstance(type);

            // parameter modifier for the parameter set; ParameterModifier refuses a count of zero
            var parameterModifiers = UserParameters.Length > 0 ? new ParameterModifier(UserParameters.Length) : new ParameterModifier();
            for (int i = 0; i < UserParameters.Length; i++)
            {
                parameterModifiers[i] = true;
            }
            // InvoleMember takes an array of modifiers
            ParameterModifier[] allModifiers = new ParameterModifier[] { parameterModifiers };

            // so now we are ready to execute the expression with the user's variable values!
            var ret = type.InvokeMember("Execute",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.IgnoreCase,
                null, instance, UserParameters, allModifiers, null, null);

            return ret;
        }

    }
    public class CSharpEvaluator : Evaluator
    {
        protected override CodeDomProvider Provider
        {
            get
            {
                return new Microsoft.CSharp.CSharpCodeProvider();
            }
        }
        /// <summary>
        /// Builds a by-ref parameter list from the runtime type names. For example, names {"a"}
        /// with a boxed int give "ref Int32 a". The Name property omits the namespace, so types
        /// outside the template's usings will not resolve.
        /// </summary>
        protected string GenerateUserParameters(string[] Names, object[] Parameters)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Names.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                sb.Append("ref ");
                sb.Append(Parameters[i].GetType().Name);
                sb.Append(" ");
                sb.Append(Names[i]);
            }
            return sb.ToString();  
        }
        protected override string GenerateEvalTemplate(string Expression, string[] Names, object[] Parameters)
        {
            string template = "using System;\r\n" +
                              "using A5DotNetReentry;\r\n" +
                              "namespace TestExpression {\r\n" +
                              "public class ExpressionScript\r\n" +
                              "\t{\r\n" +
                              "\tpublic double Eval(" + GenerateUserParameters(Names, Parameters) + ")\r\n" +
                              "\t\t{\r\n" +
                              "\t\treturn " + Expression + "; \r\n" +
                              "\t\t}\r\n" +
                              "\t}\r\n" +
                              "}";
            return template;
        }

        protected override string GenerateExecuteTemplate(string Expression, string[] Names, object[] Parameters)
        {
            string template = "using System;\r\n" +
                              "using A5DotNetReentry;\r\n" +
                              "namespace TestExpression {\r\n" +
                              "public class ExpressionScript\r\n" +
                              "\t{\r\n" +
                              "\tpublic void Execute(" + GenerateUserParameters(Names, Parameters) + ")\r\n" +
                              "\t\t{" +
                              Expression + 
                              "\r\n" +
                              "\t\treturn;\r\n" +
                              "\t\t}\r\n" +
                              "\t}\r\n" +
                              "}";

            return template;
        }
        protected override string GenerateEventObjectScript(string Script, string Headers, string NameSpace, string Class)
        {
            string template = "using System;\r\n" +
                              "using A5DotNetReentry;";
            // The header offset counts only the using lines before the user's Headers.
            m_HeaderPrefixLines = (int) Util.LineCount(template);
            template += "\r\n" +
                        Headers + "\r\n" +
                              "namespace " + NameSpace + " {\r\n" +
                              "\tpublic class " + Class + "\r\n" +
                              "\r\n" +
                              "\t{\r\n" +
                              "\tprotected dynamic XBasic { get { return new A5DotNetReentry.XBasicSession(-1, true); } }";
            // The script offset is counted after the class opening, so compiler lines at or beyond
            // it belong to the user's Script.
            m_ScriptPrefixLines = (int)Util.LineCount(template);
            template += "\r\n" + 
                        "\t" + Script + "\r\n"+
                              "\t}\r\n" +
                              "}\r\n";
            return template;
        }

    }
    public class JScriptEvaluator : Evaluator
    {
        protected override CodeDomProvider Provider
        {
            get
            {
                return new Microsoft.JScript.JScriptCodeProvider();
            }
        }

        /// <summary>
        /// JScript declares each parameter as "name : Type"; it has no by-reference parameters.
        /// </summary>
        protected string GenerateUserParameters(string[] Names, object[] Parameters)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Names.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(Names[i]);
                sb.Append(" : ");
                sb.Append(Parameters[i].GetType().Name);
            }
            return sb.ToString();  
        }
        protected override string GenerateEvalTemplate(string Expression, string[] Names, object[] Parameters)
        {
            string template = "import System;\r\n" +
                              "import A5DotNetReentry;\r\n" +
                              "package TestExpression {\r\n" +
                              "public class ExpressionScript\r\n" +
                              "\t{\r\n" +
                              "\tpublic function Eval(" + GenerateUserParameters(Names, Parameters) + ") : double\r\n" +
                              "\t\t{\r\n" +
                              "\t\treturn " + Expression + "; \r\n" +
                              "\t\t}\r\n" +
                              "\t}\r\n" +
                              "}";
            return template;
        }

        protected override string GenerateExecuteTemplate(string Expression, string[] Names, object[] Parameters)
        {
            string template = "import System;\r\n" +
                              "import A5DotNetReentry;\r\n" +
                              "package TestExpression {\r\n" +
                              "public class ExpressionScript\r\n" +
                              "\t{\r\n" +
                              "\tpublic function Execute(" + GenerateUserParameters(Names, Parameters) + ") : void\r\n" +
                              "\t\t{" +
                              Expression + 
                              "\r\n" +
                              "\t\treturn; \r\n" +
                              "\t\t}\r\n" +
                              "\t}\r\n" +
                              "}";

            return template;
        }
        protected override string GenerateEventObjectScript(string Script, string Headers, string NameSpace, string Class)
        {
             string template = "import System;\r\n" +
                               "import A5DotNetReentry;";
            // Offsets count only the template text before the header and script sections, so user
            // line numbers stay relative to their own section.
            m_HeaderPrefixLines = (int)Util.LineCount(template);

            template+="\r\n" +
                        Headers + "\r\n" +
                              "package " + NameSpace + "\r\n" +
                              "\t{\r\n" +
                              "\tpublic class " + Class + "\r\n" +
                              "\t\t{\r\n" +
                              "\tvar XBasic;\r\n" +
                              "\tfunction " + Class + "()\r\n"+
                              "\t\t\t{\r\n"+
                              "\t\t\tthis.XBasic = new XBasicSession(-1, true);\r\n"+
                              "\t\t\t}";
            // The offset is counted after the constructor, so the script lands inside the class
            // after it and must declare members.
            m_ScriptPrefixLines = (int)Util.LineCount(template);
            template += "\r\n" +
                        "\t" + Script + "\r\n"+
                              "\t}\r\n" +
                              "}";


            return template;
        }
    }
}
