/*
 * Decodes an audio file on a background thread into per-channel min/max envelopes and draws them
 * as filled waveform shapes into a bitmap. The constructor starts the worker, which fills _samples
 * through GetSamples block by block while reporting progress. RenderToBitmap can be called at any
 * time and draws whatever blocks exist so far, scaled against the estimated total until IsFinished
 * is set. _locker synchronizes the worker's appends with the renderer's reads, and Cancel stops
 * the worker through a volatile flag.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading;
using NeAudioPCMLib;
using Timer = System.Timers.Timer;

#endregion Using Directives

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// This class uses the NeAudioPCM interface to extract source audio samples and produces
    /// the points that are needed to draw corresponding waveform lines in a user space.
    /// The caller can then draw lines with the returned points in its graphic device.
    /// </summary>
    internal class WaveformRenderer
    {
        #region Constructors

        /// <summary>
        /// Creates a new WaveformRenderer object which returns a list of line drawing
        /// points for the specified song which can be used to draw the song's waveform view.
        /// </summary>
        public WaveformRenderer(string fileName, ProgressCallback callback, TimeSpan duration)
        {
            // A zero duration starts no thread and leaves _samples null, so both RenderToBitmap
            // overloads return without drawing.
            if (duration.TotalMilliseconds == 0)
            {
                return;
            }

            this._thread = new Thread(delegate()
            {
                // Any exception on the worker is swallowed, and IsFinished then stays false.
                try
                {
                    NeAudioPCMStreamFactory streamFactory = new NeAudioPCMStreamFactoryClass();
                    if (streamFactory != null)
                    {
                        streamFactory.SetOutputFormat(16, 44100, 0x03); // stereo, 16 bit audio
                        NeAudioPCMStream stream = streamFactory.GetStreamFromFile(fileName);
                        if (stream != null)
                        {
                            // For Samples collections initial required size and have been estimated based on the song length.
                            this._numEstimatedTotalSamples = (int)(duration.TotalMilliseconds * 44.1);
                            var samples = new List<Sample>[2];
                            for (int i = 0; i < samples.Length; i++)
                            {
                                // Capacity is one entry per 4000-frame block. For a 60 s song the
                                // estimate is 60000 × 44.1 = 2,646,000 frames, giving 661 entries
                                // per channel.
                                samples[i] = new List<Sample>(this._numEstimatedTotalSamples / WaveformRenderer._sampleFrequency);
                            }
                            // Assigned before decoding starts so RenderToBitmap can draw partial
                            // results while GetSamples appends under the lock.
                            this._samples = samples;

                            // Calculate min and max sample values
                            this.GetSamples(stream, callback);

                            // Update estimated samples count
                            this._numEstimatedTotalSamples = this._numTotalSamples;

                            // Ready
                            this.IsFinished = true;

                            // IsFinished is set even after a cancel, but the final 1.0 progress
                            // report is sent only when the run was not cancelled.
                            if (!this._cancel)
                            {
                                if (callback != null)
                                {
                                    callback(1.0);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            });

            this._thread.Priority = ThreadPriority.Lowest;
            this._thread.Start();
        }

        #endregion Constructors

        #region Inner Classes

        /// <summary>
        /// Sample of source audio signal.
        /// </summary>
        private class Sample
        {
            #region Constructors

            /// <summary>
            /// Holds the smallest and largest converted value of one channel over one block;
            /// smaller values are drawn higher in the image.
            /// </summary>
            public Sample(int min, int max)
            {
                this.Min = min;
                this.Max = max;
            }

            #endregion Constructors

            #region Properties

            public int Min { get; private set; }

            public int Max { get; private set; }

            #endregion Properties
        }

        #endregion Inner Classes

        #region Delegates

        public delegate void ProgressCallback(double progress);

        #endregion Delegates
        
        #region Constants

        /// <summary>
        /// Number of decoded frames folded into one Sample; at 44.1 kHz one block covers about 91
        /// ms (4000 / 44100 s).
        /// </summary>
        private const int _sampleFrequency = 4000;

        private const int _numberOfChannels = 2;

        #endregion Constants
        
        #region Fields

        // Required parameters

        private int _numEstimatedTotalSamples;

        private volatile int _numTotalSamples;

        /// <summary>
        /// One list per channel; both are appended together under _locker, so RenderToBitmap can
        /// index every channel with the first list's count.
        /// </summary>
        private List<Sample>[] _samples;

        private Thread _thread;

        private volatile bool _cancel;

        private object _locker = new object();

        #endregion Fields

        #region Public Methods and Operators

        /// <summary>
        /// Sets a flag that GetSamples checks per buffer and per frame, so decoding stops soon
        /// after; nothing waits for the thread.
        /// </summary>
        public void Cancel()
        {
            this._cancel = true;
        }

        #endregion Public Methods and Operators

        #region Properties

        public bool IsFinished { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Extracts minimum and maximum sample values from PCM data.
        /// </summary>
        /// <param name="stream"></param>
        private void GetSamples(NeAudioPCMStream stream, ProgressCallback callback)
        {
            byte[] buffer = new byte[65536]; // 32768 16-bit samples (=16384 samples per channel)

            // Running extremes per channel, reset to the opposite limits after each block so the
            // next frame replaces them.
            int[] min = new int[_numberOfChannels];
            int[] max = new int[_numberOfChannels];
            for (int i = 0; i < _numberOfChannels; i++)
            {
                min[i] = int.MaxValue;
                max[i] = int.MinValue;
            }

            uint read = 0;
            DateTime lastProgressUpdate = DateTime.Now;

            // Reads until the stream returns no bytes or Cancel is called; read is the number of
            // bytes actually filled.
            while ((read = stream.Read(buffer)) > 0 && !_cancel)
            {
                // +=4, ie. 2 bytes * 2 channels
                for (int i = 0; i < read && !_cancel; i += 4)
                {
                    for (int j = 0; j < WaveformRenderer._numberOfChannels; j++)
                    {
                        // Interleaved little-endian 16-bit values are read at offset j*2 and
                        // mapped to k = 32768 − s, so the sign is inverted: s = 32767 gives 1, s =
                        // 0 gives 32768 and s = −32768 gives 65536.
                        var k = 65535 - (32767 + (short)((buffer[i + j * 2 + 1] << 8) | buffer[i + j * 2]));
                        min[j] = Math.Min(k, min[j]);
                        max[j] = Math.Max(k, max[j]);
                    }

                    // A block is closed whenever the running frame count is a multiple of 4000, so
                    // each stored Sample summarizes about 4000 frames.
                    if (this._numTotalSamples % _sampleFrequency == 0)
                    {
                        // Occasionally report progress back to caller
                        if (callback != null)
                        {
                            // Progress is measured against the estimated total and is sent at most
                            // once every 250 ms, only at block boundaries.
                            var progress = (double)this._numTotalSamples / this._numEstimatedTotalSamples;
                            if ((DateTime.Now - lastProgressUpdate).TotalMilliseconds >= 250)
                            {
                                callback(progress);
                                lastProgressUpdate = DateTime.Now;
                            }
                        }

                        // Both channels get their Sample inside one lock, so the renderer never
                        // sees channel lists of different lengths.
                        lock (this._locker)
                        {
                            for (var j = 0; j < WaveformRenderer._numberOfChannels; j++)
                            {
                                this._samples[j].Add(new Sample(min[j], max[j]));

                                min[j] = int.MaxValue;
                                max[j] = int.MinValue;
                            }
                        }
                    }
                    this._numTotalSamples++;
                }
            }
        }

        public void RenderToBitmap(Bitmap bitmap, Color fillColor, Color outlineColor)
        {
            if (this._samples == null)
            {
                return;
            }

            if (bitmap == null)
            {
                throw new ArgumentException();
            }

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                int width = bitmap.Width;
                int height = bitmap.Height;

                float x = 0, lastX = 0;
                // While decoding, the scale uses the estimated block count, so a partial waveform
                // grows from the left at its final scale; once finished it uses the real count. A
                // 400 px width and 661 blocks give about 0.605 px per block.
                int numSourceSamples = this.IsFinished ? this._samples[0].Count : this._numEstimatedTotalSamples / _sampleFrequency;
                float pixelsPerSource = width / (float)numSourceSamples;
                var min = new float[WaveformRenderer._numberOfChannels] { float.MaxValue, float.MaxValue };
                var max = new float[WaveformRenderer._numberOfChannels] { float.MinValue, float.MinValue };

                var pointsTop = new List<PointF>[_numberOfChannels];
                var pointsBottom = new List<PointF>[_numberOfChannels];
                for (var i = 0; i < pointsTop.Length; i++)
                {
                    pointsTop[i] = new List<PointF>();
                    pointsBottom[i] = new List<PointF>();
                }

                lock (this._locker)
                {
                    for (int i = 0; i < this._samples[0].Count; i++)
                    {
                        x += pixelsPerSource;

                        for (int j = 0; j < this._samples.Length; j++)
                        {
                            // Each channel gets its own horizontal band: the value is scaled to
                            // height divided by the channel count and offset by j bands. With
                            // height 200 and value 32768, channel 0 maps to 50 and channel 1 to
                            // 150.
                            min[j] = Math.Min(min[j], ((this._samples[j][i].Min / 65535f) * height) / this._samples.Length + j * height / this._samples.Length);
                            max[j] = Math.Max(max[j], ((this._samples[j][i].Max / 65535f) * height) / this._samples.Length + j * height / this._samples.Length);
                        }

                        // If crossing pixel
                        if ((int)x != (int)lastX)
                        {
                            for (var j = 0; j < this._samples.Length; j++)
                            {
                                // Extremes accumulate over all blocks inside one pixel column and
                                // are emitted when x reaches a new integer column. Top points are
                                // appended left to right, while bottom points are inserted at the
                                // front, so the bottom edge runs right to left.
                                pointsTop[j].Add(new PointF(x, min[j]));
                                pointsBottom[j].Insert(0, new PointF(x, max[j]));

                                min[j] = float.MaxValue;
                                max[j] = float.MinValue;
                            }

                            lastX = x;
                        }
                    }

                    for (var j = 0; j < this._samples.Length; j++)
                    {
                        // Both edges are anchored at the left border on the band's centre line (50
                        // and 150 for height 200), so joining top then bottom traces one closed
                        // outline per channel.
                        pointsTop[j].Insert(0, new PointF(0, height / (this._samples.Length * 2) + j * (height / this._samples.Length)));
                        pointsBottom[j].Add(new PointF(0, height / (this._samples.Length * 2) + j * (height / this._samples.Length)));
                    }
                }

                using (var b = new SolidBrush(Color.Black))
                {
                    // The background is cleared to black on every render, whatever the fill and
                    // outline colours are.
                    g.FillRectangle(b, new Rectangle(0, 0, width, height));
                }

                g.SmoothingMode = SmoothingMode.AntiAlias;

                for (var j = 0; j < this._samples.Length; j++)
                {
                    using (var path = new GraphicsPath())
                    {
                        path.AddLines(pointsTop[j].ToArray());
                        path.AddLines(pointsBottom[j].ToArray());

                        using (var sb = new SolidBrush(fillColor))
                        {
                            g.FillPath(sb, path);
                        }

                        using (var p = new Pen(outlineColor))
                        {
                            g.DrawPath(p, path);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders a waveform view of the song and returns it as a Bitmap object.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public Bitmap RenderToBitmap(int width, int height, Color fillColor, Color outlineColor)
        {
            // Returns null when there is no data, before the size is validated; otherwise it
            // allocates a new 32-bit ARGB bitmap that the caller owns and must dispose.
            if (this._samples == null)
            {
                return null;
            }

            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException();
            }

            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            this.RenderToBitmap(bitmap, fillColor, outlineColor);

            return bitmap;
        }

        #endregion Methods
    }
}
