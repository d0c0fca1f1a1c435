// Stand-in for the platform's NovelImageObjectNS: a nuclear-medicine image instance with its
// header values, keyed by DICOM tag, and its 16-bit frames.
using System.Collections.Generic;
using Dicom;

namespace NovelImageObjectNS
{
    public class NMDetectorItem
    {
    }

    public class NMDetectorModule
    {
        public List<NMDetectorItem> listDetectorInfoSQ = new List<NMDetectorItem>();
    }

    public class NMImageModule
    {
        /// <summary>
        /// Actual Frame Duration in ms, as text.
        /// </summary>
        public string ActualFrameDuration = "";
    }

    public class NovelFrame
    {
        private ushort[] m_pusPixels;

        public NovelFrame(int nDetectorNum, ushort[] pusPixels)
        {
            DetectorNum = nDetectorNum;
            m_pusPixels = pusPixels;
        }

        public int DetectorNum { get; private set; }

        /// <summary>
        /// The pixels as an array of T; null unless T is the stored 16-bit type.
        /// </summary>
        public T[] GetPixelData<T>()
        {
            return (object)m_pusPixels as T[];
        }
    }

    public class NovelInstance
    {
        public ushort Width { get; set; }

        public ushort Height { get; set; }

        public NMImageModule nMImageModule = new NMImageModule();

        public NMDetectorModule nMDetectorModule = new NMDetectorModule();

        public Dictionary<DicomTag, string> Header { get; } = new Dictionary<DicomTag, string>();

        public List<NovelFrame> Frames { get; } = new List<NovelFrame>();

        /// <summary>
        /// The header value of the tag as text, "" when the header lacks it.
        /// </summary>
        public string GetHeaderValue(DicomTag tag)
        {
            string strValue;
            return Header.TryGetValue(tag, out strValue) ? strValue : "";
        }

        /// <summary>
        /// The frames of the detector given as the second argument, all frames for -1; the other
        /// selectors are not used by this stand-in.
        /// </summary>
        public List<NovelFrame> GetFrame_NM(int nFrame, int nDetector, int nRotation, int nPhase, int nRRInterval,
            int nTimeSlot, int nSlice, int nEnergyWindow, int nAngularView)
        {
            return Frames.FindAll(frame => nDetector == -1 || frame.DetectorNum == nDetector);
        }
    }
}
