// Replacement for SPAxnCOMservDT.exe, the 32-bit pass-through server of the socket path, which
// can't be had here: a small working server written from what src/AnalyzerDT.cs sends and reads.
// It passes each call on to the analyzer stand-in of stubs/Analyzer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using SPAxnCOMwrapDT;
using SpectraPLUS_DTAutomationLib;

namespace SPAxnCOMservDT
{
	public static class Server
	{
		// Takes the port as its argument and serves one client until it closes the connection. The
		// listening socket stays open meanwhile, so the next Init's port scan passes over the port.
		public static void Main(string[] args)
		{
			IPAddress ipAddress = Dns.GetHostEntry("localhost").AddressList[0];
			Socket listener = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			listener.Bind(new IPEndPoint(ipAddress, int.Parse(args[0])));
			listener.Listen(1);
			try
			{
				Serve(listener.Accept());
			}
			catch (SocketException)
			{
				// the client went away
			}
		}

		// Messages are "Name*args", each ending in a tab; a receive may hold several or a part of one
		private static void Serve(Socket client)
		{
			ISpectraPLUS_DT analyzer = null;
			Logger logger = null;
			byte[] buffer = new byte[65536];
			string pending = string.Empty;
			int nRead;
			while ((nRead = client.Receive(buffer)) > 0)
			{
				pending += Encoding.ASCII.GetString(buffer, 0, nRead);
				int nTab;
				while ((nTab = pending.IndexOf('\t')) >= 0)
				{
					string message = pending.Remove(nTab);
					pending = pending.Substring(nTab + 1);
					int nStar = message.IndexOf('*');
					string name = message.Remove(nStar);
					string argText = message.Substring(nStar + 1);
					if (name == "Init")
					{
						// both sides log to one file at one level
						string[] parts = argText.Split(new char[] { ',' }, 2);
						logger = new Logger("SPAxnCOMservDT", parts[1], (LogLevel)int.Parse(parts[0]));
						analyzer = new SpectraPLUS_DTClass();
						continue;
					}
					logger.Info(String.Format("{0} {1}", name, argText));
					try
					{
						byte[] reply = Call(analyzer, name, argText);
						if (reply.Length > 0)
							client.Send(reply);
					}
					catch (Exception e)
					{
						e = e.InnerException ?? e;
						logger.Error(String.Format("{0} {1}: {2}", name, argText, e.Message), e.StackTrace);
					}
				}
			}
		}

		// Calls the stand-in's method of that name and returns the reply: each array output as a
		// 4-byte byte count and the raw floats, then the other outputs as text joined by ',', numbers
		// in the invariant culture as AnalyzerDT sends and reads them
		private static byte[] Call(ISpectraPLUS_DT analyzer, string name, string argText)
		{
			MethodInfo method = typeof(ISpectraPLUS_DT).GetMethod(name);
			if (method == null)
				throw new MissingMethodException(name);
			object[] values = Arguments(method, argText);
			method.Invoke(analyzer, values);
			List<byte> reply = new List<byte>();
			List<string> texts = new List<string>();
			ParameterInfo[] parameters = method.GetParameters();
			for (int i = 0; i < parameters.Length; i++)
			{
				if (!parameters[i].ParameterType.IsByRef)
					continue;
				float[] array = values[i] as float[];
				if (array == null)
				{
					texts.Add(Convert.ToString(values[i], CultureInfo.InvariantCulture));
					continue;
				}
				byte[] bytes = new byte[array.Length * 4];
				Buffer.BlockCopy(array, 0, bytes, 0, bytes.Length);
				reply.AddRange(BitConverter.GetBytes(bytes.Length));
				reply.AddRange(bytes);
			}
			reply.AddRange(Encoding.ASCII.GetBytes(String.Join(",", texts)));
			return reply.ToArray();
		}

		// Splits the text on ',' into as many parts as the method has input parameters, the last
		// keeping any further commas, and converts each to its parameter's type. Outputs start
		// empty where the method fills a ref parameter (Array, string).
		public static object[] Arguments(MethodInfo method, string argText)
		{
			ParameterInfo[] parameters = method.GetParameters();
			int nInputs = parameters.Count(p => !p.ParameterType.IsByRef);
			string[] parts = nInputs == 0 ? new string[0] : argText.Split(new char[] { ',' }, nInputs);
			if (parts.Length != nInputs)
				throw new ArgumentException(String.Format("{0} takes {1} arguments", method.Name, nInputs));
			object[] values = new object[parameters.Length];
			int next = 0;
			for (int i = 0; i < parameters.Length; i++)
			{
				Type type = parameters[i].ParameterType;
				if (!type.IsByRef)
					values[i] = Convert.ChangeType(parts[next++], type, CultureInfo.InvariantCulture);
				else if (type.GetElementType() == typeof(Array))
					values[i] = new float[0];
				else if (type.GetElementType() == typeof(string))
					values[i] = string.Empty;
			}
			return values;
		}
	}
}
