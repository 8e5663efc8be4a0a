// Stand-in for the analyzer application and its sound card, which are a host program and a device
// and are not rebuilt: the class that AnalyzerDT.Init casts to. It keeps the state that the calls
// set and answers from the signal it holds (a WAV file or the generator looped back). The calls
// that only reach the application's display or settings are accepted and change nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Wave;

namespace SpectraPLUS_DTAutomationLib
{
	public class SpectraPLUS_DTClass : ISpectraPLUS_DT
	{
		// What is kept for one channel number (channel, channel_ext and channel_sig alike)
		private class Channel
		{
			public float[] Signal = new float[0];  // full scale = ±1
			public int Rate;
			public int Position;  // a sample index
			public int FFTSize = 1024;
			public float[] PeakHold = new float[0];  // dB, a value a bin
			public int FFTCount;
			public int OverloadCount;
			public Dictionary<int, float> Markers = new Dictionary<int, float>();
			public string Metadata = string.Empty;
			public Array TriggerTimes = new float[0];
			public Array TriggerData = new float[0];
			public float? GeneratorFreq;
			public float GeneratorLevel = 1;
		}

		// One spectrum taken: bins 0..N/2
		private class Bins
		{
			public float[] Frequencies;
			public float[] Amplitudes;  // dB
			public float[] Phases;  // degrees
			public float[] Real;
			public float[] Imaginary;
		}

		private Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
		private int samplingRate = 48000;
		private bool running;
		private uint triggerCount;
		private float triggerThreshold;
		private uint lineState;
		private float[] clipboard = new float[0];

		private Channel Get(int channel)
		{
			Channel c;
			if (!channels.TryGetValue(channel, out c))
				channels[channel] = c = new Channel { Rate = samplingRate };
			return c;
		}

		private int ToSample(Channel c, float seconds)
		{
			return (int)Math.Round(seconds * c.Rate);
		}

		private int Clamp(Channel c, int sample)
		{
			return Math.Max(0, Math.Min(sample, c.Signal.Length));
		}

		private float SampleAt(Channel c, long sample)
		{
			return sample >= 0 && sample < c.Signal.Length ? c.Signal[sample] : 0;
		}

		// 10·log10 of a power ratio, never below -200 dB
		private static double Db(double ratio)
		{
			return Math.Max(-200, 10 * Math.Log10(ratio));
		}

		// The power of a bin of the given amplitude in dB
		private static double Power(float amplitude)
		{
			return Math.Pow(10, amplitude / 10.0) / 2;
		}

		private float[] Frequencies(Channel c, int bins)
		{
			return Enumerable.Range(0, bins).Select(k => (float)k * c.Rate / (2 * (bins - 1))).ToArray();
		}

		// Plain DFT of the FFT-size block at the channel's position, zeros past the end. Each
		// spectrum taken is counted, its full-scale samples are counted as overloads and it raises
		// the peak-hold spectrum bin by bin.
		private Bins Spectrum(int channel)
		{
			Channel c = Get(channel);
			int n = c.FFTSize;
			double[] re = new double[n / 2 + 1];
			double[] im = new double[n / 2 + 1];
			for (int i = 0; i < n; i++)
			{
				double x = SampleAt(c, (long)c.Position + i);
				if (Math.Abs(x) >= 1)
					c.OverloadCount++;
				for (int k = 0; k < re.Length; k++)
				{
					re[k] += x * Math.Cos(2 * Math.PI * k * i / n);
					im[k] -= x * Math.Sin(2 * Math.PI * k * i / n);
				}
			}
			Bins bins = new Bins();
			bins.Frequencies = Frequencies(c, re.Length);
			bins.Real = re.Select(r => (float)(2 * r / n)).ToArray();
			bins.Imaginary = im.Select(r => (float)(2 * r / n)).ToArray();
			bins.Amplitudes = re.Select((r, k) => (float)Db((r * r + im[k] * im[k]) * 4 / ((double)n * n))).ToArray();
			bins.Phases = re.Select((r, k) => (float)(Math.Atan2(im[k], r) * 180 / Math.PI)).ToArray();
			c.FFTCount++;
			c.PeakHold = c.PeakHold.Length == re.Length ? c.PeakHold.Zip(bins.Amplitudes, (a, b) => Math.Max(a, b)).ToArray() : bins.Amplitudes;
			return bins;
		}

		// The bins within [startHz, stopHz]
		private int[] Span(float[] frequencies, float startHz, float stopHz)
		{
			return All(frequencies).Where(k => frequencies[k] >= startHz && frequencies[k] <= stopHz).ToArray();
		}

		// The values of the given bins
		private float[] Pick(float[] values, int[] bins)
		{
			return bins.Select(k => values[k]).ToArray();
		}

		private int[] All(float[] values)
		{
			return Enumerable.Range(0, values.Length).ToArray();
		}

		// The bin of the n-th largest amplitude among the given bins (n = 1 is the largest), -1 for none
		private int Nth(float[] amplitudes, int[] bins, int n)
		{
			int[] sorted = bins.OrderByDescending(k => amplitudes[k]).ToArray();
			return n >= 1 && n <= sorted.Length ? sorted[n - 1] : -1;
		}

		// The bin nearest to a frequency, -1 for none
		private int Nearest(float[] frequencies, float freqHz)
		{
			return All(frequencies).OrderBy(k => Math.Abs(frequencies[k] - freqHz)).DefaultIfEmpty(-1).First();
		}

		private float Value(float[] values, int bin)
		{
			return bin < 0 ? 0 : values[bin];
		}

		private float TotalPower(float[] amplitudes, int[] bins)
		{
			return (float)Db(bins.Sum(k => Power(amplitudes[k])));
		}

		// Powers of the largest bin F, of the bins at 2F, 3F, ... and of all other bins, among the
		// given bins with bin 0 left out
		private double[] Distortion(float[] amplitudes, int[] bins)
		{
			bins = bins.Where(k => k > 0).ToArray();
			int f = Nth(amplitudes, bins, 1);
			double[] p = new double[3];
			foreach (int k in bins)
				p[k == f ? 0 : k % f == 0 ? 1 : 2] += Power(amplitudes[k]);
			return p;
		}

		private float THD(double[] p)
		{
			return (float)(100 * Math.Sqrt(p[1] / p[0]));
		}

		private float THD_N(double[] p)
		{
			return (float)(100 * Math.Sqrt((p[1] + p[2]) / p[0]));
		}

		private float SNR(double[] p)
		{
			return (float)Db(p[0] / p[2]);
		}

		private float SINAD(double[] p)
		{
			return (float)Db((p[0] + p[1] + p[2]) / (p[1] + p[2]));
		}

		private void Segment(Channel c, int start, int stop, ref Array times, ref Array data)
		{
			start = Clamp(c, start);
			stop = Math.Max(start, Clamp(c, stop));
			times = Enumerable.Range(start, stop - start).Select(i => (float)i / c.Rate).ToArray();
			data = c.Signal.Skip(start).Take(stop - start).ToArray();
		}

		// Levels in dB re full scale of blocks of FFT size over the whole signal:
		// LeqT, Leq, Lsel, Lpk, Lmax, Lmin, L10, L50, L90
		private float[] Levels(int channel)
		{
			Channel c = Get(channel);
			float[] x = c.Signal;
			List<double> blocks = new List<double>();
			int start = 0;
			do
			{
				int count = Math.Min(c.FFTSize, x.Length - start);
				blocks.Add(Db(x.Skip(start).Take(count).Sum(s => (double)s * s) / Math.Max(1, count)));
				start += c.FFTSize;
			}
			while (start < x.Length);
			double[] sorted = blocks.OrderByDescending(l => l).ToArray();
			double leqT = Db(x.Sum(s => (double)s * s) / Math.Max(1, x.Length));
			double peak = x.Select(s => Math.Abs(s)).DefaultIfEmpty().Max();
			return new double[] { leqT, blocks[Math.Min(c.Position / c.FFTSize, blocks.Count - 1)],
				leqT + Db((double)x.Length / c.Rate), Db(peak * peak), sorted.First(), sorted.Last(),
				sorted[(int)(0.1 * sorted.Length)], sorted[(int)(0.5 * sorted.Length)], sorted[(int)(0.9 * sorted.Length)] }
				.Select(l => (float)l).ToArray();
		}

		public void Run()
		{
			running = true;
		}

		public void Stop()
		{
			running = false;
		}

		public void Record()
		{
			running = true;
		}

		public void RecordPause()
		{
		}

		public void RecordResume()
		{
		}

		public void RecordEnable(int channel)
		{
		}

		public void RecordDisable(int channel)
		{
		}

		public void SetMode(int mode)
		{
		}

		public void ChannelEnable(int channel)
		{
		}

		public void ChannelDisable(int channel)
		{
		}

		// Reads the first channel of a PCM WAV file
		public void FileOpen(int channel, string wav_filename)
		{
			Channel c = Get(channel);
			using (WaveFileReader reader = new WaveFileReader(wav_filename))
			{
				List<float> samples = new List<float>();
				float[] frame;
				while ((frame = reader.ReadNextSampleFrame()) != null)
					samples.Add(frame[0]);
				c.Signal = samples.ToArray();
				c.Rate = reader.WaveFormat.SampleRate;
				c.Position = 0;
			}
		}

		public void FileSave(int channel, string wav_filename)
		{
			Channel c = Get(channel);
			using (WaveFileWriter writer = new WaveFileWriter(wav_filename, new WaveFormat(c.Rate, 16, 1)))
				writer.WriteSamples(c.Signal, 0, c.Signal.Length);
		}

		public void FileClose(int channel)
		{
			Get(channel).Signal = new float[0];
		}

		public void FileRewind(int channel)
		{
			Get(channel).Position = 0;
		}

		public void FileForward(int channel)
		{
			Channel c = Get(channel);
			c.Position = c.Signal.Length;
		}

		public void FileGoToTime(int channel, float seconds)
		{
			Channel c = Get(channel);
			c.Position = ToSample(c, seconds);
		}

		public void FileGoToSample(int channel, uint sample)
		{
			Get(channel).Position = (int)sample;
		}

		public void FilePlaySegmentTime(int channel, float start_seconds, float stop_seconds)
		{
			FileGoToTime(channel, start_seconds);
		}

		public void FilePlaySegmentSample(int channel, uint start_sample, uint stop_sample)
		{
			FileGoToSample(channel, start_sample);
		}

		public void FileFilterSegmentTime(int channel, float start_seconds, float stop_seconds)
		{
			FileGoToTime(channel, start_seconds);
		}

		public void FileFilterSegmentSample(int channel, uint start_sample, uint stop_sample)
		{
			FileGoToSample(channel, start_sample);
		}

		public void FileProcessSegmentTime(int channel, float start_seconds, float stop_seconds)
		{
			FileGoToTime(channel, start_seconds);
		}

		public void FileProcessSegmentSample(int channel, uint start_sample, uint stop_sample)
		{
			FileGoToSample(channel, start_sample);
		}

		public void FileStep(int numFFTSteps)
		{
			foreach (Channel c in channels.Values)
				c.Position += numFFTSteps * c.FFTSize;
		}

		public void ResetOverloadCount()
		{
			foreach (Channel c in channels.Values)
				c.OverloadCount = 0;
		}

		public void SetAverageSize(int channel, int size)
		{
		}

		public void ResetAverage(int channel)
		{
			Get(channel).FFTCount = 0;
		}

		public void SetPeakHold(int channel, int peak_hold_type)
		{
		}

		public void ResetPeakHold(int channel)
		{
			Get(channel).PeakHold = new float[0];
		}

		public void SetOverlapPercentage(int channel, int overlap_percent)
		{
		}

		public void SetCompensationFile(int channel, string mic_filename)
		{
		}

		public void SetMarkerFreq(int channel, int marker, float freqHz)
		{
			Get(channel).Markers[marker] = freqHz;
		}

		// The generator is looped back to the input: one second of its sine at the sampling rate
		public void RunGenerator()
		{
			foreach (Channel c in channels.Values.Where(ch => ch.GeneratorFreq.HasValue))
			{
				c.Rate = samplingRate;
				c.Signal = Enumerable.Range(0, samplingRate).Select(i => (float)(c.GeneratorLevel * Math.Sin(2 * Math.PI * c.GeneratorFreq.Value * i / samplingRate))).ToArray();
				c.Position = 0;
			}
		}

		public void StopGenerator()
		{
		}

		public void SetGeneratorSignalType(int channel_sig, int signal_type)
		{
		}

		public void SetGeneratorLevel(int channel_sig, float volts)
		{
			Get(channel_sig).GeneratorLevel = volts;
		}

		public void LoadConfig(string cfg_filename)
		{
		}

		public void SaveConfig(string cfg_filename)
		{
		}

		public void DataLoggingEnable()
		{
		}

		public void DataLoggingDisable()
		{
		}

		public void LoadCalibrationFile(int channel, string short_cal_filename)
		{
		}

		public void SaveCalibrationFile(int channel, string cal_filename)
		{
		}

		public void CalibrateToExternalSource(int channel, float source_level)
		{
		}

		public void GetCurrentFileTime(int channel, out float seconds)
		{
			Channel c = Get(channel);
			seconds = (float)c.Position / c.Rate;
		}

		public void GetTotalFileTime(int channel, out float seconds)
		{
			Channel c = Get(channel);
			seconds = (float)c.Signal.Length / c.Rate;
		}

		public void GetCurrentFileSample(int channel, out uint sample)
		{
			sample = (uint)Get(channel).Position;
		}

		public void GetTotalFileSamples(int channel, out uint samples)
		{
			samples = (uint)Get(channel).Signal.Length;
		}

		public void GetFFTCount(int channel, out int fftcount)
		{
			fftcount = Get(channel).FFTCount;
		}

		public void GetOverloadCount(int channel, out int overloadcount)
		{
			overloadcount = Get(channel).OverloadCount;
		}

		public void GetPeakFrequency(int channel_ext, out float freq)
		{
			GetPeakFrequencyNth(channel_ext, 1, out freq);
		}

		public void GetPeakFrequencyNth(int channel_ext, int peak_number, out float freq)
		{
			Bins s = Spectrum(channel_ext);
			freq = Value(s.Frequencies, Nth(s.Amplitudes, All(s.Amplitudes), peak_number));
		}

		public void GetPeakFrequencyNthSpan(int channel_ext, int peak_number, float startHz, float stopHz, out float freq)
		{
			Bins s = Spectrum(channel_ext);
			freq = Value(s.Frequencies, Nth(s.Amplitudes, Span(s.Frequencies, startHz, stopHz), peak_number));
		}

		public void GetPeakAmplitude(int channel_ext, out float amplitude)
		{
			GetPeakAmplitudeNth(channel_ext, 1, out amplitude);
		}

		public void GetPeakAmplitudeNth(int channel_ext, int peak_number, out float amplitude)
		{
			Bins s = Spectrum(channel_ext);
			amplitude = Value(s.Amplitudes, Nth(s.Amplitudes, All(s.Amplitudes), peak_number));
		}

		public void GetPeakAmplitudeNthSpan(int channel_ext, int peak_number, float startHz, float stopHz, out float amplitude)
		{
			Bins s = Spectrum(channel_ext);
			amplitude = Value(s.Amplitudes, Nth(s.Amplitudes, Span(s.Frequencies, startHz, stopHz), peak_number));
		}

		public void GetTotalPower(int channel_ext, int weighting, out float power)
		{
			Bins s = Spectrum(channel_ext);
			power = TotalPower(s.Amplitudes, All(s.Amplitudes));
		}

		public void GetTotalPowerSpan(int channel_ext, int weighting, float startHz, float stopHz, out float power)
		{
			Bins s = Spectrum(channel_ext);
			power = TotalPower(s.Amplitudes, Span(s.Frequencies, startHz, stopHz));
		}

		public void GetTHD(int channel_ext, out float thd)
		{
			Bins s = Spectrum(channel_ext);
			thd = THD(Distortion(s.Amplitudes, All(s.Amplitudes)));
		}

		public void GetTHDSpan(int channel_ext, float startHz, float stopHz, out float thd)
		{
			Bins s = Spectrum(channel_ext);
			thd = THD(Distortion(s.Amplitudes, Span(s.Frequencies, startHz, stopHz)));
		}

		public void GetTHD_N(int channel_ext, out float thd_n)
		{
			Bins s = Spectrum(channel_ext);
			thd_n = THD_N(Distortion(s.Amplitudes, All(s.Amplitudes)));
		}

		public void GetTHD_NSpan(int channel_ext, float startHz, float stopHz, out float thd_n)
		{
			Bins s = Spectrum(channel_ext);
			thd_n = THD_N(Distortion(s.Amplitudes, Span(s.Frequencies, startHz, stopHz)));
		}

		// From the two largest bins f1 < f2 and the products at f2 - f1 and f1 + f2
		public void GetIMD(int channel_ext, out float imd)
		{
			Bins s = Spectrum(channel_ext);
			int[] bins = All(s.Amplitudes).Where(k => k > 0).ToArray();
			int largest = Nth(s.Amplitudes, bins, 1);
			int second = Nth(s.Amplitudes, bins, 2);
			int f1 = Math.Min(largest, second);
			int f2 = Math.Max(largest, second);
			double products = Power(s.Amplitudes[f2 - f1]) + (f1 + f2 < s.Amplitudes.Length ? Power(s.Amplitudes[f1 + f2]) : 0);
			imd = (float)(100 * Math.Sqrt(products) / Math.Sqrt(Power(s.Amplitudes[f1]) + Power(s.Amplitudes[f2])));
		}

		public void GetSNR(int channel_ext, out float snr)
		{
			Bins s = Spectrum(channel_ext);
			snr = SNR(Distortion(s.Amplitudes, All(s.Amplitudes)));
		}

		public void GetSNRSpan(int channel_ext, float startHz, float stopHz, out float snr)
		{
			Bins s = Spectrum(channel_ext);
			snr = SNR(Distortion(s.Amplitudes, Span(s.Frequencies, startHz, stopHz)));
		}

		public void GetSINAD(int channel_ext, out float sinad)
		{
			Bins s = Spectrum(channel_ext);
			sinad = SINAD(Distortion(s.Amplitudes, All(s.Amplitudes)));
		}

		public void GetSINADSpan(int channel_ext, float startHz, float stopHz, out float sinad)
		{
			Bins s = Spectrum(channel_ext);
			sinad = SINAD(Distortion(s.Amplitudes, Span(s.Frequencies, startHz, stopHz)));
		}

		public void GetMarkerFrequency(int channel_ext, int marker, out float freq)
		{
			Bins s = Spectrum(channel_ext);
			freq = Value(s.Frequencies, Nearest(s.Frequencies, Get(channel_ext).Markers[marker]));
		}

		public void GetMarkerAmplitude(int channel_ext, int marker, out float amplitude)
		{
			Bins s = Spectrum(channel_ext);
			amplitude = Value(s.Amplitudes, Nearest(s.Frequencies, Get(channel_ext).Markers[marker]));
		}

		public void ConvertTimeToSample(int channel, float time_seconds, out uint sample)
		{
			sample = (uint)ToSample(Get(channel), time_seconds);
		}

		public void ConvertSampleToTime(int channel, uint sample, out float time_seconds)
		{
			time_seconds = (float)sample / Get(channel).Rate;
		}

		public void GetTimeSeriesValueFromTime(int channel, float time_seconds, out float value)
		{
			Channel c = Get(channel);
			value = SampleAt(c, ToSample(c, time_seconds));
		}

		public void GetTimeSeriesValueFromSample(int channel, uint sample, out float value)
		{
			value = SampleAt(Get(channel), sample);
		}

		public void GetMaxTimeSeriesValueInSegment(int channel, uint startSample, uint stopSample, out float value)
		{
			value = Get(channel).Signal.Skip((int)startSample).Take((int)stopSample - (int)startSample + 1).DefaultIfEmpty().Max();
		}

		public void GetMinTimeSeriesValueInSegment(int channel, uint startSample, uint stopSample, out float value)
		{
			value = Get(channel).Signal.Skip((int)startSample).Take((int)stopSample - (int)startSample + 1).DefaultIfEmpty().Min();
		}

		public void GetTimeSeriesFromFile(int channel, ref Array psaTimes, ref Array psaData)
		{
			Channel c = Get(channel);
			Segment(c, 0, c.Signal.Length, ref psaTimes, ref psaData);
		}

		public void GetTimeSeriesFromFileSegmentSample(int channel, uint startSample, uint stopSample, ref Array psaTimes, ref Array psaData)
		{
			Segment(Get(channel), (int)startSample, (int)stopSample, ref psaTimes, ref psaData);
		}

		public void GetTimeSeriesFromFileSegmentTime(int channel, float startSecs, float stopSecs, ref Array psaTimes, ref Array psaData)
		{
			Channel c = Get(channel);
			Segment(c, ToSample(c, startSecs), ToSample(c, stopSecs), ref psaTimes, ref psaData);
		}

		public void GetSpectrumMinFrequency(int channel_ext, out float freq)
		{
			freq = 0;
		}

		public void GetSpectrumMaxFrequency(int channel_ext, out float freq)
		{
			Channel c = Get(channel_ext);
			freq = Frequencies(c, c.FFTSize / 2 + 1).Last();
		}

		public void GetSpectrumValue(int channel_ext, float freqHz, out float value)
		{
			Bins s = Spectrum(channel_ext);
			value = Value(s.Amplitudes, Nearest(s.Frequencies, freqHz));
		}

		public void GetSpectrum(int channel, ref Array psaFrequencies, ref Array psaData)
		{
			Bins s = Spectrum(channel);
			psaFrequencies = s.Frequencies;
			psaData = s.Amplitudes;
		}

		public void GetSpectrumInSpan(int channel_ext, float startHz, float stopHz, ref Array psaFrequencies, ref Array psaData)
		{
			Bins s = Spectrum(channel_ext);
			int[] bins = Span(s.Frequencies, startHz, stopHz);
			psaFrequencies = Pick(s.Frequencies, bins);
			psaData = Pick(s.Amplitudes, bins);
		}

		public void GetPeakHoldSpectrumValue(int channel_ext, float freqHz, out float value)
		{
			Channel c = Get(channel_ext);
			value = Value(c.PeakHold, Nearest(Frequencies(c, c.PeakHold.Length), freqHz));
		}

		public void GetPeakHoldSpectrum(int channel, ref Array psaFrequencies, ref Array psaData)
		{
			Channel c = Get(channel);
			psaFrequencies = Frequencies(c, c.PeakHold.Length);
			psaData = c.PeakHold;
		}

		public void GetPeakHoldSpectrumInSpan(int channel_ext, float startHz, float stopHz, ref Array psaFrequencies, ref Array psaData)
		{
			Channel c = Get(channel_ext);
			float[] frequencies = Frequencies(c, c.PeakHold.Length);
			int[] bins = Span(frequencies, startHz, stopHz);
			psaFrequencies = Pick(frequencies, bins);
			psaData = Pick(c.PeakHold, bins);
		}

		public void GetPhaseValue(int channel_ext, float freqHz, out float value)
		{
			Bins s = Spectrum(channel_ext);
			value = Value(s.Phases, Nearest(s.Frequencies, freqHz));
		}

		public void GetPhase(int channel, ref Array psaFrequencies, ref Array psaData)
		{
			Bins s = Spectrum(channel);
			psaFrequencies = s.Frequencies;
			psaData = s.Phases;
		}

		public void GetPhaseInSpan(int channel, float startHz, float stopHz, ref Array psaFrequencies, ref Array psaData)
		{
			Bins s = Spectrum(channel);
			int[] bins = Span(s.Frequencies, startHz, stopHz);
			psaFrequencies = Pick(s.Frequencies, bins);
			psaData = Pick(s.Phases, bins);
		}

		public void GetLeqValues(int channel, out float LeqT, out float Leq, out float Lsel, out float Lpk, out float Lmax, out float Lmin, out float L10, out float L50, out float L90)
		{
			float[] l = Levels(channel);
			LeqT = l[0];
			Leq = l[1];
			Lsel = l[2];
			Lpk = l[3];
			Lmax = l[4];
			Lmin = l[5];
			L10 = l[6];
			L50 = l[7];
			L90 = l[8];
		}

		public void IsRunning(out int runStatus)
		{
			runStatus = running ? 1 : 0;
		}

		public void SetSamplingRate(int rate)
		{
			samplingRate = rate;
		}

		public void SetSamplingPrecision(int bits)
		{
		}

		public void SetFFTsize(int channel, int fft_size)
		{
			Get(channel).FFTSize = fft_size;
		}

		public void SetSmoothingWindow(int channel, int window)
		{
		}

		public void SetAverageMode(int channel, int mode)
		{
		}

		public void SetAverageType(int channel, int type)
		{
		}

		public void EnablePSD(int channel)
		{
		}

		public void DisablePSD(int channel)
		{
		}

		public void SetSpectrumWeighting(int channel, int weight)
		{
		}

		public void SetTotalPowerWeighting(int channel, int weight)
		{
		}

		public void ClearSpectrum(int channel_ext)
		{
		}

		public void ClearPeakHoldSpectrum(int channel_ext)
		{
			ResetPeakHold(channel_ext);
		}

		public void SetAmplitudeScaleType(int channel, int type)
		{
		}

		public void SetFrequencyScaleType(int channel, int type, int octave_number)
		{
		}

		public void SetSpectrumPlotFrequencySpan(int channel_ext, float freq_start, float freq_stop)
		{
		}

		public void SetSpectrumPlotTop(int channel_ext, float plot_top)
		{
		}

		public void SetSpectrumPlotRange(int channel_ext, float plot_range)
		{
		}

		public void SetSpectrumPlotGraphType(int channel_ext, float graph_type)
		{
		}

		// Captures each channel's FFT-size block at its position
		public void Trigger()
		{
			triggerCount++;
			foreach (Channel c in channels.Values)
				Segment(c, c.Position, c.Position + c.FFTSize, ref c.TriggerTimes, ref c.TriggerData);
		}

		public void TriggerEnable()
		{
		}

		public void TriggerDisable()
		{
		}

		public void OpenPlot(int channel_ext, int plot_type)
		{
		}

		public void ClosePlot(int channel_ext, int plot_type)
		{
		}

		public void MinimizeApplication()
		{
		}

		public void MaximizeApplication()
		{
		}

		public void RestoreApplication()
		{
		}

		public void HideApplication()
		{
		}

		public void ShowApplication()
		{
		}

		public void OpenGenerator()
		{
		}

		public void CloseGenerator()
		{
		}

		public void SetRunControl(int run_mode, int fft_limit, float time_limit_secs, float start_delay_secs)
		{
		}

		public void FileCutTime(int channel, float start_seconds, float stop_seconds)
		{
			Channel c = Get(channel);
			FileCutSamples(channel, ToSample(c, start_seconds), ToSample(c, stop_seconds));
		}

		public void FileCutSamples(int channel, int start_sample, int stop_sample)
		{
			Channel c = Get(channel);
			FileCopySamples(channel, start_sample, stop_sample);
			c.Signal = c.Signal.Take(start_sample).Concat(c.Signal.Skip(stop_sample)).ToArray();
		}

		public void FileCopyTime(int channel, float start_seconds, float stop_seconds)
		{
			Channel c = Get(channel);
			FileCopySamples(channel, ToSample(c, start_seconds), ToSample(c, stop_seconds));
		}

		public void FileCopySamples(int channel, int start_sample, int stop_sample)
		{
			clipboard = Get(channel).Signal.Skip(start_sample).Take(stop_sample - start_sample).ToArray();
		}

		public void FilePasteTime(int channel, float paste_position_seconds)
		{
			FilePasteSamples(channel, ToSample(Get(channel), paste_position_seconds));
		}

		public void FilePasteSamples(int channel, int paste_position_sample)
		{
			Channel c = Get(channel);
			c.Signal = c.Signal.Take(paste_position_sample).Concat(clipboard).Concat(c.Signal.Skip(paste_position_sample)).ToArray();
		}

		public void FileMuteTime(int channel, float start_seconds, float stop_seconds)
		{
			Channel c = Get(channel);
			FileMuteSamples(channel, ToSample(c, start_seconds), ToSample(c, stop_seconds));
		}

		public void FileMuteSamples(int channel, int start_sample, int stop_sample)
		{
			Channel c = Get(channel);
			for (int i = Clamp(c, start_sample); i < Clamp(c, stop_sample); i++)
				c.Signal[i] = 0;
		}

		public void SetGeneratorFreq(int channel_sig, float freqHz)
		{
			Get(channel_sig).GeneratorFreq = freqHz;
		}

		public void GetComplexSpectrum(int channel_ext, ref Array psaFrequencies, ref Array psaDataR, ref Array psaDataI)
		{
			Bins s = Spectrum(channel_ext);
			psaFrequencies = s.Frequencies;
			psaDataR = s.Real;
			psaDataI = s.Imaginary;
		}

		public void GetComplexSpectrumInSpan(int channel_ext, float startHz, float stopHz, ref Array psaFrequencies, ref Array psaDataR, ref Array psaDataI)
		{
			Bins s = Spectrum(channel_ext);
			int[] bins = Span(s.Frequencies, startHz, stopHz);
			psaFrequencies = Pick(s.Frequencies, bins);
			psaDataR = Pick(s.Real, bins);
			psaDataI = Pick(s.Imaginary, bins);
		}

		// A percentage of full scale
		public void SetTriggerThreshold(float threshold_pct)
		{
			triggerThreshold = threshold_pct;
		}

		public void WritePlotToBitmapFile(int channel_ext, int plot_type, string bmp_filename)
		{
		}

		public void SetOverlay(int channel_ext, int overlay_index, int create_from_peak_hold, string szLegend)
		{
		}

		public void ShowOverlay(int channel_ext, int overlay_index)
		{
		}

		public void HideOverlay(int channel_ext, int overlay_index)
		{
		}

		public void SaveOverlay(int channel_ext, int overlay_index, string ovl_filename)
		{
		}

		public void LoadOverlay(int channel_ext, int overlay_index, string ovl_filename)
		{
		}

		// The input lines read back what the output lines were set to (loopback)
		public void GetDigitalInputLineState(out uint pwLineState)
		{
			pwLineState = lineState;
		}

		public void SetDigitalOutputLineState(uint wLineState)
		{
			lineState = wLineState;
		}

		public void FileBuildSpectrogramPlot(int channel, float start_seconds, float stop_seconds)
		{
		}

		public void FileBuildSurfacePlot(int channel, float start_seconds, float stop_seconds)
		{
		}

		public void SetTimeSeriesPlotTimeSpan(int channel, float start_seconds, float stop_seconds)
		{
		}

		public void PrintPlot(int channel_ext, int plot_type)
		{
		}

		// One line "frequency<TAB>amplitude" a bin
		public void WriteSpectrumToTextFile(int channel_ext, string txt_filename, int bCreateFromPeakHold)
		{
			Channel c = Get(channel_ext);
			float[] amplitudes = bCreateFromPeakHold != 0 ? c.PeakHold : Spectrum(channel_ext).Amplitudes;
			float[] frequencies = Frequencies(c, amplitudes.Length);
			File.WriteAllLines(txt_filename, amplitudes.Select((a, k) => String.Format("{0}\t{1}", frequencies[k], a)));
		}

		public void OpenTHDvsFreq()
		{
		}

		public void RunTHDvsFreq()
		{
		}

		public void SaveTHDvsFreq(string thd_filename)
		{
		}

		public void CloseTHDvsFreq()
		{
		}

		public void LoadGeneratorMultiToneFile(int channel_sig, string szTonesFilename)
		{
		}

		public void SetMetadata(int channel, string szMetadata)
		{
			Get(channel).Metadata = szMetadata;
		}

		public void GetMetadata(int channel, ref string szMetadata)
		{
			szMetadata = Get(channel).Metadata;
		}

		public void GetTriggerCount(out uint trig_count)
		{
			trig_count = triggerCount;
		}

		public void GetMaxValueInTriggerSeries(int channel, out float value)
		{
			value = ((float[])Get(channel).TriggerData).DefaultIfEmpty().Max();
		}

		public void GetMinValueInTriggerSeries(int channel, out float value)
		{
			value = ((float[])Get(channel).TriggerData).DefaultIfEmpty().Min();
		}

		public void GetTriggerTimeSeries(int channel, ref Array psaTimes, ref Array psaData)
		{
			Channel c = Get(channel);
			psaTimes = c.TriggerTimes;
			psaData = c.TriggerData;
		}

		public void GetPeakHoldFrequency(int channel_ext, out float freq)
		{
			Channel c = Get(channel_ext);
			freq = Value(Frequencies(c, c.PeakHold.Length), Nth(c.PeakHold, All(c.PeakHold), 1));
		}

		public void GetPeakHoldAmplitude(int channel_ext, out float amplitude)
		{
			Channel c = Get(channel_ext);
			amplitude = Value(c.PeakHold, Nth(c.PeakHold, All(c.PeakHold), 1));
		}

		public void GetPeakHoldTotalPower(int channel_ext, int weighting, out float power)
		{
			Channel c = Get(channel_ext);
			power = TotalPower(c.PeakHold, All(c.PeakHold));
		}

		public void GetCSEL(int channel_ext, out float csel)
		{
			csel = Levels(channel_ext)[2];
		}

		public void ResetCSEL()
		{
		}

		// 1 when the FFT-size block at the position reaches the trigger threshold
		public void GetAlertState(int channel_ext, out int alert_state)
		{
			Channel c = Get(channel_ext);
			alert_state = c.Signal.Skip(c.Position).Take(c.FFTSize).Any(x => Math.Abs(x) * 100 >= triggerThreshold) ? 1 : 0;
		}
	}
}
