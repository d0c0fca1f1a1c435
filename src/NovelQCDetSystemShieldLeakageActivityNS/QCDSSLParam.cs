/*
 * Prepares and runs the system detector shield-leakage algorithm for one detector at a time. A
 * DsslProcessUnit holds the 15 instances of its detector. Its Calculate method calls PrepareParam,
 * which fills a DsslParam from the instance headers and writes three files named by a shared
 * timestamp into the algorithm parameter folder: the .par settings file built from a template by
 * DsslParam_InputFile, a raw float frame file, and a text file of frame start and end times. The
 * algorithm handle then runs on the .par file and returns three floats, which are stored in
 * DsslResultsParam. Data must be set through SetDsslData or AddImageInst before Calculate, and
 * Release frees the algorithm handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dicom;
using NovelImageObjectNS;
using Utils2020;
using System.Linq;
using NovelGeneralActivity;
using NovelProtocolInterface;

using NovelPathHelper;
using System.Windows;

using System.Runtime.InteropServices;
using System.Diagnostics;

using AlgorithCSWrapper;
using DicomFileAPI;
using System.Windows.Controls;

using NovelGeneralCreatorNS;

namespace NovelQCDetSystemShieldLeakageActivityNS
{
    /// <summary>
    /// Fills the DSSL template with per-run values; each key string below is matched against the
    /// template's lines.
    /// </summary>
    internal class DsslParam_InputFile //写DSSL文件
    {
        //枚举从零开始。
        public static readonly string[] Dssl_Setting_String =
        {
            "HalfLifePeriod:= ",
            "ImgTimeFilePath:= ",
            "RawFrameDataPath:= ",
            "RawFrameDataOffset:= ",
            "ImageXSize:= ",
            "ImageYSize:= ",
            "ImageFrames:= ",
        };

        private enum Dssl_Setting
        {
            Dssl_HalfLifePeriod,//核素半衰期
            Dssl_ImgTimeFilePath,
            Dssl_RawFrameDataPath,
            Dssl_RawFrameDataOffset,
            Dssl_ImageXSize,
            Dssl_ImageYSize,
            Dssl_ImageFrames,
            /// <summary>
            /// Dssl_Total_Number only counts the settings and has no key string of its own.
            /// </summary>
            Dssl_Total_Number,
        }

        /// <summary>
        /// Copies the template line by line to strFilePath, replacing each line that contains a key
        /// with that key, the value from param and a semicolon, and copying all other lines
        /// unchanged. Returns false after a message box if the template is missing or any read or
        /// write throws.
        /// </summary>
        public static bool SaveDssl_InputFile(string strFilePath, DsslParam param)
        {
            string strInputTemplate = NovelPathHelper.AlgorithmHelper.AlgorithmNEMA_TemplatesPath + "\\SystemDetectorShieldLeakage_Template.par";

            if (!File.Exists(strInputTemplate))
            {
                MessageBox.Show("探头屏蔽模板参数文件不存在");
                return false;
            }

            try
            {
                using (StreamReader sr = new StreamReader(strInputTemplate, Encoding.Default))
                {
                    using (StreamWriter sw = new StreamWriter(strFilePath))
                    {
                        string localLine = "";
                        while (!sr.EndOfStream)
                        {
                            bool bTakenIn = false;

                            localLine = sr.ReadLine();

                            // Only spaces are trimmed, and the match uses Contains, so a key found
                            // anywhere in a line replaces the whole line, including any trailing
                            // text.
                            string line = localLine.Trim(' ');

                            // FindIndex returns the first key in array order that the line
                            // contains, or -1 if none match.
                            int nIndex = Array.FindIndex(Dssl_Setting_String, 0, str => line.Contains(str));

                            if (nIndex != -1)
                            {
                                bTakenIn = true;

                                sw.Write(Dssl_Setting_String[nIndex]);

                                switch ((Dssl_Setting)nIndex)
                                {
                                    case Dssl_Setting.Dssl_HalfLifePeriod:
                                        // The value is written with two decimals, so the default
                                        // 21672.0 becomes 21672.00.
                                        sw.Write(string.Format("{0:F2}", param.fHalfLifePeriod));
                                        break;

                                    case Dssl_Setting.Dssl_ImgTimeFilePath:
                                        sw.Write(param.strImgTimeFilePath);
                                        break;

                                    case Dssl_Setting.Dssl_RawFrameDataPath:
                                        sw.Write(param.strRawFrameDataPath);
                                        break;

                                    case Dssl_Setting.Dssl_RawFrameDataOffset:
                                        sw.Write(param.nRawFrameDataOffset);
                                        break;

                                    case Dssl_Setting.Dssl_ImageXSize:
                                        sw.Write(param.nImageXSize);
                                        break;

                                    case Dssl_Setting.Dssl_ImageYSize:
                                        sw.Write(param.nImageYSize);
                                        break;

                                    case Dssl_Setting.Dssl_ImageFrames:
                                        sw.Write(param.nImageFrames);
                                        break;

                                    default:
                                        break;
                                }
                                // Replaced lines end in a bare newline, while copied lines get
                                // WriteLine's default line ending.
                                sw.Write(";\n");
                            }

                            if (!bTakenIn)
                            {
                                sw.WriteLine(localLine);
                            }
                        }

                        sw.Flush();
                        sw.Close();
                        sr.Close();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("探头屏蔽参数文件读写异常，{0:S}", e.Message));
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Values written into the .par file; PrepareParam overwrites the size, frame, path, offset and
    /// half-life fields before each run.
    /// </summary>
    public class DsslParam
    {
        public float fHalfLifePeriod = 21672.0f;//核素半衰期
        public int nImageXSize = 512;
        public int nImageYSize = 512;
        public int nImageFrames = 15;//输出15帧图像数据
        public string strRawFrameDataPath = "";//输出图像数据文件路径
        public string strImgTimeFilePath = "";//第三个参数明细文件
        public int nRawFrameDataOffset = 0;
    }

    /// <summary>
    /// Result of one QC run: header details set in PrepareParam and SetDataDet, plus the three
    /// algorithm outputs fL, fLF and fLS set in Calculate.
    /// </summary>
    public class DsslResultsParam
    {
        public DateTime dtQC;
        public int nDetectorSn = 1;
        public string strIsotope = "";
        public string strCollType = "LEGP";
        public float fLS = 0.0f;
        public float fLF = 0.0f;
        public float fL = 0.0f;
    }

    /// <summary>
    /// Holds one detector's instances; 15 is the only count treated as valid.
    /// </summary>
    public class DetInputData
    { //XX探一个DTestInput
        private List<NovelInstance> m_listOriImageInst = new List<NovelInstance>();

        //存储listInst
        public List<NovelInstance> ListOriImageInst
        {
            get { return m_listOriImageInst; }
        }
        /// <summary>
        /// True for any count other than 15, not only for an empty list.
        /// </summary>
        public bool IsNull()
        {
            return m_listOriImageInst.Count() != 15;
        }
        /// <summary>
        /// Returns -1 for an invalid set, so a valid set always reports 15.
        /// </summary>
        public int NumOfFrames()
        {
            if (IsNull())
            {
                return -1;
            }
            return m_listOriImageInst.Count();
        }
    }

    /// <summary>
    /// One per detector; holds that detector's input instances, parameters, results and algorithm
    /// handle.
    /// </summary>
    public class DsslProcessUnit
    {
        public NovelProtocolInterface.INovelActivity Activity                   //各处理对象实体对象应该只在这里设置
        { get; set; }

        public int m_nDetNum = 1; //设置当前处理所对应的探头号
        DsslParam m_dsslParam = new DsslParam();

        DsslResultsParam m_dsslResults = new DsslResultsParam();
        public DsslResultsParam DsslResults
        {
            get
            {
                return m_dsslResults;
            }
        }

        public DetInputData m_inputData = new DetInputData();//存储算法的输入数据
        IntPtr m_Algorithm = IntPtr.Zero;       //一探对应一个算法实例

        /// <summary>
        /// Set to true by every SetDsslData and AddImageInst call and never reset in this class.
        /// </summary>
        public bool HaveData { get; set; } = false;
        /// <summary>
        /// Supplies the algorithm and library names passed to InitAlgorith, and the finish code
        /// that Calculate's return value must equal.
        /// </summary>
        AlgorithCSWrapper.St_AlgorithType st_AlgorithType
            = new AlgorithCSWrapper.St_AlgorithType("QualityControlIndex", "SystemDetectorShieldLeakage", "G:\\test\\SystemDetectorShieldLeakage.par", 0);
        /// <summary>
        /// The algorithm instance is created here, so each unit holds a live handle from
        /// construction until Release.
        /// </summary>
        public DsslProcessUnit()
        {
            Debug.WriteLine("DsslProcessUnit Begin");

            m_Algorithm = AlgorithCSWrapper.AlgorithWrapper.InitAlgorith(st_AlgorithType.strAlgorith, "", st_AlgorithType.strDllName);

            Debug.WriteLine("DsslProcessUnit end");

            HaveData = false;
        }

        public void Release()
        {
            //调用DLL的退出函数释放读取到的IMG图像数据
            //调用算法DLL的CloseAlgorithm函数

            AlgorithCSWrapper.AlgorithWrapper.UnloadAlgorith(m_Algorithm);

            m_Algorithm = IntPtr.Zero;
        }

        // 探头屏蔽泄漏 QC
        public bool Calculate()
        {
            string strPar = "";         //算法DLL计算文件
            // PrepareParam fills m_dsslParam and the .par path; any failure there stops before the
            // algorithm runs.
            if (!PrepareParam(ref m_dsslParam, ref strPar)) return false;

            int nRet = AlgorithCSWrapper.AlgorithWrapper.Calculate(m_Algorithm, strPar, "", 0);

            // Any return other than the finish code counts as failure, and the previous results
            // stay unchanged.
            if (nRet != st_AlgorithType.nFinshCode)
            {
                return false;
            }
            //1 获取返回结果
            int nItems = 3; //预设为3个参数值。
            IntPtr pExportData = IntPtr.Zero;

            float[] fExportData = new float[nItems];
            // Expected size is 4 bytes per float times 3 values, which is 12 bytes.
            int nTotalBytes = Marshal.SizeOf(fExportData[0]) * nItems;
            int nReturnBytes = 0;

            AlgorithCSWrapper.AlgorithWrapper.GetOutput(m_Algorithm, ref pExportData, ref nReturnBytes);
            bool bRet = false;
            // Results are copied only when exactly 12 bytes come back; any other size leaves
            // DsslResults as it was and returns false.
            if (nReturnBytes == nTotalBytes)
            {
                Marshal.Copy(pExportData, fExportData, 0, nItems);
                // The output order is L, then LF, then LS.
                m_dsslResults.fL = fExportData[0];
                m_dsslResults.fLF = fExportData[1];
                m_dsslResults.fLS = fExportData[2];
                bRet = true;
            }

            return bRet;
        }
        /// <summary>
        /// param is passed by ref so the filled values stay in m_dsslParam; all three files share
        /// one prefix built from the current time down to milliseconds, so each run writes new
        /// files.
        /// </summary>
        public bool PrepareParam(ref DsslParam param, ref string strParFilePath)
        {
            if (m_inputData.IsNull())//接收15帧图像数据
            {
                return false;
            }

            string strInputDataFilePath = AlgorithCSWrapper.St_AlgorithType.GetParamPath();

            string strTime = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            param.strRawFrameDataPath = strInputDataFilePath + strTime + ".dat";
            param.strImgTimeFilePath = strInputDataFilePath + strTime + "imgTime.txt";
            param.nRawFrameDataOffset = 0;//第0帧

            //输入文件 1存储取出来的图像点数据，2临时文件存储时间信息
            NovelInstance SingleImageTemp = m_inputData.ListOriImageInst[1];

            // Header values come from the second instance (index 1); a null there aborts before
            // any file is written.
            if (SingleImageTemp == null)
            {
                return false;
            }

            m_dsslResults.strCollType = DcmFun.GetCollimatorName(SingleImageTemp);
            m_dsslResults.dtQC = utils.getAcquisitionDateTime(SingleImageTemp);

            string strIsotope = "";
            // The half-life comes back in seconds, and the isotope name comes back through the ref
            // argument.
            param.fHalfLifePeriod = DcmFun.GetIsotopHalfLifeToS(SingleImageTemp, ref strIsotope);
            m_dsslResults.strIsotope = strIsotope;

            param.nImageXSize = SingleImageTemp.Width;
            param.nImageYSize = SingleImageTemp.Height;

            param.nImageFrames = m_inputData.NumOfFrames();//上一步取图像阶段读到了m_inputData中30张图，取出了15张图

            strParFilePath = strInputDataFilePath + strTime + ".par";

            // Files are written in this order, and the first failure returns false; any files
            // already written stay on disk.
            if (!DsslParam_InputFile.SaveDssl_InputFile(strParFilePath, param)) return false;//输出参数文件

            if (!SaveInputDataFile(param.strRawFrameDataPath)) return false;

            if (!SaveImgTimeFile(param.strImgTimeFilePath, m_inputData.ListOriImageInst)) return false;

            return true;
        }

        //strFilePath = 路径+时间imgTime.txt
        private bool SaveImgTimeFile(string strFilePath, List<NovelInstance> listInst)
        {
            // Requires a path, at least one instance and a non-null first instance, whose
            // acquisition time is the zero point for all lines.
            if (strFilePath.Length == 0 || listInst.Count() <= 0 || listInst[0] == null)
            {
                return false;
            }

            if (File.Exists(strFilePath))
            {
                File.Delete(strFilePath);
            }

            DateTime dtFirstAcquisition = Utils2020.utils.getAcquisitionDateTime(listInst[0]);

            try
            {
                using (StreamWriter sw = new StreamWriter(strFilePath))
                {
                    for (int i = 0; i < listInst.Count(); ++i)
                    {
                        NovelInstance inst = listInst[i];
                        // Null instances are skipped, so the file can have fewer lines than there
                        // are instances.
                        if (inst == null)
                        {
                            continue;
                        }

                        // Each line is start,end in whole seconds from the first acquisition; for
                        // example, an instance acquired 60 s after the first with
                        // ActualFrameDuration 30000 ms gives 60,90.
                        int nStart = (int)utils.getAcquisitionDateTime(inst).Subtract(dtFirstAcquisition).TotalSeconds;
                        string strActualFrameDuration = inst.nMImageModule.ActualFrameDuration;
                        // Integer division truncates, so 30500 ms counts as 30 s; a non-numeric
                        // duration throws and is reported by the catch below.
                        int nDuration = int.Parse(strActualFrameDuration) / 1000;   //单位s
                        int nEnd = nStart + nDuration;

                        sw.Write(nStart);
                        sw.Write(",");
                        sw.Write(nEnd);
                        sw.Write("\n");
                    }

                    sw.Flush();
                    sw.Close();
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(string.Format("系统平面灵敏度和穿透性写信息文件异常，{0:S}", e.Message));
                return false;
            }

            return true;
        }

        //原始输入该探头所有图像(只要一位数组，程序根据NumOfFrames切割) strDataFilePath = 路径+时间.dat
        private bool SaveInputDataFile(string strFilePath)
        {
            if (strFilePath.Length == 0)
            {
                return false;
            }

            if (m_inputData.IsNull())
            {
                return false;
            }

            // The first instance's width and height size every frame slot; for 512 x 512 and 15
            // frames the buffer holds 3,932,160 floats.
            NovelInstance SingleImageTemp = m_inputData.ListOriImageInst[0];
            ushort usWidth = SingleImageTemp.Width;
            ushort usHeight = SingleImageTemp.Height;
            //书写对象
            long nNumOfProjections = m_inputData.NumOfFrames();
            //原始数据
            int nTotalRawSize = Convert.ToInt32(usWidth * usHeight * nNumOfProjections);

            int nActualUsedDetID = m_nDetNum;//得到预设定的探头号

            List<NMDetectorItem> listDetectorInfoSQ = SingleImageTemp.nMDetectorModule.listDetectorInfoSQ;

            // With only one detector entry in the header, frames are read as detector 1 whatever
            // m_nDetNum is.
            if (1 == listDetectorInfoSQ.Count)
            {
                nActualUsedDetID = 1;
            }

            // Slots of skipped instances or frames stay zero, so later frames keep their own
            // offsets.
            float[] pfImageBuffer = new float[nTotalRawSize];

            for (int i = 0; i < m_inputData.ListOriImageInst.Count(); ++i)
            {
                NovelInstance inst = m_inputData.ListOriImageInst[i];
                if (inst == null)
                {
                    //考虑到插入的过程，Novel的内部会做处理使得这里出现NULL数据，直接跳过
                    continue;
                }

                // Only the detector argument is set, and only the first returned frame is used.
                List<NovelFrame> frames = inst.GetFrame_NM(-1, nActualUsedDetID, -1, -1, -1, -1, -1, -1, -1); //获取第i帧数据指针
                if (frames == null || frames.Count == 0 || frames[0] == null)
                {
                    //NovelImage中会生成NULL的帧
                    continue;
                }

                ushort[] pusFrame = frames[0].GetPixelData<ushort>();
                if (pusFrame == null)
                {
                    continue;
                }

                //一帧的数据按像素拷贝

                for (int j = 0; j < usWidth * usHeight; j++)
                {
                    // Frame i starts at i * width * height, and each ushort pixel is widened to a
                    // float.
                    pfImageBuffer[i * usWidth * usHeight + j] = pusFrame[j];
                }


            }

            // An existing file with the same name is left as it is, and the method still reports
            // success.
            if (!File.Exists(strFilePath))
            {
                //写二进制文件,写15帧
                using (BinaryWriter bw = new BinaryWriter(File.Open(strFilePath, FileMode.Create)))
                {
                    // At 4 bytes per float, 3,932,160 floats become 15,728,640 bytes, written as
                    // one block.
                    byte[] pTem = new byte[nTotalRawSize * 4]; //strType为"MY_FLOAT",数据为浮点数,每个数据占4字节
                    Buffer.BlockCopy(pfImageBuffer, 0, pTem, 0, pTem.Length);
                    bw.Write(pTem);
                }
            }

            return true;



        }

        /// <summary>
        /// Replaces the input set rather than appending to it, and keeps the result record's
        /// detector number in step.
        /// </summary>
        public void SetDsslData(DetInputData detInputData, int nDetNum)//输入探头数据，输入探头编号
        {
            m_inputData = detInputData;
            m_nDetNum = nDetNum;
            m_dsslResults.nDetectorSn = m_nDetNum;

            HaveData = true;
        }
        /// <summary>
        /// Same as the overload above, but keeps the current detector number.
        /// </summary>
        public void SetDsslData(DetInputData detInputData)//输入探头数据
        {
            m_inputData = detInputData;

            HaveData = true;
        }

        /// <summary>
        /// Appends to the current input set and skips nulls; HaveData becomes true even if nothing
        /// was added.
        /// </summary>
        public void AddImageInst(List<NovelInstance> listInst)
        {
            for (int i = 0; i < listInst.Count(); ++i)
            {
                if (listInst[i] != null)
                    m_inputData.ListOriImageInst.Add(listInst[i]);
            }

            HaveData = true;
        }

        /// <summary>
        /// Sets which detector's frames SaveInputDataFile requests when the header lists more than
        /// one detector.
        /// </summary>
        public void SetDataDet(int nDetNum)
        {
            m_nDetNum = nDetNum;
            m_dsslResults.nDetectorSn = m_nDetNum;
        }

        /// <summary>
        /// Returns null until data has been set, or when the set is empty.
        /// </summary>
        public NovelInstance GetFirstData()
        {
            if (HaveData && m_inputData.ListOriImageInst.Count() > 0)
                return m_inputData.ListOriImageInst[0];
            else
                return null;
        }
        // 每次跑一个算法，2探头是程序内部的概念，算法并不知情

        #region log
        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="strLog"></param>
        public void WriteLog(string strLog)
        //写日志
        {
            // Appends one timestamped line to a per-day file in the Log folder under the
            // application base directory, creating the folder first if needed.
            string folder = AppDomain.CurrentDomain.BaseDirectory + @"Log";
            string fileName = DateTime.Now.ToString("yyyyMMdd") + ".txt";
            fileName = folder + "\\" + fileName;
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            FileStream fs;
            if (File.Exists(fileName))
            {
                fs = new FileStream(fileName, FileMode.Append, FileAccess.Write);
            }
            else
            {
                fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            }
            StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " --- " + strLog);
            sw.Close();
            fs.Close();
            return;
        }
        #endregion
    }
}
