// Stand-in for NDepend.Console: reads the project file that it is given, loads each named assembly
// from the project's Dirs by reflection, and writes OutputDir/NDependMain.xml with what reflection
// tells of it; each metric that it does not compute is written as "-".
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// Gathers the assembly, type and method rows for every assembly named in the project into three
/// elements, and saves them to one file only after the loop. An assembly found in no Dir makes
/// First throw, so no NDependMain.xml is written at all. Constructors are not counted, as
/// GetMethods returns none.
/// </summary>
class NDependConsole
{
    const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    static void Main(string[] args)
    {
        XmlDocument project = new XmlDocument();
        project.Load(args[0]);
        string outputDir = project.SelectSingleNode("NDepend/OutputDir").InnerText;
        XElement assemblies = new XElement("AssembliesMetrics"), types = new XElement("TypesMetrics"), rows = new XElement("Rows");

        foreach (XmlNode name in project.SelectNodes("NDepend/Assemblies/Name"))
        {
            string path = project.SelectNodes("NDepend/Dirs/Dir").Cast<XmlNode>()
                .SelectMany(dir => new[] { ".dll", ".exe" }.Select(extension => Path.Combine(dir.InnerText, name.InnerText + extension)))
                .First(File.Exists);
            Assembly assembly = Assembly.LoadFrom(path);
            Type[] assemblyTypes = assembly.GetTypes();
            int methodCount = 0;

            foreach (Type type in assemblyTypes)
            {
                MethodInfo[] methods = type.GetMethods(Declared);
                methodCount += methods.Length;
                types.Add(new XElement("TypeMetric", new XAttribute("TypeName", type.Name), new XAttribute("TypeNamespace", type.Namespace ?? ""),
                    new XAttribute("NbMethods", methods.Length), new XAttribute("NbFields", type.GetFields(Declared).Length)));

                foreach (MethodInfo method in methods)
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    string signature = method.Name + "(" + string.Join(",", parameters.Select(parameter => parameter.ParameterType.Name)) + ")";
                    MethodBody body = method.GetMethodBody();
                    rows.Add(new XElement("Row", new XAttribute("Name", signature), new XAttribute("FullName", type.FullName + "." + signature),
                        new XElement("CC", "-"), new XElement("Ca", "-"), new XElement("Ce", "-"), new XElement("MethodLevel", "-"),
                        new XElement("LOC", "-"), new XElement("LOComment", "-"), new XElement("Parameters", parameters.Length),
                        new XElement("Variables", body == null ? 0 : body.LocalVariables.Count), new XElement("PercentageComment", "-"), new XElement("MethodRank", "-")));
                }
            }

            assemblies.Add(new XElement("Assembly", new XAttribute("Assembly", name.InnerText + " v" + assembly.GetName().Version),
                new XAttribute("NbTypes", assemblyTypes.Length), new XAttribute("NbMethods", methodCount)));
            if (!args.Contains("/silent"))
                Console.WriteLine("Analysed " + path + ": " + assemblyTypes.Length + " types, " + methodCount + " methods");
        }

        Directory.CreateDirectory(outputDir);
        new XElement("NDependMain", assemblies, types, new XElement("CQLResult", new XElement("Group", new XElement("Query", rows))))
            .Save(Path.Combine(outputDir, "NDependMain.xml"));
    }
}
