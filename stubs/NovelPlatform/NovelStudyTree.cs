// Stand-in for the platform's NovelImageInterface study tree: a plain DICOM Part 10 reader for
// explicit VR little endian files, enough to open nuclear-medicine images into NovelInstances.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dicom;
using NovelImageObjectNS;

namespace NovelImageInterface
{
    public class NovelStudyTree
    {
        private static readonly NovelStudyTree m_instance = new NovelStudyTree();

        private static readonly DicomTag RowsTag = new DicomTag(0x0028, 0x0010);
        private static readonly DicomTag ColumnsTag = new DicomTag(0x0028, 0x0011);
        private static readonly DicomTag NumberOfFramesTag = new DicomTag(0x0028, 0x0008);
        private static readonly DicomTag DetectorVectorTag = new DicomTag(0x0054, 0x0020);
        private static readonly DicomTag NumberOfDetectorsTag = new DicomTag(0x0054, 0x0021);
        private static readonly DicomTag ActualFrameDurationTag = new DicomTag(0x0018, 0x1242);
        private static readonly DicomTag PixelDataTag = new DicomTag(0x7FE0, 0x0010);

        private static readonly string[] TextVRs =
        {
            "AE", "AS", "CS", "DA", "DS", "DT", "IS", "LO", "LT", "PN", "SH", "ST", "TM", "UC", "UI", "UR", "UT",
        };

        // These VRs carry two reserved bytes and a 4-byte length.
        private static readonly string[] LongLengthVRs =
        {
            "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV",
        };

        public static NovelStudyTree Instance()
        {
            return m_instance;
        }

        /// <summary>
        /// Adds one instance for the file to the list; a file it can't read adds nothing.
        /// </summary>
        public bool OpenDicomFile(string strFilePath, ref List<NovelInstance> listInst)
        {
            try
            {
                NovelInstance inst = ReadInstance(File.ReadAllBytes(strFilePath));
                if (inst == null)
                {
                    return false;
                }
                listInst.Add(inst);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static NovelInstance ReadInstance(byte[] pData)
        {
            if (pData.Length < 132 || Encoding.ASCII.GetString(pData, 128, 4) != "DICM")
            {
                return null;
            }

            NovelInstance inst = new NovelInstance();
            byte[] pPixelData = null;
            int nPos = 132;
            while (nPos + 8 <= pData.Length)
            {
                DicomTag tag = new DicomTag(BitConverter.ToUInt16(pData, nPos), BitConverter.ToUInt16(pData, nPos + 2));
                nPos += 4;

                // Item and delimiter tags have no VR; their content is read on as top-level elements.
                if (tag.Group == 0xFFFE)
                {
                    nPos += 4;
                    continue;
                }

                string strVR = Encoding.ASCII.GetString(pData, nPos, 2);
                long nLength;
                if (Array.IndexOf(LongLengthVRs, strVR) >= 0)
                {
                    nLength = BitConverter.ToUInt32(pData, nPos + 4);
                    nPos += 8;
                }
                else
                {
                    nLength = BitConverter.ToUInt16(pData, nPos + 2);
                    nPos += 4;
                }

                // A sequence's items are read on in place, whatever its length.
                if (strVR == "SQ")
                {
                    continue;
                }
                if (nLength == 0xFFFFFFFF || nPos + nLength > pData.Length)
                {
                    return null;
                }

                if (tag.Equals(PixelDataTag))
                {
                    if (pPixelData == null)
                    {
                        pPixelData = new byte[nLength];
                        Array.Copy(pData, nPos, pPixelData, 0, nLength);
                    }
                }
                else if (!inst.Header.ContainsKey(tag))
                {
                    if (Array.IndexOf(TextVRs, strVR) >= 0)
                    {
                        inst.Header.Add(tag, Encoding.UTF8.GetString(pData, nPos, (int)nLength).Trim(' ', '\0'));
                    }
                    else if (strVR == "US")
                    {
                        string[] pstrValues = new string[nLength / 2];
                        for (int i = 0; i < pstrValues.Length; ++i)
                        {
                            pstrValues[i] = BitConverter.ToUInt16(pData, nPos + 2 * i).ToString();
                        }
                        inst.Header.Add(tag, string.Join("\\", pstrValues));
                    }
                }
                nPos += (int)nLength;
            }

            inst.Height = ushort.Parse(inst.GetHeaderValue(RowsTag));
            inst.Width = ushort.Parse(inst.GetHeaderValue(ColumnsTag));
            inst.nMImageModule.ActualFrameDuration = inst.GetHeaderValue(ActualFrameDurationTag);

            int nDetectors = ParseOrDefault(inst.GetHeaderValue(NumberOfDetectorsTag), 1);
            for (int i = 0; i < nDetectors; ++i)
            {
                inst.nMDetectorModule.listDetectorInfoSQ.Add(new NMDetectorItem());
            }

            int nFrames = ParseOrDefault(inst.GetHeaderValue(NumberOfFramesTag), 1);
            string[] pstrDetectors = inst.GetHeaderValue(DetectorVectorTag).Split('\\');
            int nFramePixels = inst.Width * inst.Height;
            if (pPixelData == null || pPixelData.Length < nFrames * nFramePixels * 2)
            {
                return null;
            }
            for (int i = 0; i < nFrames; ++i)
            {
                ushort[] pusPixels = new ushort[nFramePixels];
                Buffer.BlockCopy(pPixelData, i * nFramePixels * 2, pusPixels, 0, nFramePixels * 2);
                int nDetector = ParseOrDefault(i < pstrDetectors.Length ? pstrDetectors[i] : "", 1);
                inst.Frames.Add(new NovelFrame(nDetector, pusPixels));
            }
            return inst;
        }

        private static int ParseOrDefault(string strValue, int nDefault)
        {
            int nValue;
            return int.TryParse(strValue.Trim(), out nValue) ? nValue : nDefault;
        }
    }
}
