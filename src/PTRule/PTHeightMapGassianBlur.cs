/*
 * Smooths a terrain heightmap on a background thread, using either a direct Gaussian kernel or
 * three box-blur passes that approximate it. Generate copies the heights into originalHeightsMap
 * and starts the thread. The thread flattens the heights, blurs them, reshapes the result back
 * into that same field, and reports through status, message and currentProgress, which are plain
 * fields shared with the main thread. OnUpdate, polled on the main thread, writes the heights back
 * when status is Done or reports a failure, then returns status to Inactive. The terrain stays
 * hidden in the hierarchy from Generate until OnUpdate handles the outcome.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using UnityEngine;

namespace PTRule
{
    [CreateAssetMenu(menuName = "Procedural Terrain Tool/Height Map Gaussian Blur")]
    public class PTHeightMapGassianBlur : ProceduralTerrainRule
    {
        public enum Algorithm
        {
            PerfectBlur = 0,
            BoxBlur,
        }

        /// <summary>
        /// Starts as Inactive, becomes Processing once the thread runs, then Done or Failed, and
        /// goes back to Inactive after OnUpdate acts on the result.
        /// </summary>
        private enum GenerationStatus
        {
            Processing = 0,
            Done,
            Failed,
            Inactive,
        }

        public Algorithm usingAlgorithm;
        /// <summary>
        /// Gaussian sigma in heightmap samples for both algorithms; values of 0 or less are
        /// rejected only for PerfectBlur.
        /// </summary>
        public int radius = 5;

        [Tooltip("Turn this to off to cancel generation.")]
        public bool isThreadRunning = false;
        /// <summary>
        /// Holds the source heights until the thread finishes, then the blurred heights that
        /// OnUpdate writes to the terrain.
        /// </summary>
        private float[,] originalHeightsMap = null;
        private int heightMapWidth;
        private int heightMapHeight;


        GenerationStatus status = GenerationStatus.Inactive;
        private Thread generationThread;

        public PTHeightMapGassianBlur()
        {
        }

        public override void Generate()
        {
            message = string.Empty;
            if (!processingTerrain)
            {
                message = "No Terrain to process!";
                return;
            }
            if (status == GenerationStatus.Processing)
            {
                message = "Generation in Progress!";
                return;
            }
            if (usingAlgorithm == Algorithm.PerfectBlur && radius <= 0)
            {
                message = "Radius must be greater than 0.";
                return;
            }

            var terrainData = processingTerrain.terrainData;
            heightMapWidth = terrainData.heightmapWidth;
            heightMapHeight = terrainData.heightmapHeight;

            // Heights are read here on the calling thread; the worker thread works only on this
            // copy and never touches the terrain.
            originalHeightsMap = processingTerrain.terrainData.GetHeights(0, 0, heightMapWidth, heightMapHeight);

            //So editor will not change the data in runtime
            processingTerrain.hideFlags = HideFlags.HideInHierarchy;

            isThreadRunning = true;
            generationThread = new Thread(GenerationThread);
            generationThread.Start();
            message = "Generation started! Do not play the game!";
        }

        private void GenerationThread()
        {
            try
            {
                status = GenerationStatus.Processing;

                currentProgress = new Progress();
                currentProgress.message = "Initializing 1/2";
                currentProgress.percentage = 0;
                // Flattened so both blur routines can index one array as rows of heightMapWidth
                // values.
                float[] singleChannelHeight = DoubleChanel2Single(originalHeightsMap);

                currentProgress.percentage = 1;
                currentProgress.message = "Bluring";
                currentProgress.percentage = 0;
                float[] blur = null;

                switch (usingAlgorithm)
                {
                    case Algorithm.PerfectBlur:
                        blur = DoPerfectBlur(singleChannelHeight, heightMapWidth, heightMapHeight, radius);
                        originalHeightsMap = SingleChannel2Double(blur, heightMapWidth);
                        break;
                    case Algorithm.BoxBlur:
                        blur = DoBoxBlur(singleChannelHeight, heightMapWidth, heightMapHeight, radius);
                        originalHeightsMap = SingleChannel2Double(blur, heightMapWidth);
                        break;
                }
                // Failed when no case ran, which leaves blur null, or when the result is empty.
                if (blur != null ? blur.Length > 0 : false)
                    status = GenerationStatus.Done;
                else
                    status = GenerationStatus.Failed;
                currentProgress = null;
                isThreadRunning = false;
            }
            catch (ThreadAbortException)
            {
                // Reached if the thread is aborted; the Failed status lets OnUpdate unhide the
                // terrain.
                message = "Generation aborted!";
                currentProgress = null;
                isThreadRunning = false;
                status = GenerationStatus.Failed;
            }
        }

        /// <summary>
        /// Must run on the main thread because it calls SetHeights; it checks Done before Failed,
        /// and both paths restore hideFlags.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            if (status == GenerationStatus.Done)
            {
                processingTerrain.terrainData.SetHeights(0, 0, originalHeightsMap);
                processingTerrain.hideFlags = HideFlags.None;
                status = GenerationStatus.Inactive;
            }

            if (status == GenerationStatus.Failed)
            {
                message = "Process failed!";
                processingTerrain.hideFlags = HideFlags.None;
                status = GenerationStatus.Inactive;
            }
        }

        #region Blur Helpers
        /// <summary>
        /// Reads the 2D array with the first index varying fastest: a [2,3] array becomes a00, a10,
        /// a01, a11, a02, a12.
        /// </summary>
        private float[] DoubleChanel2Single(float[,] doubleChannels)
        {
            var lstChannel = new List<float>();

            for (int y = 0; y <= doubleChannels.GetUpperBound(1); y++)
            {
                for (int x = 0; x <= doubleChannels.GetUpperBound(0); x++)
                {
                    lstChannel.Add(doubleChannels[x, y]);
                }
            }
            return lstChannel.ToArray();
        }
        /// <summary>
        /// Reverses DoubleChanel2Single when noOfElement equals the first dimension's length: 6
        /// values with noOfElement 2 become a [2,3] array, first index fastest. It throws on null
        /// or empty input, a width of 0 or less, or a length that the width does not divide evenly.
        /// </summary>
        private float[,] SingleChannel2Double(float[] singleChannel, int noOfElement)
        {
            if (singleChannel == null)
            {
                throw new NullReferenceException("Null single channel input.");
            }
            if (noOfElement <= 0)
            {
                throw new ArgumentOutOfRangeException("Width must be greater than zero.");
            }
            if (singleChannel.Length == 0)
            {
                throw new ArgumentException("The single channel is empty.");
            }
            if (singleChannel.Length % noOfElement != 0)
            {
                throw new ArgumentOutOfRangeException("Not all array element have value. Consider adjusting number of elements per dimension.");
            }

            var height = singleChannel.Length / noOfElement;
            var doubleChannels = new float[noOfElement, height];
            int count = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < noOfElement; x++)
                {
                    doubleChannels[x, y] = singleChannel[count];
                    count++;
                }
            }
            return doubleChannels;
        }

        /// <summary>
        /// Each output is a weighted average over a square window of (2rs + 1) samples per side,
        /// with coordinates past an edge clamped to the edge sample and weights exp(-d² / 2r²).
        /// Dividing by wsum normalises the weights, so the 1 / (2πr²) factor cancels. With r = 5,
        /// rs = 13 and each value reads 27 × 27 = 729 samples.
        /// </summary>
        private float[] DoPerfectBlur(float[] scl, int w, int h, int r)
        {
            float[] tcl = new float[scl.Length];
            int rs = (int)Mathf.Ceil(r * 2.57f);     // significant radius
            for (int i = 0; i < h; i++)
                for (int j = 0; j < w; j++)
                {
                    float val = 0, wsum = 0;
                    for (int iy = i - rs; iy < i + rs + 1; iy++)
                        for (int ix = j - rs; ix < j + rs + 1; ix++)
                        {
                            int x = Mathf.Min(w - 1, Mathf.Max(0, ix));
                            int y = Mathf.Min(h - 1, Mathf.Max(0, iy));
                            int dss = (ix - j) * (ix - j) + (iy - i) * (iy - i);
                            float wght = Mathf.Exp(-dss / (2f * r * r)) / (Mathf.PI * 2 * r * r);
                            val += scl[y * w + x] * wght; wsum += wght;
                        }
                    tcl[i * w + j] = val / wsum;
                    currentProgress.percentage = (float)(i * (w - 1) + j) / (w * h);
                }
            return tcl;
        }

        // Standard Box Blur
        private int[] BoxesForGauss(float sigma, int n)  // standard deviation, number of boxes
        {
            // Picks n odd box widths whose combined variance approaches sigma²: the first m boxes
            // take the odd width below sqrt(12σ²/n + 1) and the rest take the next odd width. For
            // sigma 5 and n 3, ideal ≈ 10.05, wl = 9, wu = 11, and mideal = 1.5 rounds to 2,
            // giving widths 9, 9 and 11.
            float ideal = Mathf.Sqrt((12 * sigma * sigma / n) + 1);

            // ideal filter width
            int wl = Mathf.FloorToInt(ideal);

            //lower odd
            if (wl % 2 == 0) wl--;

            int wu = wl + 2;  // upperOdd

            float mideal = (12 * sigma * sigma - n * wl * wl - 4 * n * wl - 3 * n) / (-4 * wl - 4);
            int m = Mathf.RoundToInt(mideal);

            var sizes = new List<int>();
            for (int i = 0; i < n; i++)
                sizes.Add(i < m ? wl : wu);

            return sizes.ToArray();
        }
        /// <summary>
        /// Runs three passes with radius (width - 1) / 2, alternating between two buffers. Radius 5
        /// gives passes of radius 4, 4 and 5; radius 0 gives three width-1 boxes, which leave the
        /// heights unchanged.
        /// </summary>
        private float[] DoBoxBlur(float[] scl, int w, int h, int r)
        {
            int[] bxs = BoxesForGauss(r, 3);
            var tcl = new float[scl.Length];
            tcl = boxBlur_2(scl, w, h, (bxs[0] - 1) / 2);
            scl = boxBlur_2(tcl, w, h, (bxs[1] - 1) / 2);
            tcl = boxBlur_2(scl, w, h, (bxs[2] - 1) / 2);
            return tcl;
        }
        /// <summary>
        /// One box pass: each output is the plain mean of a square window of (2r + 1) samples per
        /// side, with out-of-range coordinates clamped to the nearest edge, so edge samples are
        /// counted several times.
        /// </summary>
        private float[] boxBlur_2(float[] scl, int w, int h, int r)
        {
            float[] tcl = new float[scl.Length];
            for (int i = 0; i < h; i++)
                for (int j = 0; j < w; j++)
                {
                    float val = 0;
                    for (int iy = i - r; iy < i + r + 1; iy++)
                        for (int ix = j - r; ix < j + r + 1; ix++)
                        {
                            int x = Mathf.Min(w - 1, Mathf.Max(0, ix));
                            int y = Mathf.Min(h - 1, Mathf.Max(0, iy));
                            val += scl[y * w + x];
                        }
                    tcl[i * w + j] = val / ((r + r + 1) * (r + r + 1));
                    currentProgress.percentage = (float)(i * (w - 1) + j) / (w * h);
                }
            return tcl;
        }
        #endregion
    }
}
