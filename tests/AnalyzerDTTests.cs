/*
 * Drives AnalyzerDT end to end as a client would: each test registers the class's CodeBase under
 * its CLSID, creates it, calls Init, and then makes calls whose replies come back over the socket
 * that Server.cs serves. Tones written with NAudio into WAV files in a per-test temp folder give
 * signals whose sample counts, times, spectra and levels can be worked out exactly. Commands get
 * no reply, so a test that checks a command's effect through a file or the log first calls a
 * getter via Sync. The shared log file is read from an offset taken before the test starts, so
 * that only that test's entries are searched.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using NAudio.Wave;
using SPAxnCOMwrapDT;
using Xunit;

// The registry key and the ports are shared
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SPAxnCOMwrapDT.Tests
{
	// Each test goes through a new AnalyzerDT whose Init starts the server, as a script host would
	public class AnalyzerDTTests
	{
		/// <summary>
		/// The server's entries land here too, as the checks for "SPAxnCOMservDT Info" show.
		/// </summary>
		private static readonly string LogFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"SpectraPLUS_DT\Log"), "COM_API_ErrorLog.txt");
		/// <summary>
		/// Path under HKCR of the class's in-process server, built from its GUID in braces and
		/// upper case.
		/// </summary>
		private static readonly string Key = String.Format("CLSID\\{0}\\InprocServer32", typeof(AnalyzerDT).GUID.ToString("B").ToUpper());
		/// <summary>
		/// xunit builds a new instance for each test, so every test writes its WAV and text files
		/// into its own random directory.
		/// </summary>
		private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		// Registers the class as `regasm /codebase` would, a file URI, then creates and initialises
		// it. The CodeBase is where the DLL was built, beside the server, not xunit's shadow copy.
		private static AnalyzerDT Start()
		{
			// CreateSubKey opens the key if it already exists, so a tree that the no-transport
			// test deleted is rebuilt by the next Start.
			using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(Key))
				key.SetValue("CodeBase", typeof(AnalyzerDT).Assembly.CodeBase);
			AnalyzerDT analyzer = new AnalyzerDT();
			analyzer.Init();
			return analyzer;
		}

		// A 16-bit WAV file of one second at 8000 Hz holding the tones given as frequency, amplitude pairs
		private string Wav(string name, params double[] tones)
		{
			string path = Path.Combine(folder, name);
			// 8000 Hz, 16 bits, mono, so 8000 samples make exactly one second. Sample i sums
			// amplitude·sin(2π·frequency·i/8000) over the pairs; for (1000, 0.5), sample 2 is
			// 0.5·sin(π/2) = 0.5.
			using (WaveFileWriter writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1)))
				for (int i = 0; i < 8000; i++)
					writer.WriteSample((float)Enumerable.Range(0, tones.Length / 2).Sum(t => tones[2 * t + 1] * Math.Sin(2 * Math.PI * tones[2 * t] * i / 8000)));
			return path;
		}

		// Channel 1 holds a WAV file of the tones
		private AnalyzerDT Open(params double[] tones)
		{
			AnalyzerDT analyzer = Start();
			analyzer.FileOpen(1, Wav("tone.wav", tones));
			return analyzer;
		}

		private static string Log()
		{
			// Before the first entry is written the file may not exist, and an empty result keeps
			// the later offsets at 0.
			if (!File.Exists(LogFile))
				return string.Empty;
			// FileShare.ReadWrite lets the reader open the file while a logger still has it open
			// for writing.
			using (StreamReader reader = new StreamReader(new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				return reader.ReadToEnd();
		}

		// Commands get no reply: a getter's reply shows that the server has handled those before it
		private static void Sync(AnalyzerDT analyzer)
		{
			int running;
			// The returned value is ignored; only the reply's arrival matters.
			analyzer.IsRunning(out running);
		}

		[Fact]
		public void InitConnectsAndRepliesComeBack()
		{
			// The offset is taken before Start, so the connection entry found later can only come
			// from this test.
			int offset = Log().Length;
			AnalyzerDT analyzer = Start();
			float seconds;
			// With no file open, 4800 samples give 0.1 s, so the default rate is 48000 Hz, the
			// same rate the last test relies on.
			analyzer.ConvertSampleToTime(1, 4800, out seconds);
			Assert.Equal(0.1f, seconds);
			Assert.Contains("Connected to remote end point", Log().Substring(offset));
		}

		[Fact]
		public void RunControl()
		{
			AnalyzerDT analyzer = Start();
			int running;
			analyzer.Run();
			analyzer.IsRunning(out running);
			Assert.Equal(1, running);
			analyzer.Stop();
			analyzer.IsRunning(out running);
			Assert.Equal(0, running);
		}

		[Fact]
		public void WavFileAndPosition()
		{
			AnalyzerDT analyzer = Open(1000, 0.5);
			uint samples, sample;
			float seconds;
			// Expected results: the total is the 8000 written samples, 0.25 s × 8000 Hz gives
			// sample 2000, and 4000 / 8000 gives 0.5 s. With a file open, conversions use the
			// file's 8000 Hz.
			analyzer.GetTotalFileSamples(1, out samples);
			analyzer.FileGoToTime(1, 0.25f);
			analyzer.GetCurrentFileSample(1, out sample);
			analyzer.ConvertSampleToTime(1, 4000, out seconds);
			Assert.Equal(8000u, samples);
			Assert.Equal(2000u, sample);
			Assert.Equal(0.5f, seconds);

			// a caller whose culture writes a decimal comma
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Under de-DE, 0.75 would be written as "0,75", which would split into two arguments
			// on the server. Reading back exactly 0.75 shows the numbers travel in the invariant
			// culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				analyzer.FilePlaySegmentTime(1, 0.75f, 0.875f);
				analyzer.GetCurrentFileTime(1, out seconds);
			}
			finally
			{
				// Restored in finally, so a failing call can't leave de-DE on the thread for later
				// tests.
				Thread.CurrentThread.CurrentCulture = culture;
			}
			Assert.Equal(0.75f, seconds);
		}

		[Fact]
		public void CutThenSaveToANameWithSpaceAndComma()
		{
			AnalyzerDT analyzer = Open(1000, 0.5);
			// The path is the last argument, which the server's Arguments splits off whole,
			// keeping its comma.
			string saved = Path.Combine(folder, "cut take, 2.wav");
			uint cut, reopened;
			// Cutting 2000 of the 8000 samples should leave 6000, both in memory and in the saved
			// file reopened on channel 2.
			analyzer.FileCutSamples(1, 0, 2000);
			analyzer.GetTotalFileSamples(1, out cut);
			analyzer.FileSave(1, saved);
			analyzer.FileOpen(2, saved);
			analyzer.GetTotalFileSamples(2, out reopened);
			Assert.Equal(6000u, cut);
			Assert.Equal(6000u, reopened);
		}

		[Fact]
		public void TimeSeriesSegmentHoldsExactlyItsSamples()
		{
			AnalyzerDT analyzer = Open(1000, 0.5);
			float[] times = null, data = null;
			// Samples 100 up to but not including 110 give ten values at times i/8000, from 0.0125
			// s. The 3-decimal tolerance covers 16-bit quantisation.
			analyzer.GetTimeSeriesFromFileSegmentSample(1, 100, 110, ref times, ref data);
			Assert.Equal(Enumerable.Range(100, 10).Select(i => i / 8000f), times);
			Assert.Equal(10, data.Length);
			for (int i = 0; i < 10; i++)
				Assert.Equal(0.5 * Math.Sin(2 * Math.PI * 1000 * (100 + i) / 8000), data[i], 3);
		}

		[Fact]
		public void SpectrumPhaseAndComplexSpectrum()
		{
			AnalyzerDT analyzer = Open(1000, 0.5);
			float[] frequencies = null, amplitudes = null, phases = null, real = null, imaginary = null;
			// An FFT of 1024 points at 8000 Hz gives 513 bins 7.8125 Hz apart, and 1000 Hz lands
			// exactly on bin 128.
			analyzer.SetFFTsize(1, 1024);
			analyzer.GetSpectrum(1, ref frequencies, ref amplitudes);
			Assert.Equal(513, amplitudes.Length);
			Assert.Equal(1000f, frequencies[Array.IndexOf(amplitudes, amplitudes.Max())]);

			// 900 to 1100 Hz keeps bins 116 to 140, 25 of them: 115 × 7.8125 = 898.4 is too low
			// and 141 × 7.8125 = 1101.6 too high.
			analyzer.GetPhaseInSpan(1, 900, 1100, ref frequencies, ref phases);
			Assert.Equal(frequencies.Length, phases.Length);
			Assert.Equal(Enumerable.Range(116, 25).Select(k => k * 7.8125f), frequencies);

			analyzer.GetComplexSpectrum(1, ref frequencies, ref real, ref imaginary);
			Assert.Equal(new[] { 513, 513, 513 }, new[] { frequencies.Length, real.Length, imaginary.Length });
			// The magnitude at bin 128 equals the tone's amplitude of 0.5.
			Assert.Equal(0.5, Math.Sqrt(real[128] * real[128] + imaginary[128] * imaginary[128]), 3);
		}

		[Fact]
		public void PeakFrequencyAndTHDOfAToneWithASecondHarmonic()
		{
			// The second harmonic has a tenth of the fundamental's amplitude, 0.05 / 0.5, so THD
			// should be near 10%.
			AnalyzerDT analyzer = Open(1000, 0.5, 2000, 0.05);
			float frequency, thd;
			analyzer.GetPeakFrequency(1, out frequency);
			analyzer.GetTHD(1, out thd);
			Assert.Equal(1000f, frequency);
			Assert.InRange(thd, 9.9f, 10.1f);
		}

		[Fact]
		public void PeakHoldKeepsTheLargerOfEachBin()
		{
			AnalyzerDT analyzer = Open(1000, 0.5, 2000, 0.05);
			float[] frequencies = null, first = null, second = null, held = null;
			analyzer.GetSpectrum(1, ref frequencies, ref first);
			// near the end the block is mostly zeros past the signal
			analyzer.FileGoToSample(1, 7900);
			analyzer.GetSpectrum(1, ref frequencies, ref second);
			analyzer.GetPeakHoldSpectrum(1, ref frequencies, ref held);
			// The two spectra must differ for the element-wise maximum check on the peak hold to
			// mean anything.
			Assert.NotEqual(first, second);
			Assert.Equal(first.Zip(second, Math.Max), held);

			analyzer.ResetPeakHold(1);
			analyzer.GetPeakHoldSpectrum(1, ref frequencies, ref held);
			// Right after a reset no spectrum has been held yet, so the result is empty.
			Assert.Empty(held);
		}

		[Fact]
		public void SoundLevels()
		{
			AnalyzerDT analyzer = Open(1000, 0.5);
			float leqT, leq, lsel, lpk, lmax, lmin, l10, l50, l90;
			// A peak of 0.5 gives Lpk = 20·log10(0.5) ≈ -6.02 dB. The sine's mean square is 0.125,
			// giving LeqT ≈ -9.03 dB, and over a one-second file LSEL equals LeqT.
			analyzer.GetLeqValues(1, out leqT, out leq, out lsel, out lpk, out lmax, out lmin, out l10, out l50, out l90);
			Assert.Equal(20 * Math.Log10(0.5), lpk, 2);
			Assert.Equal(10 * Math.Log10(0.125), leqT, 2);
			Assert.Equal(leqT, lsel, 3);
			// The percentile levels must be ordered, and Lmin must stay above -200, well clear of
			// a log of zero.
			Assert.True(lmax >= l10 && l10 >= l50 && l50 >= l90 && l90 >= lmin && lmin > -200);
		}

		[Fact]
		public void GeneratorLoopsBackToTheInput()
		{
			AnalyzerDT analyzer = Start();
			float frequency;
			// The generator's 500 Hz tone is expected to come back on input channel 1.
			analyzer.SetSamplingRate(8000);
			analyzer.SetGeneratorFreq(1, 500);
			analyzer.SetGeneratorLevel(1, 0.5f);
			analyzer.RunGenerator();
			analyzer.GetPeakFrequency(1, out frequency);
			Assert.Equal(500f, frequency);
		}

		[Fact]
		public void TriggerCaptureAndAlertState()
		{
			AnalyzerDT analyzer = Open(1000, 0.5);
			uint count;
			float max;
			int below, above;
			float[] times = null, data = null;
			// A single trigger captures 1024 samples whose maximum is the tone's amplitude of 0.5.
			analyzer.Trigger();
			analyzer.GetTriggerCount(out count);
			analyzer.GetMaxValueInTriggerSeries(1, out max);
			analyzer.GetTriggerTimeSeries(1, ref times, ref data);
			Assert.Equal(1u, count);
			Assert.Equal(0.5f, max, 3);
			Assert.Equal(1024, data.Length);

			// The test expects the tone's level to lie between the 40 and 60 thresholds, so only
			// the lower one raises the alert.
			analyzer.SetTriggerThreshold(60);
			analyzer.GetAlertState(1, out below);
			analyzer.SetTriggerThreshold(40);
			analyzer.GetAlertState(1, out above);
			Assert.Equal(0, below);
			Assert.Equal(1, above);
		}

		[Fact]
		public void MetadataComesBack()
		{
			AnalyzerDT analyzer = Start();
			string text;
			// A lone string output is the whole reply text, so its comma is never taken for a
			// separator.
			analyzer.SetMetadata(1, "take 3, left mic");
			analyzer.GetMetadata(1, out text);
			Assert.Equal("take 3, left mic", text);
		}

		[Fact]
		public void DigitalLinesLoopBack()
		{
			AnalyzerDT analyzer = Start();
			uint state;
			// The value 5 set on the output lines is read back on the input lines.
			analyzer.SetDigitalOutputLineState(5);
			analyzer.GetDigitalInputLineState(out state);
			Assert.Equal(5u, state);
		}

		[Fact]
		public void SpectrumToTextFile()
		{
			AnalyzerDT analyzer = Open(1000, 0.5);
			string text = Path.Combine(folder, "spectrum.txt");
			analyzer.WriteSpectrumToTextFile(1, text, 0);
			// The file is written by a command with no reply, so Sync must come before reading it.
			Sync(analyzer);
			string[] lines = File.ReadAllLines(text);
			Assert.Equal(513, lines.Length);
			Assert.Equal(2, lines[128].Split('\t').Length);
			Assert.Equal(1000f, float.Parse(lines[128].Split('\t')[0]));
		}

		[Fact]
		public void CommandsForTheApplicationArriveWithTheirArguments()
		{
			int offset = Log().Length;
			AnalyzerDT analyzer = Start();
			analyzer.SetAverageSize(1, 8);
			analyzer.OpenPlot(1, 2);
			analyzer.MinimizeApplication();
			analyzer.SetOverlay(1, 0, 1, "reference run");
			analyzer.LoadCalibrationFile(1, "mic.cal");
			analyzer.RunTHDvsFreq();
			// The server logs each message as its name, a space and the raw argument text. The
			// argument-less MinimizeApplication is therefore logged with a trailing space, which
			// Contains still matches.
			Sync(analyzer);
			string log = Log().Substring(offset);
			foreach (string call in new[] { "SetAverageSize 1,8", "OpenPlot 1,2", "MinimizeApplication", "SetOverlay 1,0,1,reference run", "LoadCalibrationFile 1,mic.cal", "RunTHDvsFreq" })
				Assert.Contains("SPAxnCOMservDT Info: " + call, log);
		}

		[Fact]
		public void FFTAndOverloadCounts()
		{
			AnalyzerDT analyzer = Start();
			float[] frequencies = null, amplitudes = null;
			int ffts, reset, overloads, none;
			analyzer.SetGeneratorFreq(1, 1000);
			// A level of 2 is expected to overload the input and 0.5 not to. Two spectra make the
			// FFT count 2, and ResetAverage brings it back to 0.
			analyzer.SetGeneratorLevel(1, 2);
			analyzer.RunGenerator();
			analyzer.GetSpectrum(1, ref frequencies, ref amplitudes);
			analyzer.GetSpectrum(1, ref frequencies, ref amplitudes);
			analyzer.GetFFTCount(1, out ffts);
			analyzer.ResetAverage(1);
			analyzer.GetFFTCount(1, out reset);
			analyzer.GetOverloadCount(1, out overloads);
			Assert.Equal(2, ffts);
			Assert.Equal(0, reset);
			Assert.True(overloads > 0);

			// Resetting first means the later count covers only the quieter run.
			analyzer.ResetOverloadCount();
			analyzer.SetGeneratorLevel(1, 0.5f);
			analyzer.RunGenerator();
			analyzer.GetSpectrum(1, ref frequencies, ref amplitudes);
			analyzer.GetOverloadCount(1, out none);
			Assert.Equal(0, none);
		}

		[Fact]
		public void WithoutTransportCommandsDoNothingAndGettersGiveEmptyValues()
		{
			// Deleting CLSID\{guid}, with no error if it is already gone, leaves Init no CodeBase,
			// so it logs a wrapper error and never connects.
			Registry.ClassesRoot.DeleteSubKeyTree(Key.Remove(Key.LastIndexOf('\\')), false);
			int offset = Log().Length;
			AnalyzerDT analyzer = new AnalyzerDT();
			analyzer.Init();
			string log = Log().Substring(offset);
			Assert.Contains("SPAxnCOMwrapDT Error", log);
			Assert.DoesNotContain("Connected to remote end point", log);

			int running;
			float frequency;
			string text;
			float[] frequencies = null, amplitudes = null;
			// Without a connection no call throws: getters give 0, an empty string and empty
			// arrays.
			analyzer.Run();
			analyzer.IsRunning(out running);
			analyzer.GetPeakFrequency(1, out frequency);
			analyzer.GetMetadata(1, out text);
			analyzer.GetSpectrum(1, ref frequencies, ref amplitudes);
			Assert.Equal(0, running);
			Assert.Equal(0f, frequency);
			Assert.Equal(string.Empty, text);
			Assert.Empty(frequencies);
			Assert.Empty(amplitudes);
		}

		[Fact]
		public void ReplyLargerThanOneReceiveArrivesWhole()
		{
			AnalyzerDT analyzer = Start();
			float[] times = null, data = null;
			analyzer.SetGeneratorFreq(1, 1000);
			analyzer.SetGeneratorLevel(1, 0.5f);
			analyzer.RunGenerator();
			analyzer.GetTimeSeriesFromFile(1, ref times, ref data);
			// The reply is two arrays, each a 4-byte count plus 48000 × 4 = 192000 bytes, so
			// 384008 bytes in all, far more than one receive is expected to hold.
			Assert.Equal(48000, times.Length);
			Assert.Equal(48000, data.Length);
			// At 48000 Hz the last sample, 47999, falls at 47999/48000 s.
			Assert.Equal(47999 / 48000f, times[47999]);
			Assert.Equal(0.5 * Math.Sin(2 * Math.PI * 1000 * 47996 / 48000), data[47996], 5);
		}
	}
}
