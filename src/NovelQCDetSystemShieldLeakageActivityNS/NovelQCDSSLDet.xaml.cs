/*
 * Drives one detector's shield-leakage QC view: four image panels for source images and a value
 * table whose rows are shown or hidden by collimator type. The owning panel assigns Activity and
 * CurrentProcessUnit; image loading, recalculation and both update methods read CurrentProcessUnit
 * without a null check. m_strCollType is the shared state between the two halves. UpdateCollType
 * sets it and refreshes which row group is visible, and UpdateResults reads it to pick which row
 * group gets the values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ImageViewer.ImageInteractionControl;
using NovelPathHelper;
using Microsoft.Win32; 
using System.Collections.Generic;
using NovelProtocolInterface;
using NovelGeneralActivity;
using ShareLibraryWPF;
using NovelImageObjectNS;
using NovelImageInterface;

namespace NovelQCDetSystemShieldLeakageActivityNS
{
    /// <summary>
    /// NovelQCDSSLDet.xaml 的交互逻辑
    /// </summary>
    public partial class NovelQCDSSLDet : UserControl
    {
        /// <summary>
        /// Set by the owning panel. CalcDetCheckBox_Click acts only when this is a
        /// NovelGeneralActivity.
        /// </summary>
        public INovelActivity Activity { get; set; } = null;

        /// <summary>
        /// Supplies the detector number, the input images and the computed results. It stays null
        /// until the owning panel assigns it.
        /// </summary>
        public DsslProcessUnit CurrentProcessUnit { get; set; } = null;

        /// <summary>
        /// Defaults to true. The owning panel reads it through IsFirstDetSelected and
        /// IsSecondDetSelected.
        /// </summary>
        public bool CalcDetector { get; set; } = true;
        public string DetectorName { get; set; } = "";

        /// <summary>
        /// The LEGP default means the constructor shows only the LEGP rows until UpdateCollType or
        /// UpdateResultsWidget changes the type.
        /// </summary>
        private string m_strCollType = "LEGP";

        public NovelQCDSSLDet()
        {
            InitializeComponent();
            // Bindings without an explicit source resolve against this control's own properties,
            // such as CalcDetector and DetectorName.
            this.DataContext = this;
            QCValueTable.QCValueTableDisplayName = "探头屏蔽的QC结果";
            QCValueTable.LoadTableDataTemplateFile("..\\Config\\QCConfig\\DetSystemShieldLeakage\\DSSLValue.xml");

            QCImagePanel1.ImageViewTitle = "本底图像";
            QCImagePanel2.ImageViewTitle = "探头视野正下方图像";
            QCImagePanel3.ImageViewTitle = "机架正前方2m图像";
            QCImagePanel4.ImageViewTitle = "机架侧方2m图像";

            // Runs after the table template is loaded, because the hide calls address rows by keys
            // such as L_LEGP.
            ShowOrHideItem(m_strCollType);

            StyleChange.TextTextBlock(this);
        }

        /// <summary>
        /// Sends the recalculation command for detector 1 or 2, chosen by the process unit's
        /// detector number. Any other number sends nothing.
        /// </summary>
        private void CalcDetCheckBox_Click(object sender, RoutedEventArgs e)
        {
            NovelGeneralActivity.NovelGeneralActivity mGeneralAct = Activity as NovelGeneralActivity.NovelGeneralActivity;
            if(!(mGeneralAct is null))
            {
                if(CurrentProcessUnit.m_nDetNum == 1)
                    mGeneralAct.OnCustomPanelCommand(NovelQCDetSystemShieldLeakageActivity_Static.ActivityCommandDefine.ReCalc_Det1Command, null);
                if (CurrentProcessUnit.m_nDetNum == 2)
                    mGeneralAct.OnCustomPanelCommand(NovelQCDetSystemShieldLeakageActivity_Static.ActivityCommandDefine.ReCalc_Det2Command, null);
            }
        }

        /// <summary>
        /// Cancelling the dialog does nothing. Selecting three files calls OpenDicomFile and
        /// AddImageInst three times, once per file.
        /// </summary>
        private void onClickLoadFileBtn(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDlg = new OpenFileDialog();
            fileDlg.Multiselect = true;
            bool? result = fileDlg.ShowDialog();
            if (result == true)
            {
                List<NovelInstance> imageDetList = new List<NovelInstance>();
                foreach (string filename in fileDlg.FileNames)
                {
                    // Cleared per file so that AddImageInst receives only the instances opened
                    // from the current file, not those from earlier files.
                    imageDetList.Clear();
                    NovelStudyTree.Instance().OpenDicomFile(filename, ref imageDetList);
                    CurrentProcessUnit.AddImageInst(imageDetList);
                }
            }
        }

        public void UpdateCollType(string strCollType)
        {
            m_strCollType = strCollType;
            ShowOrHideItem(m_strCollType);
        }

        /// <summary>
        /// The helpers' flag means hide, so passing false shows a group. Exactly one group is ever
        /// visible. Any string other than LEHR, LEGP or HEGP, including MPH or an unknown value,
        /// shows the MPH group, and a null string throws at CompareTo.
        /// </summary>
        private void ShowOrHideItem(string strCollType)
        {
            if (strCollType.CompareTo("LEHR") == 0)
            {
                ShowOrHideLEHRItem(false);
                ShowOrHideLEGPItem(true);
                ShowOrHideHEGPItem(true);
                ShowOrHideMPHItem(true);
            }
            else if (strCollType.CompareTo("LEGP") == 0)
            {
                ShowOrHideLEHRItem(true);
                ShowOrHideLEGPItem(false);
                ShowOrHideHEGPItem(true);
                ShowOrHideMPHItem(true);
            }
            else if (strCollType.CompareTo("HEGP") == 0)
            {
                ShowOrHideLEHRItem(true);
                ShowOrHideLEGPItem(true);
                ShowOrHideHEGPItem(false);
                ShowOrHideMPHItem(true);
            }
            else
            {
                ShowOrHideLEHRItem(true);
                ShowOrHideLEGPItem(true);
                ShowOrHideHEGPItem(true);
                ShowOrHideMPHItem(false);
            }
        }
        /// <summary>
        /// Each collimator group has three rows, L_, LF_ and LS_, which UpdateResults fills from
        /// fL, fLF and fLS.
        /// </summary>
        private void ShowOrHideLEHRItem(bool bHide)
        {
            QCValueTable.HideValueData("L_LEHR", bHide);
            QCValueTable.HideValueData("LF_LEHR", bHide);
            QCValueTable.HideValueData("LS_LEHR", bHide);
        }
        private void ShowOrHideLEGPItem(bool bHide)
        {
            QCValueTable.HideValueData("L_LEGP", bHide);
            QCValueTable.HideValueData("LF_LEGP", bHide);
            QCValueTable.HideValueData("LS_LEGP", bHide);
        }
        private void ShowOrHideHEGPItem(bool bHide)
        {
            QCValueTable.HideValueData("L_HEGP", bHide);
            QCValueTable.HideValueData("LF_HEGP", bHide);
            QCValueTable.HideValueData("LS_HEGP", bHide);
        }
        private void ShowOrHideMPHItem(bool bHide)
        {
            QCValueTable.HideValueData("L_MPH", bHide);
            QCValueTable.HideValueData("LF_MPH", bHide);
            QCValueTable.HideValueData("LS_MPH", bHide);
        }

        /// <summary>
        /// Fills the header rows, then calls UpdateCollType before UpdateResults. UpdateResults
        /// picks its target rows from m_strCollType, so reversing the two calls would write the
        /// values into the previous type's group, which may be hidden.
        /// </summary>
        public void UpdateResultsWidget()
        {
            DsslResultsParam results = CurrentProcessUnit.DsslResults;
            QCValueTable.SetValueData("QCTime", results.dtQC.ToString());
            // A detector serial of 2 gives "探测器2".
            string strDetectorName = "探测器" + results.nDetectorSn.ToString();
            QCValueTable.SetValueData("DetectorName", strDetectorName);
            QCValueTable.SetValueData("IsotopeName", results.strIsotope);
            QCValueTable.SetValueData("CollType", results.strCollType);

            UpdateCollType(results.strCollType);
            UpdateResults(results);
        }

        /// <summary>
        /// Values are formatted to two decimals, so 1.234 is shown as "1.23". The branches mirror
        /// ShowOrHideItem, so the values always land in the one group currently visible.
        /// </summary>
        private void UpdateResults(DsslResultsParam results)
        {
            if (m_strCollType.CompareTo("LEHR") == 0)
            {
                QCValueTable.SetValueData("L_LEHR", results.fL.ToString("0.00"));
                QCValueTable.SetValueData("LF_LEHR", results.fLF.ToString("0.00"));
                QCValueTable.SetValueData("LS_LEHR", results.fLS.ToString("0.00"));
            }
            else if (m_strCollType.CompareTo("LEGP") == 0)
            {
                QCValueTable.SetValueData("L_LEGP", results.fL.ToString("0.00"));
                QCValueTable.SetValueData("LF_LEGP", results.fLF.ToString("0.00"));
                QCValueTable.SetValueData("LS_LEGP", results.fLS.ToString("0.00"));
            }
            else if (m_strCollType.CompareTo("HEGP") == 0)
            {
                QCValueTable.SetValueData("L_HEGP", results.fL.ToString("0.00"));
                QCValueTable.SetValueData("LF_HEGP", results.fLF.ToString("0.00"));
                QCValueTable.SetValueData("LS_HEGP", results.fLS.ToString("0.00"));
            }
            else
            {
                QCValueTable.SetValueData("L_MPH", results.fL.ToString("0.00"));
                QCValueTable.SetValueData("LF_MPH", results.fLF.ToString("0.00"));
                QCValueTable.SetValueData("LS_MPH", results.fLS.ToString("0.00"));
            }
        }

        /// <summary>
        /// Uses fixed positions 0, 1, 8 and 12 of ListOriImageInst, matching the panel titles set
        /// in the constructor. Fewer than 13 entries makes the indexer throw. Each panel is cleared
        /// first, so it shows only the newly added image.
        /// </summary>
        public void UpdateImage()
        {
            DetInputData inputData = CurrentProcessUnit.m_inputData;

            QCImagePanel1.ImageViewController.ClearImageContainers();
            QCImagePanel1.ImageViewController.AddImageContainer(inputData.ListOriImageInst[0]);

            QCImagePanel2.ImageViewController.ClearImageContainers();
            QCImagePanel2.ImageViewController.AddImageContainer(inputData.ListOriImageInst[1]);

            QCImagePanel3.ImageViewController.ClearImageContainers();
            QCImagePanel3.ImageViewController.AddImageContainer(inputData.ListOriImageInst[8]);

            QCImagePanel4.ImageViewController.ClearImageContainers();
            QCImagePanel4.ImageViewController.AddImageContainer(inputData.ListOriImageInst[12]);
        }

    }
}
