/*
 * Exposes the analyzer's commands to COM scripting clients through one class that forwards each
 * call down one of two paths chosen in Init. In a 32 bit process Init creates the analyzer COM
 * object in-process, and every method then calls that object. Otherwise Init starts a server
 * executable on a free local TCP port and connects a socket to it, and every method sends a text
 * command instead. SendCall writes each command as its name, a '*', comma-separated arguments and
 * a closing tab; scalar replies come back as one text read, and arrays come back as
 * length-prefixed binary blocks read by ReceiveArrayOfFloat. Init must run before any other call,
 * because until it sets analyzer or sender both are null and every method does nothing, leaving
 * out values at zero and arrays empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Globalization;
using System.Dynamic;
using System.IO;
using Microsoft.Win32;

namespace SPAxnCOMwrapDT
{
	// The SpectraPLUS_DT COM API wrapper.
	// Intended to be used with COM scripted languages: VBScript, PHP, etc.

	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("17C32AD1-604B-451A-8904-073B245358F7")]
	public class AnalyzerDT : IAnalyzerDT
	{
		// If the SpectraPLUS_DT COM object can't be created in this process (e.g. in a 64 bit
		// process), sockets are used to communicate with the server exe file that is a
		// pass-through wrapper around the 32 bit SpectraPLUS_DT COM API.

		private Socket sender;

		/// <summary>
		/// Non-null only when Init created the COM object in this process; every method tests it
		/// first, so while it is set the socket is never touched.
		/// </summary>
		private SpectraPLUS_DTAutomationLib.ISpectraPLUS_DT analyzer = null;

		/// <summary>
		/// Assigned at the start of Init, before either creation path is tried, so failures in both
		/// paths and in the background process search reach the log.
		/// </summary>
		private Logger logger = null;  // handles logging to the error log file

		/// <summary>
		/// Snapshot of the running SplusDT processes, taken just before the Init command goes to
		/// the server; the background task in Init compares against it by process Id.
		/// </summary>
		private List<Process> oldProcesses = new List<Process>();
		/// <summary>
		/// Written by that background task about two seconds after Init; it stays null until then,
		/// and stays null if no new SplusDT process appeared.
		/// </summary>
		private Process ourProcess = null;

		/// <summary>
		/// Does no work: both the COM object and the socket are set up in Init, so a client must
		/// call Init before any other method.
		/// </summary>
		public AnalyzerDT()
		{
		}

		// Default initialization is to write the error log file
		public void Init()
		{
			// The logger takes the level as LogLevel. The same number is also passed on to the
			// server in the Init call, so both sides log at the same level.
			int logLevel = (int)LogLevel.Info;
			// Personal resolves to the user's Documents folder, so the log path becomes
			// Documents\SpectraPLUS_DT\Log\COM_API_ErrorLog.txt.
			String folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			String logFolder = Path.Combine(folder, @"SpectraPLUS_DT\Log");
			String errorFilename = Path.Combine(logFolder, @"COM_API_ErrorLog.txt");

			// The same file path is also sent to the server in the Init command, so on the socket
			// path both processes write to this one file.
			logger = new Logger("SPAxnCOMwrapDT", errorFilename, (LogLevel)logLevel);

			// Creation failures are caught here and only logged, so a failed in-process attempt
			// falls through to the socket path below instead of reaching the caller.
			try
			{  // create in-process COM version (32 bit process only)

				// Skipped in a 64 bit process, where the 32 bit COM object can't be loaded. Also
				// skipped when an earlier Init already created the object, so that object is kept.
				if (analyzer == null && !Environment.Is64BitProcess)
				{
					// replacement for: new SpectraPLUS_DTAutomationLib.SpectraPLUS_DTClass()
					// It just redirects to use the desired CLSID for SpectraPLUS_DT:
					analyzer = (SpectraPLUS_DTAutomationLib.ISpectraPLUS_DT)
					Activator.CreateInstance(
					Type.GetTypeFromCLSID(new Guid("E361B520-0C66-4D6C-8530-D576089E09D6")));
					if (logger != null) logger.Info("Created SpectraPLUS_DTClass object");
				}
			}
			catch
			{
				analyzer = null; // failed to create COM object in own process
				if (logger != null) logger.Error("Can't create SpectraPLUS_DTClass object", "");
			}

			// Reached in a 64 bit process or when the COM creation threw; from here on, methods
			// use sender only while analyzer stays null.
			if (analyzer == null)
			{
				// so create a wrapper RPC version...
				// open socket to communicate with "SPAxnCOMservDT.exe" server that is a wrapper around SpectraPLUS_DT
				Process hostProcess = null;
				// Any exception in the steps below, from the registry lookup to the Connect, lands
				// in the catch at the end, which undoes the partial setup.
				try
				{
					// Scans upward from 11000 and keeps the first port with no active TCP
					// listener. The chosen number is passed to the server as its only command-line
					// argument, and the socket below connects to that same number, so both ends
					// agree.
					int port;
					for (port = 11000; port < 11100; ++port)
						if (IsPortAvailable(port))
							break;

					// get location of dll to build the program
					RegistryKey regKey = Registry.ClassesRoot.OpenSubKey("CLSID\\{17C32AD1-604B-451A-8904-073B245358F7}\\InprocServer32");
					// The server exe is expected in the same folder as this DLL, and that folder
					// is found through this class's own COM registration, whose CodeBase is a file URI.
					string progLocation = new Uri((string)regKey.GetValue("CodeBase")).LocalPath;
					// Records the full path of the server executable in the log before starting
					// it, so the log shows which file was launched.
					if (logger != null) logger.Error(Path.Combine(Path.GetDirectoryName(progLocation), "SPAxnCOMservDT.exe"), "");
					// start local process to host  SPAxnCOMservDT server
					hostProcess = Process.Start(
						Path.Combine(Path.GetDirectoryName(progLocation), "SPAxnCOMservDT.exe"),
						String.Format("{0}", port));
					// Gives the server half a second to open its listening socket before the
					// Connect below. If the server is not listening yet, Connect throws and the
					// catch tears the setup down.
					Thread.Sleep(500);
					// Process.Start can return null without throwing, so the host process is
					// logged only when a Process object came back.
					if (hostProcess != null && logger != null) logger.Info("Started host process");

					// Establish the remote endpoint for the socket.
					IPHostEntry ipHostInfo = Dns.GetHostEntry("localhost");
					// The first address returned for localhost may be IPv4 or IPv6; the socket
					// below is created with that address's family so the two match.
					IPAddress ipAddress = ipHostInfo.AddressList[0];
					IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);

					// Create a TCP/IP  socket.
					sender = new Socket(ipAddress.AddressFamily,
						SocketType.Stream, ProtocolType.Tcp);

					// 5 second receive timeout
					sender.ReceiveTimeout = 5000;

					// Connect the socket to the remote endpoint.
					sender.Connect(remoteEP);
					// From here on sender is connected, and with it every wrapper method on this
					// instance will use the socket.
					if (logger != null) logger.Info(String.Format("Connected to remote end point (SPAxnCOMservDT) on port {0}", port));

					// save original processes so we can find the new one created by SPAxnCOMservDT
					oldProcesses = Process.GetProcessesByName("SplusDT").ToList();

					// Create "Init" call string to send to server
					SendCall(String.Format("Init {0},{1}", logLevel, errorFilename));

					// record log info
					if (logger != null)
						logger.Info(String.Format("Init({0},{1})", logLevel, errorFilename));

					// find newly created process  "SplusDT"  as a task to give it more time to start up
					Task.Factory.StartNew(() =>
					{
						// Runs off the caller's thread, so Init returns without waiting for the
						// analyzer program to appear; the two seconds give it time to start.
						Thread.Sleep(2000);

						// A fresh list is taken after the wait and compared with the snapshot made
						// before the Init command was sent.
						List<Process> newProcesses = Process.GetProcessesByName("SplusDT").ToList();
						// A process counts as new when its Id is absent from the snapshot; if
						// several new ones appeared, the first in list order is kept.
						ourProcess = (from elem in newProcesses where !oldProcesses.Any(old => old.Id == elem.Id) select elem).FirstOrDefault();

						if (ourProcess == null)
						{
							if (logger != null) logger.Error("Can't find SplusDT.exe process", "");
						}
						else
						{
							// Reading Handle opens a handle to the found process; here the value
							// only goes into the log.
							if (logger != null) logger.Info(String.Format("Found SplusDT.exe process, handle {0}", ourProcess.Handle));
						}
					});
				}
				catch (Exception e)
				{
					// A null sender turns every later call into a no-op, and getters return their
					// zero default values. The socket and the server started for it are let go.
					if (sender != null) sender.Close();
					// The HasExited test leaves a server that already quit alone, and kills one
					// that is still running so it is not left behind.
					if (hostProcess != null && !hostProcess.HasExited) hostProcess.Kill();
					sender = null;
					// Init returns normally after this, so the failure shows up only in the log
					// file and not as an exception to the COM client.
					if (logger != null) logger.Error(e.Message ?? "", e.StackTrace);
				}
			}
		}

		// used to find a port to use for the socket the first time being called
		private bool IsPortAvailable(int port)
		{
			// Starts as available, and only a listener found on the same port below changes it.
			bool isAvailable = true;

			// Evaluate current system tcp listeners. If our port we would like to use
			// is occupied, we will set isAvailable to false.
			IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

			// Only listening TCP endpoints are checked, on every local address. A port held by an
			// outgoing connection or by a UDP socket still counts as free.
			foreach (IPEndPoint endPoint in ipGlobalProperties.GetActiveTcpListeners())
			{
				// A match on any local address, IPv4 or IPv6, marks the port as taken.
				if (endPoint.Port == port)
				{
					isAvailable = false;
					break;
				}
			}

			return isAvailable;
		}

		// make a function call to the server via the socket
		private void SendCall(string message)
		{
			// Replaces only the first space with '*' to separate the command name from its
			// arguments; later spaces, as in file names, pass through unchanged. For example
			// "FileOpen 1,C:\My File.wav" becomes "FileOpen*1,C:\My File.wav", and "Run" becomes
			// "Run*". Callers test sender before calling, because this method uses it directly.
			int nSpace = message.IndexOf(' ');
			// The test is nSpace > 0, so a message that starts with a space takes the else branch
			// and gets '*' appended at the end instead.
			if (nSpace > 0)
				message = message.Remove(nSpace) + '*' + message.Substring(nSpace + 1, message.Length - nSpace - 1);
			else
				message += "*";
			// Encoding.ASCII replaces each non-ASCII character, such as an accented letter in a
			// file name, with '?' before the bytes are sent.
			sender.Send(Encoding.ASCII.GetBytes(message + "\t")); // tab needed to signal SPAxnCOMservDT that message part is complete
		}

		/// <summary>
		/// Reads one array sent as a 4 byte length prefix holding a byte count, then that many
		/// bytes of raw floats. For example, a prefix of 40 yields a 40 byte buffer and 10 floats.
		/// Callers make one call per array, in the order the server sends the arrays.
		/// </summary>
		private float[] ReceiveArrayOfFloat()
		{
			// Only the first 4 bytes of this buffer are filled. BitConverter reads them in this
			// machine's byte order, so the prefix must be written in the same order.
			byte[] buf = new byte[16];
			sender.Receive(buf, 4, SocketFlags.None);
			int n = BitConverter.ToInt32(buf, 0);
			buf = new byte[n];
			int received = 0;
			// Loops because one Receive can return fewer bytes than asked for. It stops early if
			// the connection closes, leaving the unread tail of the buffer as zero bytes.
			while (received < buf.Length)
			{
				int nRead = sender.Receive(buf, received, buf.Length - received, SocketFlags.None);
				if (nRead <= 0) break;
				received += nRead;
			}
			// Each float takes 4 bytes, so the element count is the byte length divided by 4.
			// BlockCopy copies the raw bytes without any numeric conversion.
			float[] data = new float[buf.Length / 4];
			Buffer.BlockCopy(buf, 0, data, 0, buf.Length);
			return data;
		}

		/*
		* Run(), Stop() and Record() are the primary run control commands.
		*/
		public void Run()
		{
			// Every command method follows the same pattern: in-process object first, then the
			// socket, else nothing. On the socket path Run goes out as "Run*" plus a tab, and no
			// reply is read.
			if (analyzer != null) analyzer.Run();
			else if (sender != null) SendCall("Run");
		}

		public void Stop()
		{
			// Returns as soon as Send completes, without waiting for any answer from the server,
			// because command methods never call Receive.
			if (analyzer != null) analyzer.Stop();
			else if (sender != null) SendCall("Stop");
		}

		public void Record()
		{
			// Goes out as "Record*". With neither analyzer nor sender set, the call does nothing
			// and throws nothing.
			if (analyzer != null) analyzer.Record();
			else if (sender != null) SendCall("Record");
		}

		/*
		* With RecordPause(), RecordResume(), RecordEnable() and RecordDisable() you can control the
		* recording when running in RECORD mode.
		*/
		public void RecordPause()
		{
			// Goes out as "RecordPause*"; like RecordResume it carries no arguments.
			if (analyzer != null) analyzer.RecordPause();
			else if (sender != null) SendCall("RecordPause");
		}

		public void RecordResume()
		{
			// Goes out as "RecordResume*".
			if (analyzer != null) analyzer.RecordResume();
			else if (sender != null) SendCall("RecordResume");
		}

		public void RecordEnable(int channel) // disable/enable single channel
		{
			// RecordEnable(2) goes out as "RecordEnable*2"; the channel number is forwarded
			// without any range check in this class.
			if (analyzer != null) analyzer.RecordEnable(channel);
			else if (sender != null) SendCall(String.Format("RecordEnable {0}", channel));
		}

		public void RecordDisable(int channel) // disable/enable single channel
		{
			// RecordDisable(2) goes out as "RecordDisable*2", the mirror of RecordEnable.
			if (analyzer != null) analyzer.RecordDisable(channel);
			else if (sender != null) SendCall(String.Format("RecordDisable {0}", channel));
		}

		/*
		 * SetMode, ChannelEnable and ChannelDisable allow you to change the mode and 
		 * enable/disable channels. 
		 */
		public void SetMode(int mode) // 0 = ANALYZE, 1 = RECORD or 2 = GENERATOR
		{
			// SetMode(1) goes out as "SetMode*1"; values outside the three listed are forwarded
			// unchecked.
			if (analyzer != null) analyzer.SetMode(mode);
			else if (sender != null) SendCall(String.Format("SetMode {0}", mode));
		}

		public void ChannelEnable(int channel)
		{
			// ChannelEnable(0) goes out as "ChannelEnable*0".
			if (analyzer != null) analyzer.ChannelEnable(channel);
			else if (sender != null) SendCall(String.Format("ChannelEnable {0}", channel));
		}

		public void ChannelDisable(int channel)
		{
			// ChannelDisable(0) goes out as "ChannelDisable*0".
			if (analyzer != null) analyzer.ChannelDisable(channel);
			else if (sender != null) SendCall(String.Format("ChannelDisable {0}", channel));
		}

		/*
		 * FileOpen, FileSave and FileClose let you open, save and close WAV files.
		 */
		public void FileOpen(int channel, string wav_filename)
		{
			// The file name follows the channel after a comma as raw text, so FileOpen(1, "C:\a
			// b.wav") sends "FileOpen*1,C:\a b.wav"; the space in the name stays, because SendCall
			// replaces only the first space.
			if (analyzer != null) analyzer.FileOpen(channel, wav_filename);
			else if (sender != null) SendCall(String.Format("FileOpen {0},{1}", channel, wav_filename));
		}

		public void FileSave(int channel, string wav_filename)
		{
			// Same layout as FileOpen: the channel, a comma, then the file name unchanged.
			if (analyzer != null) analyzer.FileSave(channel, wav_filename);
			else if (sender != null) SendCall(String.Format("FileSave {0},{1}", channel, wav_filename));
		}

		public void FileClose(int channel)
		{
			// Only the channel is sent, e.g. "FileClose*0".
			if (analyzer != null) analyzer.FileClose(channel);
			else if (sender != null) SendCall(String.Format("FileClose {0}", channel));
		}

		/* FileRewind, and FileForward let you do the same thing as the media player controls. */
		public void FileRewind(int channel)
		{
			// FileRewind(0) goes out as "FileRewind*0".
			if (analyzer != null) analyzer.FileRewind(channel);
			else if (sender != null) SendCall(String.Format("FileRewind {0}", channel));
		}

		public void FileForward(int channel)
		{
			// FileForward(0) goes out as "FileForward*0".
			if (analyzer != null) analyzer.FileForward(channel);
			else if (sender != null) SendCall(String.Format("FileForward {0}", channel));
		}

		public void FileGoToTime(int channel, float seconds)
		{
			// Floats are formatted in the invariant culture, so 1.5 seconds goes out as
			// "FileGoToTime*0,1.5" under any regional setting, never as "1,5", which would look
			// like an extra argument.
			if (analyzer != null) analyzer.FileGoToTime(channel, seconds);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "FileGoToTime {0},{1}", channel, seconds));
		}

		public void FileGoToSample(int channel, uint sample)
		{
			// The uint sample is written as plain digits, e.g. FileGoToSample(0, 48000) sends
			// "FileGoToSample*0,48000".
			if (analyzer != null) analyzer.FileGoToSample(channel, sample);
			else if (sender != null) SendCall(String.Format("FileGoToSample {0},{1}", channel, sample));
		}

		/* FilePlaySegmentTime and FilePlaySegmentSample play a segment of the file. */
		public void FilePlaySegmentTime(int channel, float start_seconds, float stop_seconds)
		{
			// Both segment ends travel in one message, so (0, 1.5, 2.25) becomes
			// "FilePlaySegmentTime*0,1.5,2.25".
			if (analyzer != null) analyzer.FilePlaySegmentTime(channel, start_seconds, stop_seconds);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "FilePlaySegmentTime {0},{1},{2}", channel, start_seconds, stop_seconds));
		}

		public void FilePlaySegmentSample(int channel, uint start_sample, uint stop_sample)
		{
			// The sample-based twin of FilePlaySegmentTime; (0, 0, 48000) becomes
			// "FilePlaySegmentSample*0,0,48000".
			if (analyzer != null) analyzer.FilePlaySegmentSample(channel, start_sample, stop_sample);
			else if (sender != null) SendCall(String.Format("FilePlaySegmentSample {0},{1},{2}", channel, start_sample, stop_sample));
		}

		/* FileFilterSegmentTime and FileFilterSegmentSample filter a segment of the file. Keep calling
		 * these to update the plot with different segments of the file when a time vs. frequency
		 * spectrogram plot is enabled.
		*/
		public void FileFilterSegmentTime(int channel, float start_seconds, float stop_seconds)
		{
			// Each call is a separate message, so repeated calls while stepping through a file
			// each cost one Send and no reply.
			if (analyzer != null) analyzer.FileFilterSegmentTime(channel, start_seconds, stop_seconds);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "FileFilterSegmentTime {0},{1},{2}", channel, start_seconds, stop_seconds));
		}

		public void FileFilterSegmentSample(int channel, uint start_sample, uint stop_sample)
		{
			// Sample bounds are uints; the integer-only format needs no culture argument.
			if (analyzer != null) analyzer.FileFilterSegmentSample(channel, start_sample, stop_sample);
			else if (sender != null) SendCall(String.Format("FileFilterSegmentSample {0},{1},{2}", channel, start_sample, stop_sample));
		}

		/* FileProcessSegmentTime and FileProcessSegmentSample process a time segment like the
		full analyzer instead of doing the filtering (only) method above.
		*/
		public void FileProcessSegmentTime(int channel, float start_seconds, float stop_seconds)
		{
			// Time bounds are formatted invariantly like the other float commands, e.g.
			// "FileProcessSegmentTime*1,0.5,1".
			if (analyzer != null) analyzer.FileProcessSegmentTime(channel, start_seconds, stop_seconds);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "FileProcessSegmentTime {0},{1},{2}", channel, start_seconds, stop_seconds));
		}

		public void FileProcessSegmentSample(int channel, uint start_sample, uint stop_sample)
		{
			// Sample bounds go out as plain digits, e.g. "FileProcessSegmentSample*1,0,1024".
			if (analyzer != null) analyzer.FileProcessSegmentSample(channel, start_sample, stop_sample);
			else if (sender != null) SendCall(String.Format("FileProcessSegmentSample {0},{1},{2}", channel, start_sample, stop_sample));
		}

		/* FileStep steps the file position pointer by 'step' FFTs. */
		public void FileStep(int numFFTSteps)
		{
			// A negative step count is formatted with a minus sign, e.g. FileStep(-2) sends
			// "FileStep*-2".
			if (analyzer != null) analyzer.FileStep(numFFTSteps);
			else if (sender != null) SendCall(String.Format("FileStep {0}", numFFTSteps));
		}

		public void ResetOverloadCount()
		{
			// No arguments, so the wire text is "ResetOverloadCount*".
			if (analyzer != null) analyzer.ResetOverloadCount();
			else if (sender != null) SendCall("ResetOverloadCount");
		}

		public void SetAverageSize(int channel, int size)
		{
			// SetAverageSize(0, 16) goes out as "SetAverageSize*0,16".
			if (analyzer != null) analyzer.SetAverageSize(channel, size);
			else if (sender != null) SendCall(String.Format("SetAverageSize {0},{1}", channel, size));
		}

		public void ResetAverage(int channel)
		{
			// ResetAverage(0) goes out as "ResetAverage*0".
			if (analyzer != null) analyzer.ResetAverage(channel);
			else if (sender != null) SendCall(String.Format("ResetAverage {0}", channel));
		}

		public void SetPeakHold(int channel, int peak_hold_type)
		{
			// Both arguments are integers, e.g. "SetPeakHold*0,1".
			if (analyzer != null) analyzer.SetPeakHold(channel, peak_hold_type);
			else if (sender != null) SendCall(String.Format("SetPeakHold {0},{1}", channel, peak_hold_type));
		}

		public void ResetPeakHold(int channel)
		{
			// ResetPeakHold(0) goes out as "ResetPeakHold*0".
			if (analyzer != null) analyzer.ResetPeakHold(channel);
			else if (sender != null) SendCall(String.Format("ResetPeakHold {0}", channel));
		}

		public void SetOverlapPercentage(int channel, int overlap_percent)
		{
			// The percentage is sent as given, with no range check, e.g.
			// "SetOverlapPercentage*0,50".
			if (analyzer != null) analyzer.SetOverlapPercentage(channel, overlap_percent);
			else if (sender != null) SendCall(String.Format("SetOverlapPercentage {0},{1}", channel, overlap_percent));
		}

		public void SetCompensationFile(int channel, string mic_filename)
		{
			// The microphone file name is the last field, appended unchanged after the channel.
			if (analyzer != null) analyzer.SetCompensationFile(channel, mic_filename);
			else if (sender != null) SendCall(String.Format("SetCompensationFile {0},{1}", channel, mic_filename));
		}

		public void SetMarkerFreq(int channel, int marker, float freqHz)
		{
			// The frequency is formatted invariantly, so 1000.5 Hz goes out as
			// "SetMarkerFreq*0,1,1000.5".
			if (analyzer != null) analyzer.SetMarkerFreq(channel, marker, freqHz);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "SetMarkerFreq {0},{1},{2}", channel, marker, freqHz));
		}

		public void RunGenerator()
		{
			// Wire text "RunGenerator*", with no arguments.
			if (analyzer != null) analyzer.RunGenerator();
			else if (sender != null) SendCall("RunGenerator");
		}

		public void StopGenerator()
		{
			// Wire text "StopGenerator*".
			if (analyzer != null) analyzer.StopGenerator();
			else if (sender != null) SendCall("StopGenerator");
		}

		public void SetGeneratorSignalType(int channel_sig, int signal_type)
		{
			// SetGeneratorSignalType(0, 3) goes out as "SetGeneratorSignalType*0,3".
			if (analyzer != null) analyzer.SetGeneratorSignalType(channel_sig, signal_type);
			else if (sender != null) SendCall(String.Format("SetGeneratorSignalType {0},{1}", channel_sig, signal_type));
		}

		public void SetGeneratorLevel(int channel_sig, float volts)
		{
			// A level of 0.25 volts goes out as "SetGeneratorLevel*0,0.25".
			if (analyzer != null) analyzer.SetGeneratorLevel(channel_sig, volts);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "SetGeneratorLevel {0},{1}", channel_sig, volts));
		}

		public void LoadConfig(string cfg_filename)
		{  // load settings from the configuration file
			// Built by concatenation rather than String.Format, yet SendCall still turns the
			// single space into '*', giving "LoadConfig*name".
			if (analyzer != null) analyzer.LoadConfig(cfg_filename);
			else if (sender != null) SendCall("LoadConfig " + cfg_filename);
		}

		public void SaveConfig(string cfg_filename)
		{  // save these settings for the next use of the program
			// Same concatenation as LoadConfig; a file name containing spaces keeps them, because
			// only the first space is replaced.
			if (analyzer != null) analyzer.SaveConfig(cfg_filename);
			else if (sender != null) SendCall("SaveConfig " + cfg_filename);
		}

		public void DataLoggingEnable()
		{
			// Wire text "DataLoggingEnable*".
			if (analyzer != null) analyzer.DataLoggingEnable();
			else if (sender != null) SendCall("DataLoggingEnable");
		}

		public void DataLoggingDisable()
		{
			// Wire text "DataLoggingDisable*".
			if (analyzer != null) analyzer.DataLoggingDisable();
			else if (sender != null) SendCall("DataLoggingDisable");
		}

		public void LoadCalibrationFile(int channel, string short_cal_filename)
		{
			// The calibration file name is appended after the channel unchanged.
			if (analyzer != null) analyzer.LoadCalibrationFile(channel, short_cal_filename);
			else if (sender != null) SendCall(String.Format("LoadCalibrationFile {0},{1}", channel, short_cal_filename));
		}

		public void SaveCalibrationFile(int channel, string cal_filename)
		{
			// Same layout as LoadCalibrationFile: channel, comma, file name.
			if (analyzer != null) analyzer.SaveCalibrationFile(channel, cal_filename);
			else if (sender != null) SendCall(String.Format("SaveCalibrationFile {0},{1}", channel, cal_filename));
		}

		public void CalibrateToExternalSource(int channel, float source_level)
		{
			// The source level is formatted invariantly, e.g. 94.0 goes out as
			// "CalibrateToExternalSource*0,94".
			if (analyzer != null) analyzer.CalibrateToExternalSource(channel, source_level);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "CalibrateToExternalSource {0},{1}", channel, source_level));
		}

		public void GetCurrentFileTime(int channel, out float seconds)
		{
			// Starts at 0, so the out value is 0 when neither path exists. On the socket path a
			// single Receive of up to 1024 bytes is taken as the whole reply, and text that isn't
			// a number makes float.Parse throw FormatException to the COM caller.
			float sec = 0;
			if (analyzer != null) analyzer.GetCurrentFileTime(channel, out sec);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetCurrentFileTime {0}", channel));
				// Blocks until the server answers; a reply slower than the 5 second receive
				// timeout set in Init makes Receive throw a SocketException.
				int nRead = sender.Receive(buffer);
				// Numbers go both ways in the invariant culture, so a decimal comma never meets
				// the comma that separates arguments and values.
				sec = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			// Copying through a local keeps the out parameter assigned on every path, including
			// the one where neither object exists.
			seconds = sec;
		}

		public void GetTotalFileTime(int channel, out float seconds)
		{
			float sec = 0;
			// The same request-and-reply cycle as GetCurrentFileTime. Calls must not overlap on
			// one instance, because replies are matched to requests only by their order on the
			// shared socket.
			if (analyzer != null) analyzer.GetTotalFileTime(channel, out sec);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetTotalFileTime {0}", channel));
				int nRead = sender.Receive(buffer);
				sec = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			seconds = sec;
		}

		public void GetCurrentFileSample(int channel, out uint sample)
		{
			uint samp = 0;
			// uint.Parse takes plain digits; a reply with a minus sign or above 4294967295 throws
			// OverflowException.
			if (analyzer != null) analyzer.GetCurrentFileSample(channel, out samp);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetCurrentFileSample {0}", channel));
				int nRead = sender.Receive(buffer);
				samp = uint.Parse(Encoding.ASCII.GetString(buffer, 0, nRead));
			}
			sample = samp;
		}

		public void GetTotalFileSamples(int channel, out uint samples)
		{
			uint samp = 0;
			// Same cycle as GetCurrentFileSample, with the total sample count parsed as a uint.
			if (analyzer != null) analyzer.GetTotalFileSamples(channel, out samp);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetTotalFileSamples {0}", channel));
				int nRead = sender.Receive(buffer);
				samp = uint.Parse(Encoding.ASCII.GetString(buffer, 0, nRead));
			}
			samples = samp;
		}

		public void GetFFTCount(int channel, out int fftcount)
		{
			int count = 0;
			// int.Parse accepts a leading minus sign, so a negative count from the server passes
			// through unchanged.
			if (analyzer != null) analyzer.GetFFTCount(channel, out count);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetFFTCount {0}", channel));
				int nRead = sender.Receive(buffer);
				count = int.Parse(Encoding.ASCII.GetString(buffer, 0, nRead));
			}
			fftcount = count;
		}

		public void GetOverloadCount(int channel, out int overloadcount)
		{
			int count = 0;
			// Returns 0 when neither path exists, the same value as a real count of no overloads.
			if (analyzer != null) analyzer.GetOverloadCount(channel, out count);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetOverloadCount {0}", channel));
				int nRead = sender.Receive(buffer);
				count = int.Parse(Encoding.ASCII.GetString(buffer, 0, nRead));
			}
			overloadcount = count;
		}

		// TRACKING DATA
		public void GetPeakFrequency(int channel_ext, out float freq)
		{
			float f = 0;
			// The in-process call writes straight into f; the socket path overwrites it with the
			// parsed reply.
			if (analyzer != null) analyzer.GetPeakFrequency(channel_ext, out f);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetPeakFrequency {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				f = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			freq = f;
		}

		public void GetPeakFrequencyNth(int channel_ext, int peak_number, out float freq)
		{
			float f = 0;
			// GetPeakFrequencyNth(0, 2) sends "GetPeakFrequencyNth*0,2"; no culture argument is
			// needed, because both arguments are integers.
			if (analyzer != null) analyzer.GetPeakFrequencyNth(channel_ext, peak_number, out f);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetPeakFrequencyNth {0},{1}", channel_ext, peak_number));
				int nRead = sender.Receive(buffer);
				f = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			freq = f;
		}

		public void GetPeakFrequencyNthSpan(int channel_ext, int peak_number, float startHz, float stopHz, out float freq)
		{
			float f = 0;
			// Four fields in the order channel, peak number, start Hz, stop Hz, so (0, 1, 20,
			// 20000) sends "GetPeakFrequencyNthSpan*0,1,20,20000".
			if (analyzer != null) analyzer.GetPeakFrequencyNthSpan(channel_ext, peak_number, startHz, stopHz, out f);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetPeakFrequencyNthSpan {0},{1},{2},{3}", channel_ext, peak_number, startHz, stopHz));
				int nRead = sender.Receive(buffer);
				f = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			freq = f;
		}

		public void GetPeakAmplitude(int channel_ext, out float amplitude)
		{
			float amp = 0;
			// The amplitude counterpart of GetPeakFrequency, with the same single-read reply.
			if (analyzer != null) analyzer.GetPeakAmplitude(channel_ext, out amp);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetPeakAmplitude {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				amp = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			amplitude = amp;
		}

		public void GetPeakAmplitudeNth(int channel_ext, int peak_number, out float amplitude)
		{
			float amp = 0;
			// GetPeakAmplitudeNth(0, 3) sends "GetPeakAmplitudeNth*0,3".
			if (analyzer != null) analyzer.GetPeakAmplitudeNth(channel_ext, peak_number, out amp);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetPeakAmplitudeNth {0},{1}", channel_ext, peak_number));
				int nRead = sender.Receive(buffer);
				amp = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			amplitude = amp;
		}

		public void GetPeakAmplitudeNthSpan(int channel_ext, int peak_number, float startHz, float stopHz, out float amplitude)
		{
			float amp = 0;
			// The span bounds are formatted invariantly, like those in GetPeakFrequencyNthSpan.
			if (analyzer != null) analyzer.GetPeakAmplitudeNthSpan(channel_ext, peak_number, startHz, stopHz, out amp);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetPeakAmplitudeNthSpan {0},{1},{2},{3}", channel_ext, peak_number, startHz, stopHz));
				int nRead = sender.Receive(buffer);
				amp = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			amplitude = amp;
		}

		public void GetTotalPower(int channel_ext, int weighting, out float power)
		{
			float pow = 0;
			// The weighting is forwarded as an integer code, e.g. "GetTotalPower*0,1".
			if (analyzer != null) analyzer.GetTotalPower(channel_ext, weighting, out pow);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetTotalPower {0},{1}", channel_ext, weighting));
				int nRead = sender.Receive(buffer);
				pow = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			power = pow;
		}

		public void GetTotalPowerSpan(int channel_ext, int weighting, float startHz, float stopHz, out float power)
		{
			float pow = 0;
			// Channel and weighting come first, then the start and stop frequencies, e.g.
			// "GetTotalPowerSpan*0,1,20,20000".
			if (analyzer != null) analyzer.GetTotalPowerSpan(channel_ext, weighting, startHz, stopHz, out pow);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetTotalPowerSpan {0},{1},{2},{3}", channel_ext, weighting, startHz, stopHz));
				int nRead = sender.Receive(buffer);
				pow = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			power = pow;
		}

		public void GetTHD(int channel_ext, out float thd)
		{
			float tot_har_dist = 0;
			// The reply is parsed invariantly, so "0.05" reads as 0.05 on any regional setting.
			if (analyzer != null) analyzer.GetTHD(channel_ext, out tot_har_dist);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetTHD {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				tot_har_dist = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			thd = tot_har_dist;
		}

		public void GetTHDSpan(int channel_ext, float startHz, float stopHz, out float thd)
		{
			float tot_har_dist = 0;
			// The span version sends three fields: channel, start Hz, stop Hz.
			if (analyzer != null) analyzer.GetTHDSpan(channel_ext, startHz, stopHz, out tot_har_dist);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetTHDSpan {0},{1},{2}", channel_ext, startHz, stopHz));
				int nRead = sender.Receive(buffer);
				tot_har_dist = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			thd = tot_har_dist;
		}

		public void GetTHD_N(int channel_ext, out float thd_n)
		{
			float tot_har_distN = 0;
			// Same cycle as GetTHD, under its own command name.
			if (analyzer != null) analyzer.GetTHD_N(channel_ext, out tot_har_distN);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetTHD_N {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				tot_har_distN = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			thd_n = tot_har_distN;
		}

		public void GetTHD_NSpan(int channel_ext, float startHz, float stopHz, out float thd_n)
		{
			float tot_har_distN = 0;
			// GetTHD_NSpan(0, 20, 20000) sends "GetTHD_NSpan*0,20,20000"; the underscore in the
			// name does not affect the '*' split, which looks only for the space.
			if (analyzer != null) analyzer.GetTHD_NSpan(channel_ext, startHz, stopHz, out tot_har_distN);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetTHD_NSpan {0},{1},{2}", channel_ext, startHz, stopHz));
				int nRead = sender.Receive(buffer);
				tot_har_distN = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			thd_n = tot_har_distN;
		}

		public void GetIMD(int channel_ext, out float imd)
		{
			float imdval = 0;
			// Only the channel is sent, e.g. "GetIMD*0".
			if (analyzer != null) analyzer.GetIMD(channel_ext, out imdval);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetIMD {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				imdval = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			imd = imdval;
		}

		public void GetSNR(int channel_ext, out float snr)
		{
			float snrval = 0;
			// Returns 0 when neither path exists.
			if (analyzer != null) analyzer.GetSNR(channel_ext, out snrval);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetSNR {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				snrval = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			snr = snrval;
		}

		public void GetSNRSpan(int channel_ext, float startHz, float stopHz, out float snr)
		{
			float snrval = 0;
			// The start and stop frequencies are formatted invariantly, e.g.
			// "GetSNRSpan*0,100.5,8000".
			if (analyzer != null) analyzer.GetSNRSpan(channel_ext, startHz, stopHz, out snrval);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetSNRSpan {0},{1},{2}", channel_ext, startHz, stopHz));
				int nRead = sender.Receive(buffer);
				snrval = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			snr = snrval;
		}

		public void GetSINAD(int channel_ext, out float sinad)
		{
			float sinadval = 0;
			// Same cycle as GetSNR, under its own command name.
			if (analyzer != null) analyzer.GetSINAD(channel_ext, out sinadval);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetSINAD {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				sinadval = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			sinad = sinadval;
		}

		public void GetSINADSpan(int channel_ext, float startHz, float stopHz, out float sinad)
		{
			float sinadval = 0;
			// Three fields: channel, start Hz, stop Hz.
			if (analyzer != null) analyzer.GetSINADSpan(channel_ext, startHz, stopHz, out sinadval);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetSINADSpan {0},{1},{2}", channel_ext, startHz, stopHz));
				int nRead = sender.Receive(buffer);
				sinadval = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			sinad = sinadval;
		}

		public void GetMarkerFrequency(int channel_ext, int marker, out float freq)
		{
			float f = 0;
			// GetMarkerFrequency(0, 1) sends "GetMarkerFrequency*0,1".
			if (analyzer != null) analyzer.GetMarkerFrequency(channel_ext, marker, out f);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetMarkerFrequency {0},{1}", channel_ext, marker));
				int nRead = sender.Receive(buffer);
				f = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			freq = f;
		}

		public void GetMarkerAmplitude(int channel_ext, int marker, out float amplitude)
		{
			float amp = 0;
			// The marker index is the second field, as in GetMarkerFrequency.
			if (analyzer != null) analyzer.GetMarkerAmplitude(channel_ext, marker, out amp);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetMarkerAmplitude {0},{1}", channel_ext, marker));
				int nRead = sender.Receive(buffer);
				amp = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			amplitude = amp;
		}

		public void ConvertTimeToSample(int channel, float time_seconds, out uint sample)
		{
			uint samp = 0;
			// The time is formatted invariantly going out, and the sample comes back parsed as a
			// uint, e.g. 0.5 s sent as "ConvertTimeToSample*0,0.5".
			if (analyzer != null) analyzer.ConvertTimeToSample(channel, time_seconds, out samp);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format(CultureInfo.InvariantCulture, "ConvertTimeToSample {0},{1}", channel, time_seconds));
				int nRead = sender.Receive(buffer);
				samp = uint.Parse(Encoding.ASCII.GetString(buffer, 0, nRead));
			}
			sample = samp;
		}

		public void ConvertSampleToTime(int channel, uint sample, out float time_seconds)
		{
			float sec = 0;
			// The reverse of ConvertTimeToSample: a uint goes out and a float comes back.
			if (analyzer != null) analyzer.ConvertSampleToTime(channel, sample, out sec);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("ConvertSampleToTime {0},{1}", channel, sample));
				int nRead = sender.Receive(buffer);
				sec = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			time_seconds = sec;
		}

		public void GetTimeSeriesValueFromTime(int channel, float time_seconds, out float value)
		{
			float datum = 0;
			// Reads one value of the time series at the given time; a reply that isn't a number
			// throws FormatException.
			if (analyzer != null) analyzer.GetTimeSeriesValueFromTime(channel, time_seconds, out datum);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetTimeSeriesValueFromTime {0},{1}", channel, time_seconds));
				int nRead = sender.Receive(buffer);
				datum = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			value = datum;
		}

		public void GetTimeSeriesValueFromSample(int channel, uint sample, out float value)
		{
			float datum = 0;
			// The sample index goes out as plain digits, e.g.
			// "GetTimeSeriesValueFromSample*0,1000".
			if (analyzer != null) analyzer.GetTimeSeriesValueFromSample(channel, sample, out datum);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetTimeSeriesValueFromSample {0},{1}", channel, sample));
				int nRead = sender.Receive(buffer);
				datum = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			value = datum;
		}

		public void GetMaxTimeSeriesValueInSegment(int channel, uint startSample, uint stopSample, out float value)
		{
			float datum = 0;
			// Both segment bounds are sent; the result is one float parsed from the reply.
			if (analyzer != null) analyzer.GetMaxTimeSeriesValueInSegment(channel, startSample, stopSample, out datum);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetMaxTimeSeriesValueInSegment {0},{1},{2}", channel, startSample, stopSample));
				int nRead = sender.Receive(buffer);
				datum = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			value = datum;
		}

		public void GetMinTimeSeriesValueInSegment(int channel, uint startSample, uint stopSample, out float value)
		{
			float datum = 0;
			// Same message layout as GetMaxTimeSeriesValueInSegment, under its own command name.
			if (analyzer != null) analyzer.GetMinTimeSeriesValueInSegment(channel, startSample, stopSample, out datum);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetMinTimeSeriesValueInSegment {0},{1},{2}", channel, startSample, stopSample));
				int nRead = sender.Receive(buffer);
				datum = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			value = datum;
		}

		public void GetTimeSeriesFromFile(int channel, ref float[] psaTimes, ref float[] psaData)
		{
			// Both arrays start empty, so the copies below give length-0 outputs when neither path
			// exists. The COM call takes untyped Array references and replaces them. The socket
			// path reads the times array and then the data array, in the order the server sends
			// them.
			Array array1 = new float[0];
			Array array2 = new float[0];
			if (analyzer != null) analyzer.GetTimeSeriesFromFile(channel, ref array1, ref array2);
			else if (sender != null)
			{
				SendCall(String.Format("GetTimeSeriesFromFile {0}", channel));
				array1 = ReceiveArrayOfFloat();
				array2 = ReceiveArrayOfFloat();
			}
			// The caller's arrays are replaced with new float[] copies of matching length rather
			// than filled in place.
			psaTimes = new float[array1.Length];
			Array.Copy(array1, psaTimes, array1.Length);
			psaData = new float[array2.Length];
			Array.Copy(array2, psaData, array2.Length);
		}

		public void GetTimeSeriesFromFileSegmentSample(int channel, uint startSample, uint stopSample, ref float[] psaTimes, ref float[] psaData)
		{
			Array array1 = new float[0];
			Array array2 = new float[0];
			// Same flow as GetTimeSeriesFromFile, with the segment bounds as sample numbers.
			if (analyzer != null) analyzer.GetTimeSeriesFromFileSegmentSample(channel, startSample, stopSample, ref array1, ref array2);
			else if (sender != null)
			{
				// Two ReceiveArrayOfFloat calls follow, one per returned array, times first.
				SendCall(String.Format("GetTimeSeriesFromFileSegmentSample {0},{1},{2}", channel, startSample, stopSample));
				array1 = ReceiveArrayOfFloat();
				array2 = ReceiveArrayOfFloat();
			}
			psaTimes = new float[array1.Length];
			Array.Copy(array1, psaTimes, array1.Length);
			psaData = new float[array2.Length];
			Array.Copy(array2, psaData, array2.Length);
		}

		public void GetTimeSeriesFromFileSegmentTime(int channel, float startSecs, float stopSecs, ref float[] psaTimes, ref float[] psaData)
		{
			Array array1 = new float[0];
			Array array2 = new float[0];
			// The time-bounded variant; its float bounds are formatted invariantly before sending.
			if (analyzer != null) analyzer.GetTimeSeriesFromFileSegmentTime(channel, startSecs, stopSecs, ref array1, ref array2);
			else if (sender != null)
			{
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetTimeSeriesFromFileSegmentTime {0},{1},{2}", channel, startSecs, stopSecs));
				array1 = ReceiveArrayOfFloat();
				array2 = ReceiveArrayOfFloat();
			}
			// Output arrays are sized from what came back, so their lengths can differ if the two
			// replies differ.
			psaTimes = new float[array1.Length];
			Array.Copy(array1, psaTimes, array1.Length);
			psaData = new float[array2.Length];
			Array.Copy(array2, psaData, array2.Length);
		}

		/// SPECTRUM
		public void GetSpectrumMinFrequency(int channel_ext, out float freq)
		{
			float f = 0;
			// Only the channel is sent, e.g. "GetSpectrumMinFrequency*0".
			if (analyzer != null) analyzer.GetSpectrumMinFrequency(channel_ext, out f);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetSpectrumMinFrequency {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				f = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			freq = f;
		}

		public void GetSpectrumMaxFrequency(int channel_ext, out float freq)
		{
			float f = 0;
			// Same cycle as GetSpectrumMinFrequency, under its own command name.
			if (analyzer != null) analyzer.GetSpectrumMaxFrequency(channel_ext, out f);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetSpectrumMaxFrequency {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				f = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			freq = f;
		}

		public void GetSpectrumValue(int channel_ext, float freqHz, out float value)
		{
			float datum = 0;
			// The frequency is formatted invariantly, e.g. 1000.5 Hz sends
			// "GetSpectrumValue*0,1000.5".
			if (analyzer != null) analyzer.GetSpectrumValue(channel_ext, freqHz, out datum);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetSpectrumValue {0},{1}", channel_ext, freqHz));
				int nRead = sender.Receive(buffer);
				datum = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			value = datum;
		}

		public void GetSpectrum(int channel, ref float[] psaFrequencies, ref float[] psaData)
		{
			Array array1 = new float[0];
			Array array2 = new float[0];
			// Frequencies are read first and data second, and they are copied into the outputs in
			// that order.
			if (analyzer != null) analyzer.GetSpectrum(channel, ref array1, ref array2);
			else if (sender != null)
			{
				SendCall(String.Format("GetSpectrum {0}", channel));
				array1 = ReceiveArrayOfFloat();
				array2 = ReceiveArrayOfFloat();
			}
			psaFrequencies = new float[array1.Length];
			Array.Copy(array1, psaFrequencies, array1.Length);
			psaData = new float[array2.Length];
			Array.Copy(array2, psaData, array2.Length);
		}

		public void GetSpectrumInSpan(int channel_ext, float startHz, float stopHz, ref float[] psaFrequencies, ref float[] psaData)
		{
			Array array1 = new float[0];
			Array array2 = new float[0];
			// The span bounds go out invariantly, then two arrays come back as in GetSpectrum.
			if (analyzer != null) analyzer.GetSpectrumInSpan(channel_ext, startHz, stopHz, ref array1, ref array2);
			else if (sender != null)
			{
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetSpectrumInSpan {0},{1},{2}", channel_ext, startHz, stopHz));
				array1 = ReceiveArrayOfFloat();
				array2 = ReceiveArrayOfFloat();
			}
			psaFrequencies = new float[array1.Length];
			Array.Copy(array1, psaFrequencies, array1.Length);
			psaData = new float[array2.Length];
			Array.Copy(array2, psaData, array2.Length);
		}

		public void GetPeakHoldSpectrumValue(int channel_ext, float freqHz, out float value)
		{
			float datum = 0;
			// The peak-hold counterpart of GetSpectrumValue, with the same single-read reply.
			if (analyzer != null) analyzer.GetPeakHoldSpectrumValue(channel_ext, freqHz, out datum);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetPeakHoldSpectrumValue {0},{1}", channel_ext, freqHz));
				int nRead = sender.Receive(buffer);
				datum = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			value = datum;
		}

		public void GetPeakHoldSpectrum(int channel, ref float[] psaFrequencies, ref float[] psaData)
		{
			Array array1 = new float[0];
			Array array2 = new float[0];
			// Returns two empty arrays when neither path exists, as the other array methods do.
			if (analyzer != null) analyzer.GetPeakHoldSpectrum(channel, ref array1, ref array2);
			else if (sender != null)
			{
				SendCall(String.Format("GetPeakHoldSpectrum {0}", channel));
				array1 = ReceiveArrayOfFloat();
				array2 = ReceiveArrayOfFloat();
			}
			psaFrequencies = new float[array1.Length];
			Array.Copy(array1, psaFrequencies, array1.Length);
			psaData = new float[array2.Length];
			Array.Copy(array2, psaData, array2.Length);
		}

		public void GetPeakHoldSpectrumInSpan(int channel_ext, float startHz, float stopHz, ref float[] psaFrequencies, ref float[] psaData)
		{
			Array array1 = new float[0];
			Array array2 = new float[0];
			// Same flow as GetSpectrumInSpan, reading the peak-hold spectrum.
			if (analyzer != null) analyzer.GetPeakHoldSpectrumInSpan(channel_ext, startHz, stopHz, ref array1, ref array2);
			else if (sender != null)
			{
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetPeakHoldSpectrumInSpan {0},{1},{2}", channel_ext, startHz, stopHz));
				array1 = ReceiveArrayOfFloat();
				array2 = ReceiveArrayOfFloat();
			}
			psaFrequencies = new float[array1.Length];
			Array.Copy(array1, psaFrequencies, array1.Length);
			psaData = new float[array2.Length];
			Array.Copy(array2, psaData, array2.Length);
		}

		// PHASE
		public void GetPhaseValue(int channel_ext, float freqHz, out float value)
		{
			float datum = 0;
			// Returns the phase at one frequency, with the frequency formatted invariantly.
			if (analyzer != null) analyzer.GetPhaseValue(channel_ext, freqHz, out datum);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetPhaseValue {0},{1}", channel_ext, freqHz));
				int nRead = sender.Receive(buffer);
				datum = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			value = datum;
		}

		public void GetPhase(int channel, ref float[] psaFrequencies, ref float[] psaData)
		{
			Array array1 = new float[0];
			Array array2 = new float[0];
			// Frequencies, then phase data, each received as its own length-prefixed block.
			if (analyzer != null) analyzer.GetPhase(channel, ref array1, ref array2);
			else if (sender != null)
			{
				SendCall(String.Format("GetPhase {0}", channel));
				array1 = ReceiveArrayOfFloat();
				array2 = ReceiveArrayOfFloat();
			}
			psaFrequencies = new float[array1.Length];
			Array.Copy(array1, psaFrequencies, array1.Length);
			psaData = new float[array2.Length];
			Array.Copy(array2, psaData, array2.Length);
		}

		public void GetPhaseInSpan(int channel, float startHz, float stopHz, ref float[] psaFrequencies, ref float[] psaData)
		{
			Array array1 = new float[0];
			Array array2 = new float[0];
			// The span-limited form of GetPhase; three fields go out before the two arrays are
			// read.
			if (analyzer != null) analyzer.GetPhaseInSpan(channel, startHz, stopHz, ref array1, ref array2);
			else if (sender != null)
			{
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetPhaseInSpan {0},{1},{2}", channel, startHz, stopHz));
				array1 = ReceiveArrayOfFloat();
				array2 = ReceiveArrayOfFloat();
			}
			psaFrequencies = new float[array1.Length];
			Array.Copy(array1, psaFrequencies, array1.Length);
			psaData = new float[array2.Length];
			Array.Copy(array2, psaData, array2.Length);
		}

		public void GetLeqValues(int channel, out float LeqT, out float Leq, out float Lsel, out float Lpk, out float Lmax, out float Lmin, out float L10, out float L50, out float L90)
		{
			// Zeroing all nine first keeps every out parameter assigned when neither path exists.
			LeqT = L90 = L50 = L10 = Lmin = Lmax = Lpk = Lsel = Leq = 0.0F;
			if (analyzer != null) analyzer.GetLeqValues(channel, out LeqT, out Leq, out Lsel, out Lpk, out Lmax, out Lmin, out L10, out L50, out L90);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetLeqValues {0}", channel));
				int nRead = sender.Receive(buffer);
				string leqs = Encoding.ASCII.GetString(buffer, 0, nRead);

				// The reply is one comma-separated line of nine fields, with values[0] going to
				// LeqT and values[8] to L90 in parameter order. Fewer than nine fields makes the
				// indexing throw IndexOutOfRangeException, and the fields already parsed keep
				// their values.
				string[] values = leqs.Split(',');
				LeqT = float.Parse(values[0], CultureInfo.InvariantCulture);
				Leq = float.Parse(values[1], CultureInfo.InvariantCulture);
				Lsel = float.Parse(values[2], CultureInfo.InvariantCulture);
				Lpk = float.Parse(values[3], CultureInfo.InvariantCulture);
				Lmax = float.Parse(values[4], CultureInfo.InvariantCulture);
				Lmin = float.Parse(values[5], CultureInfo.InvariantCulture);
				L10 = float.Parse(values[6], CultureInfo.InvariantCulture);
				L50 = float.Parse(values[7], CultureInfo.InvariantCulture);
				L90 = float.Parse(values[8], CultureInfo.InvariantCulture);
			}
		}

		public void IsRunning(out int runStatus)
		{
			int status = 0;
			// Sent without arguments as "IsRunning*", and the reply is parsed as an integer
			// status.
			if (analyzer != null) analyzer.IsRunning(out status);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall("IsRunning");
				int nRead = sender.Receive(buffer);
				status = int.Parse(Encoding.ASCII.GetString(buffer, 0, nRead));
			}
			runStatus = status;
		}

		/* SetSamplingRate, SetSamplingPrecision and SetFFTsize let you change key inputs affecting the 
		 * frequency resolution, bandwidth and background noise level. */
		public void SetSamplingRate(int rate)
		{
			// The rate goes out as an integer, e.g. "SetSamplingRate*48000".
			if (analyzer != null) analyzer.SetSamplingRate(rate);
			else if (sender != null) SendCall(String.Format("SetSamplingRate {0}", rate));
		}

		public void SetSamplingPrecision(int bits)
		{
			// The bit count goes out as an integer, e.g. "SetSamplingPrecision*24".
			if (analyzer != null) analyzer.SetSamplingPrecision(bits);
			else if (sender != null) SendCall(String.Format("SetSamplingPrecision {0}", bits));
		}

		public void SetFFTsize(int channel, int fft_size)
		{
			// SetFFTsize(0, 4096) sends "SetFFTsize*0,4096".
			if (analyzer != null) analyzer.SetFFTsize(channel, fft_size);
			else if (sender != null) SendCall(String.Format("SetFFTsize {0},{1}", channel, fft_size));
		}

		// SetSmoothingWindow, SetAverageMode and SetAverageType allow you to 
		// control the windowing and averaging methods
		public void SetSmoothingWindow(int channel, int window)
		{
			// The window code goes out as an integer after the channel.
			if (analyzer != null) analyzer.SetSmoothingWindow(channel, window);
			else if (sender != null) SendCall(String.Format("SetSmoothingWindow {0},{1}", channel, window));
		}

		public void SetAverageMode(int channel, int mode)
		{
			// SetAverageMode(0, 1) sends "SetAverageMode*0,1".
			if (analyzer != null) analyzer.SetAverageMode(channel, mode);
			else if (sender != null) SendCall(String.Format("SetAverageMode {0},{1}", channel, mode));
		}

		public void SetAverageType(int channel, int type)
		{
			// SetAverageType(0, 2) sends "SetAverageType*0,2".
			if (analyzer != null) analyzer.SetAverageType(channel, type);
			else if (sender != null) SendCall(String.Format("SetAverageType {0},{1}", channel, type));
		}

		public void EnablePSD(int channel)
		{
			// Only the channel is sent, e.g. "EnablePSD*0".
			if (analyzer != null) analyzer.EnablePSD(channel);
			else if (sender != null) SendCall(String.Format("EnablePSD {0}", channel));
		}

		public void DisablePSD(int channel)
		{
			// The counterpart of EnablePSD, e.g. "DisablePSD*0".
			if (analyzer != null) analyzer.DisablePSD(channel);
			else if (sender != null) SendCall(String.Format("DisablePSD {0}", channel));
		}

		public void SetSpectrumWeighting(int channel, int weight)
		{
			// The weighting code is forwarded unchecked.
			if (analyzer != null) analyzer.SetSpectrumWeighting(channel, weight);
			else if (sender != null) SendCall(String.Format("SetSpectrumWeighting {0},{1}", channel, weight));
		}

		public void SetTotalPowerWeighting(int channel, int weight)
		{
			// The same layout as SetSpectrumWeighting, under its own command name.
			if (analyzer != null) analyzer.SetTotalPowerWeighting(channel, weight);
			else if (sender != null) SendCall(String.Format("SetTotalPowerWeighting {0},{1}", channel, weight));
		}

		public void ClearSpectrum(int channel_ext)
		{
			// ClearSpectrum(0) sends "ClearSpectrum*0".
			if (analyzer != null) analyzer.ClearSpectrum(channel_ext);
			else if (sender != null) SendCall(String.Format("ClearSpectrum {0}", channel_ext));
		}

		public void ClearPeakHoldSpectrum(int channel_ext)
		{
			// ClearPeakHoldSpectrum(0) sends "ClearPeakHoldSpectrum*0".
			if (analyzer != null) analyzer.ClearPeakHoldSpectrum(channel_ext);
			else if (sender != null) SendCall(String.Format("ClearPeakHoldSpectrum {0}", channel_ext));
		}

		// SetAmplitudeScaleType, SetFrequencyScaleType SetSpectrumPlotFrequencySpan and SetSpectrumPlotTop  
		// let you control the plot display options
		public void SetAmplitudeScaleType(int channel, int type)
		{
			// SetAmplitudeScaleType(0, 1) sends "SetAmplitudeScaleType*0,1".
			if (analyzer != null) analyzer.SetAmplitudeScaleType(channel, type);
			else if (sender != null) SendCall(String.Format("SetAmplitudeScaleType {0},{1}", channel, type));
		}

		public void SetFrequencyScaleType(int channel, int type, int octave_number)
		{
			// Three integer fields; octave_number is sent even when the type does not use it.
			if (analyzer != null) analyzer.SetFrequencyScaleType(channel, type, octave_number);
			else if (sender != null) SendCall(String.Format("SetFrequencyScaleType {0},{1},{2}", channel, type, octave_number));
		}

		public void SetSpectrumPlotFrequencySpan(int channel_ext, float freq_start, float freq_stop)
		{
			// The span ends are formatted invariantly, e.g.
			// "SetSpectrumPlotFrequencySpan*0,20,20000".
			if (analyzer != null) analyzer.SetSpectrumPlotFrequencySpan(channel_ext, freq_start, freq_stop);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "SetSpectrumPlotFrequencySpan {0},{1},{2}", channel_ext, freq_start, freq_stop));
		}

		public void SetSpectrumPlotTop(int channel_ext, float plot_top)
		{
			// A plot top of 10.5 goes out as "SetSpectrumPlotTop*0,10.5".
			if (analyzer != null) analyzer.SetSpectrumPlotTop(channel_ext, plot_top);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "SetSpectrumPlotTop {0},{1}", channel_ext, plot_top));
		}

		public void SetSpectrumPlotRange(int channel_ext, float plot_range) // set amplitude display range
		{
			// The range is formatted invariantly, like the plot top.
			if (analyzer != null) analyzer.SetSpectrumPlotRange(channel_ext, plot_range);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "SetSpectrumPlotRange {0},{1}", channel_ext, plot_range));
		}

		public void SetSpectrumPlotGraphType(int channel_ext, float graph_type)
		{
			// graph_type is a float here and is formatted invariantly, so a value of 2 goes out as
			// "2".
			if (analyzer != null) analyzer.SetSpectrumPlotGraphType(channel_ext, graph_type);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "SetSpectrumPlotGraphType {0},{1}", channel_ext, graph_type));
		}

		public void Trigger()
		{
			// Wire text "Trigger*".
			if (analyzer != null) analyzer.Trigger();
			else if (sender != null) SendCall("Trigger");
		}

		public void TriggerEnable()
		{
			// Wire text "TriggerEnable*".
			if (analyzer != null) analyzer.TriggerEnable();
			else if (sender != null) SendCall("TriggerEnable");
		}

		public void TriggerDisable()
		{
			// Wire text "TriggerDisable*".
			if (analyzer != null) analyzer.TriggerDisable();
			else if (sender != null) SendCall("TriggerDisable");
		}

		public void OpenPlot(int channel_ext, int plot_type)
		{
			// OpenPlot(0, 1) sends "OpenPlot*0,1".
			if (analyzer != null) analyzer.OpenPlot(channel_ext, plot_type);
			else if (sender != null) SendCall(String.Format("OpenPlot {0},{1}", channel_ext, plot_type));
		}

		public void ClosePlot(int channel_ext, int plot_type)
		{
			// Same layout as OpenPlot: channel first, then plot type.
			if (analyzer != null) analyzer.ClosePlot(channel_ext, plot_type);
			else if (sender != null) SendCall(String.Format("ClosePlot {0},{1}", channel_ext, plot_type));
		}

		public void MinimizeApplication()
		{
			// The window commands take no arguments, so each goes out as its name followed by '*'.
			if (analyzer != null) analyzer.MinimizeApplication();
			else if (sender != null) SendCall("MinimizeApplication");
		}

		public void MaximizeApplication()
		{
			// Wire text "MaximizeApplication*".
			if (analyzer != null) analyzer.MaximizeApplication();
			else if (sender != null) SendCall("MaximizeApplication");
		}

		public void RestoreApplication()
		{
			// Wire text "RestoreApplication*".
			if (analyzer != null) analyzer.RestoreApplication();
			else if (sender != null) SendCall("RestoreApplication");
		}

		public void HideApplication()
		{
			// Wire text "HideApplication*".
			if (analyzer != null) analyzer.HideApplication();
			else if (sender != null) SendCall("HideApplication");
		}

		public void ShowApplication()
		{
			// Wire text "ShowApplication*".
			if (analyzer != null) analyzer.ShowApplication();
			else if (sender != null) SendCall("ShowApplication");
		}

		/// GENERATOR
		public void OpenGenerator()
		{
			// Wire text "OpenGenerator*".
			if (analyzer != null) analyzer.OpenGenerator();
			else if (sender != null) SendCall("OpenGenerator");
		}

		public void CloseGenerator()
		{
			// Wire text "CloseGenerator*".
			if (analyzer != null) analyzer.CloseGenerator();
			else if (sender != null) SendCall("CloseGenerator");
		}

		public void SetRunControl(int run_mode, int fft_limit, float time_limit_secs, float start_delay_secs)
		{
			// Mixes integers and floats; the invariant culture covers the two floats, so (1, 100,
			// 10.5, 0) sends "SetRunControl*1,100,10.5,0".
			if (analyzer != null) analyzer.SetRunControl(run_mode, fft_limit, time_limit_secs, start_delay_secs);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "SetRunControl {0},{1},{2},{3}", run_mode, fft_limit, time_limit_secs, start_delay_secs));
		}

		// segment editing commands
		public void FileCutTime(int channel, float start_seconds, float stop_seconds)
		{
			// Cuts the given time range, with both bounds formatted invariantly.
			if (analyzer != null) analyzer.FileCutTime(channel, start_seconds, stop_seconds);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "FileCutTime {0},{1},{2}", channel, start_seconds, stop_seconds));
		}

		public void FileCutSamples(int channel, int start_sample, int stop_sample)
		{
			// The sample bounds here are signed ints, unlike the uint bounds used by the segment
			// play and filter commands.
			if (analyzer != null) analyzer.FileCutSamples(channel, start_sample, stop_sample);
			else if (sender != null) SendCall(String.Format("FileCutSamples {0},{1},{2}", channel, start_sample, stop_sample));
		}

		public void FileCopyTime(int channel, float start_seconds, float stop_seconds)
		{
			// FileCopyTime(0, 1, 2.5) sends "FileCopyTime*0,1,2.5".
			if (analyzer != null) analyzer.FileCopyTime(channel, start_seconds, stop_seconds);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "FileCopyTime {0},{1},{2}", channel, start_seconds, stop_seconds));
		}

		public void FileCopySamples(int channel, int start_sample, int stop_sample)
		{
			// Signed sample bounds, as in FileCutSamples.
			if (analyzer != null) analyzer.FileCopySamples(channel, start_sample, stop_sample);
			else if (sender != null) SendCall(String.Format("FileCopySamples {0},{1},{2}", channel, start_sample, stop_sample));
		}

		public void FilePasteTime(int channel, float paste_position_seconds)
		{
			// A single float position follows the channel.
			if (analyzer != null) analyzer.FilePasteTime(channel, paste_position_seconds);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "FilePasteTime {0},{1}", channel, paste_position_seconds));
		}

		public void FilePasteSamples(int channel, int paste_position_sample)
		{
			// FilePasteSamples(0, 48000) sends "FilePasteSamples*0,48000".
			if (analyzer != null) analyzer.FilePasteSamples(channel, paste_position_sample);
			else if (sender != null) SendCall(String.Format("FilePasteSamples {0},{1}", channel, paste_position_sample));
		}

		public void FileMuteTime(int channel, float start_seconds, float stop_seconds)
		{
			// Same three-field layout as FileCutTime.
			if (analyzer != null) analyzer.FileMuteTime(channel, start_seconds, stop_seconds);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "FileMuteTime {0},{1},{2}", channel, start_seconds, stop_seconds));
		}

		public void FileMuteSamples(int channel, int start_sample, int stop_sample)
		{
			// Same three-field layout as FileCutSamples.
			if (analyzer != null) analyzer.FileMuteSamples(channel, start_sample, stop_sample);
			else if (sender != null) SendCall(String.Format("FileMuteSamples {0},{1},{2}", channel, start_sample, stop_sample));
		}

		public void SetGeneratorFreq(int channel_sig, float freqHz)
		{
			// A frequency of 997.5 Hz goes out as "SetGeneratorFreq*0,997.5".
			if (analyzer != null) analyzer.SetGeneratorFreq(channel_sig, freqHz);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "SetGeneratorFreq {0},{1}", channel_sig, freqHz));
		}

		/*
		 *  GetComplexSpectrum, GetComplexSpectrumInSpan return the frequencies together with the
		 *  real and imaginary parts of the spectrum.
		*/
		public void GetComplexSpectrum(int channel_ext, ref float[] psaFrequencies, ref float[] psaDataR, ref float[] psaDataI)
		{
			// Three arrays start empty, so all three outputs are length 0 when neither path
			// exists.
			Array array1 = new float[0];
			Array array2 = new float[0];
			Array array3 = new float[0];
			if (analyzer != null) analyzer.GetComplexSpectrum(channel_ext, ref array1, ref array2, ref array3);
			else if (sender != null)
			{
				// Three blocks follow, read in the order frequencies, real parts, imaginary parts.
				SendCall(String.Format("GetComplexSpectrum {0}", channel_ext));
				array1 = ReceiveArrayOfFloat();
				array2 = ReceiveArrayOfFloat();
				array3 = ReceiveArrayOfFloat();
			}
			// Each output gets its own new array, sized from its matching block.
			psaFrequencies = new float[array1.Length];
			Array.Copy(array1, psaFrequencies, array1.Length);
			psaDataR = new float[array2.Length];
			Array.Copy(array2, psaDataR, array2.Length);
			psaDataI = new float[array3.Length];
			Array.Copy(array3, psaDataI, array3.Length);
		}

		public void GetComplexSpectrumInSpan(int channel_ext, float startHz, float stopHz,
			ref float[] psaFrequencies, ref float[] psaDataR, ref float[] psaDataI)
		{
			Array array1 = new float[0];
			Array array2 = new float[0];
			Array array3 = new float[0];
			// The same three-array flow as GetComplexSpectrum, limited to the given frequency
			// span.
			if (analyzer != null) analyzer.GetComplexSpectrumInSpan(channel_ext, startHz, stopHz, ref array1, ref array2, ref array3);
			else if (sender != null)
			{
				// The span bounds are formatted invariantly before the three arrays are read.
				SendCall(String.Format(CultureInfo.InvariantCulture, "GetComplexSpectrumInSpan {0},{1},{2}", channel_ext, startHz, stopHz));
				array1 = ReceiveArrayOfFloat();
				array2 = ReceiveArrayOfFloat();
				array3 = ReceiveArrayOfFloat();
			}
			psaFrequencies = new float[array1.Length];
			Array.Copy(array1, psaFrequencies, array1.Length);
			psaDataR = new float[array2.Length];
			Array.Copy(array2, psaDataR, array2.Length);
			psaDataI = new float[array3.Length];
			Array.Copy(array3, psaDataI, array3.Length);
		}

		// THRESHOLD SETTING
		public void SetTriggerThreshold(float threshold_pct)
		{
			// Only the threshold is sent, e.g. 12.5 goes out as "SetTriggerThreshold*12.5".
			if (analyzer != null) analyzer.SetTriggerThreshold(threshold_pct);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "SetTriggerThreshold {0}", threshold_pct));
		}

		// HARDCOPY
		public void WritePlotToBitmapFile(int channel_ext, int plot_type, string bmp_filename)
		{
			// The bitmap file name is the last field, after channel and plot type.
			if (analyzer != null) analyzer.WritePlotToBitmapFile(channel_ext, plot_type, bmp_filename);
			else if (sender != null) SendCall(String.Format("WritePlotToBitmapFile {0},{1},{2}", channel_ext, plot_type, bmp_filename));
		}

		// OVERLAYS
		public void SetOverlay(int channel_ext, int overlay_index, int create_from_peak_hold, string szLegend)
		{
			// The legend text is appended last, as the fourth field, unchanged.
			if (analyzer != null) analyzer.SetOverlay(channel_ext, overlay_index, create_from_peak_hold, szLegend);
			else if (sender != null) SendCall(String.Format("SetOverlay {0},{1},{2},{3}", channel_ext, overlay_index, create_from_peak_hold, szLegend));
		}

		public void ShowOverlay(int channel_ext, int overlay_index)
		{
			// ShowOverlay(0, 2) sends "ShowOverlay*0,2".
			if (analyzer != null) analyzer.ShowOverlay(channel_ext, overlay_index);
			else if (sender != null) SendCall(String.Format("ShowOverlay {0},{1}", channel_ext, overlay_index));
		}

		public void HideOverlay(int channel_ext, int overlay_index)
		{
			// Same layout as ShowOverlay, under its own command name.
			if (analyzer != null) analyzer.HideOverlay(channel_ext, overlay_index);
			else if (sender != null) SendCall(String.Format("HideOverlay {0},{1}", channel_ext, overlay_index));
		}

		public void SaveOverlay(int channel_ext, int overlay_index, string ovl_filename)
		{
			// The overlay file name follows the channel and index.
			if (analyzer != null) analyzer.SaveOverlay(channel_ext, overlay_index, ovl_filename);
			else if (sender != null) SendCall(String.Format("SaveOverlay {0},{1},{2}", channel_ext, overlay_index, ovl_filename));
		}

		public void LoadOverlay(int channel_ext, int overlay_index, string ovl_filename)
		{
			// Same three-field layout as SaveOverlay.
			if (analyzer != null) analyzer.LoadOverlay(channel_ext, overlay_index, ovl_filename);
			else if (sender != null) SendCall(String.Format("LoadOverlay {0},{1},{2}", channel_ext, overlay_index, ovl_filename));
		}

		// DIGITAL I/O LINES
		public void GetDigitalInputLineState(out uint pwLineState)
		{
			uint wState = 0;
			// No arguments, so the message is "GetDigitalInputLineState*"; the reply is parsed as
			// a uint.
			if (analyzer != null) analyzer.GetDigitalInputLineState(out wState);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall("GetDigitalInputLineState");
				int nRead = sender.Receive(buffer);
				wState = uint.Parse(Encoding.ASCII.GetString(buffer, 0, nRead));
			}
			pwLineState = wState;
		}

		public void SetDigitalOutputLineState(uint wLineState)
		{
			// The line state goes out as plain unsigned digits.
			if (analyzer != null) analyzer.SetDigitalOutputLineState(wLineState);
			else if (sender != null) SendCall(String.Format("SetDigitalOutputLineState {0}", wLineState));
		}

		public void FileBuildSpectrogramPlot(int channel, float start_seconds, float stop_seconds)
		{
			// The spectrogram time range is formatted invariantly.
			if (analyzer != null) analyzer.FileBuildSpectrogramPlot(channel, start_seconds, stop_seconds);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "FileBuildSpectrogramPlot {0},{1},{2}", channel, start_seconds, stop_seconds));
		}

		public void FileBuildSurfacePlot(int channel, float start_seconds, float stop_seconds)
		{
			// Same three-field layout as FileBuildSpectrogramPlot.
			if (analyzer != null) analyzer.FileBuildSurfacePlot(channel, start_seconds, stop_seconds);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "FileBuildSurfacePlot {0},{1},{2}", channel, start_seconds, stop_seconds));
		}

		// 'Time Series' display of graphical information
		public void SetTimeSeriesPlotTimeSpan(int channel, float start_seconds, float stop_seconds)
		{
			// The start and stop seconds go out invariantly, e.g.
			// "SetTimeSeriesPlotTimeSpan*0,0,2.5".
			if (analyzer != null) analyzer.SetTimeSeriesPlotTimeSpan(channel, start_seconds, stop_seconds);
			else if (sender != null) SendCall(String.Format(CultureInfo.InvariantCulture, "SetTimeSeriesPlotTimeSpan {0},{1},{2}", channel, start_seconds, stop_seconds));
		}

		// printing commands
		public void PrintPlot(int channel_ext, int plot_type)
		{
			// PrintPlot(0, 1) sends "PrintPlot*0,1".
			if (analyzer != null) analyzer.PrintPlot(channel_ext, plot_type);
			else if (sender != null) SendCall(String.Format("PrintPlot {0},{1}", channel_ext, plot_type));
		}

		public void WriteSpectrumToTextFile(int channel_ext, string txt_filename, int bCreateFromPeakHold)
		{
			// The file name sits in the middle here, between the channel and the peak-hold flag.
			if (analyzer != null) analyzer.WriteSpectrumToTextFile(channel_ext, txt_filename, bCreateFromPeakHold);
			else if (sender != null) SendCall(String.Format("WriteSpectrumToTextFile {0},{1},{2}", channel_ext, txt_filename, bCreateFromPeakHold));
		}

		// THD vs Freq programming calls
		public void OpenTHDvsFreq()
		{
			// The THD vs frequency commands without arguments go out as their name followed by
			// '*'.
			if (analyzer != null) analyzer.OpenTHDvsFreq();
			else if (sender != null) SendCall("OpenTHDvsFreq");
		}

		public void RunTHDvsFreq()
		{
			// Wire text "RunTHDvsFreq*".
			if (analyzer != null) analyzer.RunTHDvsFreq();
			else if (sender != null) SendCall("RunTHDvsFreq");
		}

		public void SaveTHDvsFreq(string thd_filename)
		{
			// Concatenated like LoadConfig, so the name follows '*' directly.
			if (analyzer != null) analyzer.SaveTHDvsFreq(thd_filename);
			else if (sender != null) SendCall("SaveTHDvsFreq " + thd_filename);
		}

		public void CloseTHDvsFreq()
		{
			// Wire text "CloseTHDvsFreq*".
			if (analyzer != null) analyzer.CloseTHDvsFreq();
			else if (sender != null) SendCall("CloseTHDvsFreq");
		}

		// Load a multi-tone generator file for the signal channel
		public void LoadGeneratorMultiToneFile(int channel_sig, string szTonesFilename)
		{
			// The tones file name follows the signal channel unchanged.
			if (analyzer != null) analyzer.LoadGeneratorMultiToneFile(channel_sig, szTonesFilename);
			else if (sender != null) SendCall(String.Format("LoadGeneratorMultiToneFile {0},{1}", channel_sig, szTonesFilename));
		}

		public void SetMetadata(int channel, string szMetadata)
		{
			// The metadata text follows the channel as raw text.
			if (analyzer != null) analyzer.SetMetadata(channel, szMetadata);
			else if (sender != null) SendCall(String.Format("SetMetadata {0},{1}", channel, szMetadata));
		}

		public void GetMetadata(int channel, out string szMetadata)
		{
			string s = string.Empty;
			// The COM call fills s through a ref parameter that starts empty. The socket path
			// keeps the raw reply text, at most 1024 bytes from one Receive, without parsing.
			if (analyzer != null) analyzer.GetMetadata(channel, ref s);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetMetadata {0}", channel));
				int nRead = sender.Receive(buffer);
				s = Encoding.ASCII.GetString(buffer, 0, nRead);
			}
			szMetadata = s;
		}

		public void GetTriggerCount(out uint trig_count)
		{
			uint count = 0;
			// Parsed as a uint; returns 0 when neither path exists.
			if (analyzer != null) analyzer.GetTriggerCount(out count);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall("GetTriggerCount");
				int nRead = sender.Receive(buffer);
				count = uint.Parse(Encoding.ASCII.GetString(buffer, 0, nRead));
			}
			trig_count = count;
		}

		public void GetMaxValueInTriggerSeries(int channel, out float value)
		{
			float datum = 0;
			// Same cycle as the other single-float getters.
			if (analyzer != null) analyzer.GetMaxValueInTriggerSeries(channel, out datum);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetMaxValueInTriggerSeries {0}", channel));
				int nRead = sender.Receive(buffer);
				datum = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			value = datum;
		}

		public void GetMinValueInTriggerSeries(int channel, out float value)
		{
			float datum = 0;
			// Same message layout as GetMaxValueInTriggerSeries, under its own command name.
			if (analyzer != null) analyzer.GetMinValueInTriggerSeries(channel, out datum);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetMinValueInTriggerSeries {0}", channel));
				int nRead = sender.Receive(buffer);
				datum = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			value = datum;
		}

		public void GetTriggerTimeSeries(int channel, ref float[] psaTimes, ref float[] psaData)
		{
			Array array1 = new float[0];
			Array array2 = new float[0];
			// Times first, then data, as in GetTimeSeriesFromFile.
			if (analyzer != null) analyzer.GetTriggerTimeSeries(channel, ref array1, ref array2);
			else if (sender != null)
			{
				SendCall(String.Format("GetTriggerTimeSeries {0}", channel));
				array1 = ReceiveArrayOfFloat();
				array2 = ReceiveArrayOfFloat();
			}
			psaTimes = new float[array1.Length];
			Array.Copy(array1, psaTimes, array1.Length);
			psaData = new float[array2.Length];
			Array.Copy(array2, psaData, array2.Length);
		}

		// PEAK HOLD TRACKING DATA
		public void GetPeakHoldFrequency(int channel_ext, out float freq)
		{
			float f = 0;
			// The peak-hold counterpart of GetPeakFrequency.
			if (analyzer != null) analyzer.GetPeakHoldFrequency(channel_ext, out f);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetPeakHoldFrequency {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				f = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			freq = f;
		}

		public void GetPeakHoldAmplitude(int channel_ext, out float amplitude)
		{
			float amp = 0;
			// The peak-hold counterpart of GetPeakAmplitude.
			if (analyzer != null) analyzer.GetPeakHoldAmplitude(channel_ext, out amp);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetPeakHoldAmplitude {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				amp = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			amplitude = amp;
		}

		public void GetPeakHoldTotalPower(int channel_ext, int weighting, out float power)
		{
			float pow = 0;
			// The weighting goes out as an integer, e.g. "GetPeakHoldTotalPower*0,1".
			if (analyzer != null) analyzer.GetPeakHoldTotalPower(channel_ext, weighting, out pow);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetPeakHoldTotalPower {0},{1}", channel_ext, weighting));
				int nRead = sender.Receive(buffer);
				pow = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			power = pow;
		}

		//--------------
		// TRACKING DATA ADDITIONAL FUNCTIONS
		//--------------
		public void GetCSEL(int channel_ext, out float csel)
		{
			float cselval = 0;
			// Only the channel is sent; the reply is parsed invariantly.
			if (analyzer != null) analyzer.GetCSEL(channel_ext, out cselval);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetCSEL {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				cselval = float.Parse(Encoding.ASCII.GetString(buffer, 0, nRead), CultureInfo.InvariantCulture);
			}
			csel = cselval;
		}
		public void ResetCSEL()
		{
			// No arguments, so the wire text is "ResetCSEL*".
			if (analyzer != null) analyzer.ResetCSEL();
			else if (sender != null) SendCall("ResetCSEL");
		}

		public void GetAlertState(int channel_ext, out int alert_state)
		{
			int pnAlertState = 0;
			// The alert state is parsed as an int and is 0 when neither path exists.
			if (analyzer != null) analyzer.GetAlertState(channel_ext, out pnAlertState);
			else if (sender != null)
			{
				byte[] buffer = new byte[1024];
				SendCall(String.Format("GetAlertState {0}", channel_ext));
				int nRead = sender.Receive(buffer);
				pnAlertState = int.Parse(Encoding.ASCII.GetString(buffer, 0, nRead));
			}
			alert_state = pnAlertState;
		}
	}
}
