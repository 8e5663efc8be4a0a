// Does a script host's part, as there is no COM here: registers AnalyzerDT as `regasm /codebase`
// would, so that Init finds the server beside the DLL, then runs a script of calls made by name.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using SPAxnCOMwrapDT;

namespace Example
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Type type = typeof(AnalyzerDT);
			using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(String.Format("CLSID\\{0}\\InprocServer32", type.GUID.ToString("B").ToUpper())))
				key.SetValue("CodeBase", type.Assembly.CodeBase);
			IAnalyzerDT analyzer = new AnalyzerDT();

			// A line a call: "Name arg, arg, ..."; blank lines and lines starting with ' are skipped
			foreach (string line in File.ReadAllLines(args[0]).Select(l => l.Trim()))
			{
				if (line.Length == 0 || line.StartsWith("'"))
					continue;
				Console.WriteLine(line);
				string name = line.Split(' ')[0];
				try
				{
					MethodInfo method = typeof(IAnalyzerDT).GetMethod(name);
					if (method == null)
						throw new MissingMethodException(String.Format("no method {0}", name));
					object[] values = SPAxnCOMservDT.Server.Arguments(method, line.Substring(name.Length))
						.Select(v => v is string ? ((string)v).TrimStart() : v).ToArray();
					method.Invoke(analyzer, values);
					foreach (ParameterInfo parameter in method.GetParameters().Where(p => p.ParameterType.IsByRef))
						Console.WriteLine("  {0} = {1}", parameter.Name, Show(values[parameter.Position]));
				}
				catch (Exception e)
				{
					Console.WriteLine("  error: {0}", (e.InnerException ?? e).Message);
				}
			}
		}

		// Numbers and text as they are, arrays as their length and first few values
		private static string Show(object value)
		{
			float[] array = value as float[];
			if (array == null)
				return Convert.ToString(value);
			return String.Format("{0} values: {1} ...", array.Length, String.Join(", ", array.Take(4)));
		}
	}
}
