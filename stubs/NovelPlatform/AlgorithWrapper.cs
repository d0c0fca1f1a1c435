// Stand-in for the platform's algorithm library and its C# wrapper (AlgorithCSWrapper): a small
// replacement that computes the system detector shield leakage from the files the plug-in writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace AlgorithCSWrapper
{
    public struct St_AlgorithType
    {
        public string strAlgorith;
        public string strDllName;
        public string strParFile;
        public int nFinshCode;

        public St_AlgorithType(string strAlgorith, string strDllName, string strParFile, int nFinshCode)
        {
            this.strAlgorith = strAlgorith;
            this.strDllName = strDllName;
            this.strParFile = strParFile;
            this.nFinshCode = nFinshCode;
        }

        /// <summary>
        /// The folder for the per-run .par, .dat and imgTime.txt files, ending in a separator.
        /// </summary>
        public static string GetParamPath()
        {
            return Path.GetTempPath();
        }
    }

    public static class AlgorithWrapper
    {
        private const string ShieldLeakageAlgorithm = "SystemDetectorShieldLeakage";

        private const int FrameCount = 15;
        private const int ResultCount = 3;

        /// <summary>
        /// Each handle's last result, three floats in unmanaged memory, IntPtr.Zero until one is
        /// computed.
        /// </summary>
        private static readonly Dictionary<IntPtr, IntPtr> m_dictOutputs = new Dictionary<IntPtr, IntPtr>();
        private static int m_nLastHandle = 0;

        public static IntPtr InitAlgorith(string strLibrary, string strReserved, string strAlgorithm)
        {
            if (strAlgorithm != ShieldLeakageAlgorithm)
            {
                return IntPtr.Zero;
            }

            lock (m_dictOutputs)
            {
                IntPtr handle = new IntPtr(++m_nLastHandle);
                m_dictOutputs.Add(handle, IntPtr.Zero);
                return handle;
            }
        }

        /// <summary>
        /// Returns 0 when done, a negative code on failure, which keeps the previous output.
        /// </summary>
        public static int Calculate(IntPtr handle, string strParFile, string strReserved, int nReserved)
        {
            lock (m_dictOutputs)
            {
                if (!m_dictOutputs.ContainsKey(handle))
                {
                    return -1;
                }
            }

            float[] pfResult;
            int nRet = ComputeLeakage(strParFile, out pfResult);
            if (nRet != 0)
            {
                return nRet;
            }

            lock (m_dictOutputs)
            {
                IntPtr pOutput;
                if (!m_dictOutputs.TryGetValue(handle, out pOutput))
                {
                    return -1;
                }
                if (pOutput == IntPtr.Zero)
                {
                    pOutput = Marshal.AllocHGlobal(sizeof(float) * ResultCount);
                    m_dictOutputs[handle] = pOutput;
                }
                Marshal.Copy(pfResult, 0, pOutput, ResultCount);
            }
            return 0;
        }

        public static void GetOutput(IntPtr handle, ref IntPtr pData, ref int nBytes)
        {
            lock (m_dictOutputs)
            {
                IntPtr pOutput;
                if (m_dictOutputs.TryGetValue(handle, out pOutput) && pOutput != IntPtr.Zero)
                {
                    pData = pOutput;
                    nBytes = sizeof(float) * ResultCount;
                }
                else
                {
                    pData = IntPtr.Zero;
                    nBytes = 0;
                }
            }
        }

        public static bool UnloadAlgorith(IntPtr handle)
        {
            lock (m_dictOutputs)
            {
                IntPtr pOutput;
                if (!m_dictOutputs.TryGetValue(handle, out pOutput))
                {
                    return false;
                }
                if (pOutput != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pOutput);
                }
                m_dictOutputs.Remove(handle);
                return true;
            }
        }

        public static void UnloadDll()
        {
            lock (m_dictOutputs)
            {
                foreach (IntPtr handle in new List<IntPtr>(m_dictOutputs.Keys))
                {
                    UnloadAlgorith(handle);
                }
            }
        }

        /// <summary>
        /// Frame 0 is the background, frame 1 the source under the field of view, frames 2-7,
        /// 8-11 (2 m in front of the gantry) and 12-14 (2 m beside it) the leakage positions.
        /// The result is L, LF and LS: the largest leakage of each group, in percent of the
        /// decay-corrected field-of-view rate, the background taken from both.
        /// </summary>
        private static int ComputeLeakage(string strParFile, out float[] pfResult)
        {
            pfResult = null;

            Dictionary<string, string> dictParam = ReadParFile(strParFile);
            double fHalfLife;
            int nXSize, nYSize, nFrames, nOffset;
            string strDataFile, strTimeFile;
            if (dictParam == null
                || !TryGetDouble(dictParam, "HalfLifePeriod", out fHalfLife)
                || !TryGetInt(dictParam, "ImageXSize", out nXSize)
                || !TryGetInt(dictParam, "ImageYSize", out nYSize)
                || !TryGetInt(dictParam, "ImageFrames", out nFrames)
                || !TryGetInt(dictParam, "RawFrameDataOffset", out nOffset)
                || !dictParam.TryGetValue("RawFrameDataPath", out strDataFile)
                || !dictParam.TryGetValue("ImgTimeFilePath", out strTimeFile))
            {
                return -2;
            }
            if (nFrames < FrameCount || nXSize <= 0 || nYSize <= 0 || nOffset < 0)
            {
                return -3;
            }

            double[] pfSums = ReadFrameSums(strDataFile, nXSize * nYSize, nOffset, nFrames);
            if (pfSums == null)
            {
                return -4;
            }

            double[] pfStarts, pfEnds;
            if (!ReadFrameTimes(strTimeFile, out pfStarts, out pfEnds))
            {
                return -5;
            }

            double[] pfRates = new double[FrameCount];
            for (int i = 0; i < FrameCount; ++i)
            {
                double fDuration = pfEnds[i] - pfStarts[i];
                if (fDuration <= 0)
                {
                    return -6;
                }
                pfRates[i] = pfSums[i] / fDuration;
                // The source frames are decay-corrected to the start of the background frame.
                if (i > 0)
                {
                    pfRates[i] *= Math.Pow(2.0, pfStarts[i] / fHalfLife);
                }
            }

            double fBackground = pfRates[0];
            double fFieldOfView = pfRates[1] - fBackground;
            if (!(fFieldOfView > 0))
            {
                return -7;
            }

            pfResult = new float[ResultCount];
            pfResult[0] = MaxLeakage(pfRates, 2, 7, fBackground, fFieldOfView);
            pfResult[1] = MaxLeakage(pfRates, 8, 11, fBackground, fFieldOfView);
            pfResult[2] = MaxLeakage(pfRates, 12, 14, fBackground, fFieldOfView);
            return 0;
        }

        private static float MaxLeakage(double[] pfRates, int nFirst, int nLast, double fBackground, double fFieldOfView)
        {
            double fMax = double.MinValue;
            for (int i = nFirst; i <= nLast; ++i)
            {
                fMax = Math.Max(fMax, 100.0 * (pfRates[i] - fBackground) / fFieldOfView);
            }
            return (float)fMax;
        }

        /// <summary>
        /// Lines "Key:= value;"; null when the file can't be read.
        /// </summary>
        private static Dictionary<string, string> ReadParFile(string strParFile)
        {
            if (!File.Exists(strParFile))
            {
                return null;
            }

            Dictionary<string, string> dictParam = new Dictionary<string, string>();
            foreach (string strLine in File.ReadAllLines(strParFile))
            {
                int nSplit = strLine.IndexOf(":=");
                if (nSplit < 0)
                {
                    continue;
                }
                string strKey = strLine.Substring(0, nSplit).Trim();
                dictParam[strKey] = strLine.Substring(nSplit + 2).Trim().TrimEnd(';').Trim();
            }
            return dictParam;
        }

        private static bool TryGetDouble(Dictionary<string, string> dictParam, string strKey, out double fValue)
        {
            fValue = 0;
            string strValue;
            return dictParam.TryGetValue(strKey, out strValue)
                && double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue);
        }

        private static bool TryGetInt(Dictionary<string, string> dictParam, string strKey, out int nValue)
        {
            nValue = 0;
            string strValue;
            return dictParam.TryGetValue(strKey, out strValue)
                && int.TryParse(strValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue);
        }

        /// <summary>
        /// The pixel sums of the first 15 frames after the offset, from little-endian float32
        /// frames; null when the file is missing or short.
        /// </summary>
        private static double[] ReadFrameSums(string strDataFile, int nFramePixels, int nOffset, int nFrames)
        {
            if (!File.Exists(strDataFile))
            {
                return null;
            }

            long nFrameBytes = (long)nFramePixels * sizeof(float);
            using (FileStream fs = File.OpenRead(strDataFile))
            {
                if (fs.Length < nFrameBytes * (nOffset + nFrames))
                {
                    return null;
                }
                fs.Seek(nFrameBytes * nOffset, SeekOrigin.Begin);

                double[] pfSums = new double[FrameCount];
                byte[] pBuffer = new byte[nFrameBytes];
                float[] pfPixels = new float[nFramePixels];
                for (int i = 0; i < FrameCount; ++i)
                {
                    int nRead = 0;
                    while (nRead < pBuffer.Length)
                    {
                        int n = fs.Read(pBuffer, nRead, pBuffer.Length - nRead);
                        if (n <= 0)
                        {
                            return null;
                        }
                        nRead += n;
                    }
                    Buffer.BlockCopy(pBuffer, 0, pfPixels, 0, pBuffer.Length);
                    foreach (float fPixel in pfPixels)
                    {
                        pfSums[i] += fPixel;
                    }
                }
                return pfSums;
            }
        }

        /// <summary>
        /// One "start,end" line in seconds per frame; false unless there are 15.
        /// </summary>
        private static bool ReadFrameTimes(string strTimeFile, out double[] pfStarts, out double[] pfEnds)
        {
            pfStarts = new double[FrameCount];
            pfEnds = new double[FrameCount];
            if (!File.Exists(strTimeFile))
            {
                return false;
            }

            int nLines = 0;
            foreach (string strLine in File.ReadAllLines(strTimeFile))
            {
                if (nLines == FrameCount)
                {
                    break;
                }
                if (strLine.Trim().Length == 0)
                {
                    continue;
                }
                string[] pstrParts = strLine.Split(',');
                if (pstrParts.Length != 2
                    || !double.TryParse(pstrParts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out pfStarts[nLines])
                    || !double.TryParse(pstrParts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out pfEnds[nLines]))
                {
                    return false;
                }
                ++nLines;
            }
            return nLines == FrameCount;
        }
    }
}
