/*
 * Drives the two-step shield-leakage QC activity for a two-detector system. Step 0 (LoadImage)
 * takes 30 incoming instances, gives the first 15 to detector 1's DsslProcessUnit and the last 15
 * to detector 2's, and asks the panel to show them. Step 1 (Calc) runs the algorithm for each
 * detector the panel has selected and asks the panel to show that detector's results. Panel
 * traffic travels as string command IDs through OnCustomPanelCommand, which restarts the Calc step
 * for recalculation commands and forwards every other ID to the panel. Init must succeed before
 * the panel and units are wired up, and Uninit releases both units before unloading the algorithm
 * library.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NovelGeneralActivity;
using NovelProtocolInterface;

using NovelPathHelper;
using System.Windows;

using System.Runtime.InteropServices;
using System.Diagnostics;

using AlgorithCSWrapper;
using NovelImageObjectNS;
using Utils2020;


using ShareLibraryWPF;



namespace NovelQCDetSystemShieldLeakageActivityNS
{
    class NovelQCDetSystemShieldLeakageActivity_Static : NovelGeneralActivity.NovelGeneralActivity
    {
        public override string ActivityName
        {
            get { return "NovelQCDetSystemShieldLeakageActivity_Static"; }
        }


        /// <summary>
        /// Cache of all 30 input instances in Inputers order; indices 0-14 belong to detector 1 and
        /// 15-29 to detector 2.
        /// </summary>
        private List<NovelInstance> m_listOriImageInst = new List<NovelInstance>();

        public List<NovelInstance> ListOriImageInst
        {
            get
            {
                return m_listOriImageInst;
            }
        }

        /// <summary>
        /// One processing unit per detector; each creates its own algorithm instance in its
        /// constructor, so both handles exist from construction until Uninit.
        /// </summary>
        private DsslProcessUnit m_dsslFirstDetProcessUnit = new DsslProcessUnit();
        private DsslProcessUnit m_dsslSecondDetProcessUnit = new DsslProcessUnit();

        public DsslProcessUnit Det1DsslProcessUnit
        {
            get
            {
                return m_dsslFirstDetProcessUnit;
            }
        }

        public DsslProcessUnit Det2DsslProcessUnit
        {
            get
            {
                return m_dsslSecondDetProcessUnit;
            }
        }

        /// <summary>
        /// The steps are registered in order, so index 0 is LoadImage and index 1 is Calc, matching
        /// the cases in DataProcessingStep.
        /// </summary>
        public NovelQCDetSystemShieldLeakageActivity_Static()
        {
            _activityProcessingStep.Add(new ActivityProcessingStep("LoadImage"));
            _activityProcessingStep.Add(new ActivityProcessingStep("Calc"));
        }

        public override int Init()
        {
            // Wiring happens only when the base initialisation returns 0; on any other code the
            // panel stays unset and the units keep their default detector numbers.
            int nRet = base.Init();

            if (0 == nRet)
            {
                _ActivityDisplayWidget = new NovelQCDSSLPanel();//Panel必须在Init之后创建,不然没有实例，XAML中元素来不及创建

                _ActivityDisplayWidget.Activity = this;

                m_dsslFirstDetProcessUnit.Activity = this;
                m_dsslSecondDetProcessUnit.Activity = this;
                // Detector numbers 1 and 2 go into each unit's result record and later decide
                // which detector's frames are read.
                m_dsslFirstDetProcessUnit.SetDataDet(1);
                m_dsslSecondDetProcessUnit.SetDataDet(2);
            }

            return nRet;
        }

        public override void Uninit()//GF中调用System_ChildBase，再调用Activity各参数的释放
        {
            // Both algorithm instances are released before the algorithm library itself is
            // unloaded.
            if (m_dsslFirstDetProcessUnit != null)
                m_dsslFirstDetProcessUnit.Release();
            if (m_dsslSecondDetProcessUnit != null)
                m_dsslSecondDetProcessUnit.Release();

            AlgorithWrapper.UnloadDll();
        }

        protected override int DataProcessingStep()
        {
            switch (_currentProcessingStepIndex)
            {
                case 0://Load image
                    {
                        bool bRefresh = false;

                        // Once SetDsslData has run, HaveData stays true, so re-entering this step
                        // only refreshes the panel images instead of splitting the inputs again.
                        if (m_dsslFirstDetProcessUnit.HaveData)
                        {
                            OnCustomPanelCommand(ActivityCommandDefine.UpdateDet1Image, null);
                            bRefresh = true;
                        }

                        if (m_dsslSecondDetProcessUnit.HaveData)
                        {
                            OnCustomPanelCommand(ActivityCommandDefine.UpdateDet2Image, null);
                            bRefresh = true;
                        }

                        if (bRefresh)
                        {
                            break;
                        }

                        // Exactly 30 inputs, 15 frames per detector, are required; any other count
                        // leaves the step without loading anything.
                        if (Inputers.Count != 30) //流程通知有数据流动进来
                        {
                            //有时候虽然通知了进入本Activity，但实际没有数据流...
                            break;
                        }


                        //得到所有Inst1-15Inst16-30
                        if (m_listOriImageInst.Count != Inputers.Count)
                        {
                            // Reached only when the cache size differs from the input count; each
                            // input's data body is cast with as, so anything that is not a
                            // NovelInstance is stored as null.
                            for (int i = 0; i < Inputers.Count; ++i)
                            {
                                NovelInstance inst = Inputers[i].DataSource.DataBody as NovelInstance;

                                m_listOriImageInst.Add(inst);
                            }
                        }

                        //0-14 分给一探
                        DetInputData det1DsslInput = new DetInputData();
                        DetInputData det2DsslInput = new DetInputData();
                        for (int i = 0; i < 15; ++i)
                        {
                            det1DsslInput.ListOriImageInst.Add(m_listOriImageInst[i]);
                        }
                        //15 - 29 分给二探
                        for (int i = 15; i < 30; ++i)
                        {
                            det2DsslInput.ListOriImageInst.Add(m_listOriImageInst[i]);
                        }

                        //存储算法所需数据，判断算法参数，调用算法函数预处理函数，图像显示
                        m_dsslFirstDetProcessUnit.SetDsslData(det1DsslInput, 1);
                        // The detector number passed here matches the one set in Init and is
                        // written into the result record again.
                        m_dsslSecondDetProcessUnit.SetDsslData(det2DsslInput, 2);

                        OnCustomPanelCommand(ActivityCommandDefine.UpdateDet1Image, null);
                        OnCustomPanelCommand(ActivityCommandDefine.UpdateDet2Image, null);
                        break;
                    }
                case 1://QC
                    {

                        // Without the panel there is no way to know which detectors are selected,
                        // so nothing is calculated.
                        NovelQCDSSLPanel panel = _ActivityDisplayWidget as NovelQCDSSLPanel;
                        if (panel == null)
                        {
                            break;
                        }

                        if (panel.IsFirstDetSelected())
                        {
                            // Calculate writes the parameter and data files, runs the algorithm
                            // and, on success, stores the three leakage values in DsslResults for
                            // the panel to read.
                            m_dsslFirstDetProcessUnit.Calculate();
                            OnCustomPanelCommand(ActivityCommandDefine.UpdateDet1QCResult, null);//Det1.
                        }
                        if (panel.IsSecondDetSelected())
                        {
                            m_dsslSecondDetProcessUnit.Calculate();
                            OnCustomPanelCommand(ActivityCommandDefine.UpdateDet2QCResult, null);//Det2.
                        }
                        break;
                    }
                default: break;
            }   

             // Every path through both steps, including the early breaks, ends in the base step
             // handling.
             return base.DataProcessingStep();
        }

        public override int OnCustomPanelCommand(string strCommandID, object value)
        {
            // Recalculation commands restart at step index 1, so only Calc runs again on the data
            // already loaded.
            if (strCommandID == ActivityCommandDefine.ReCalc_Det1Command
                || strCommandID == ActivityCommandDefine.ReCalc_Det2Command)
            {
                RestartStep(1, null);
            }

            if (strCommandID != ActivityCommandDefine.ReCalc_Det1Command
                && strCommandID != ActivityCommandDefine.ReCalc_Det2Command)
            {
                // Update commands, including those this class sends itself from
                // DataProcessingStep, are passed to the panel so it refreshes its view.
                ActivityDisplayWidget.UpdatePanel(strCommandID);
            }            

            // Every command, the recalculation ones too, is then handed to the base class.
            return base.OnCustomPanelCommand(strCommandID, value);
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal class ActivityCommandDefine
        {
            /// <summary>
            /// Command IDs passed to the panel through UpdatePanel; the image and QC-result IDs are
            /// raised by this class, and the two recalculation IDs are handled only by restarting
            /// Calc.
            /// </summary>
            public const string UpdateDet1Image = "Update_Det1Image";   
            public const string UpdateDet2Image = "Update_Det2Image";

            public const string UpdateDet1QCResult    = "Update_Det1QCResult";
            public const string UpdateDet2QCResult    = "Update_Det2QCResult";
            public const string ReCalc_Det1Command = "ReCalc_Det1";
            public const string ReCalc_Det2Command = "ReCalc_Det2";
        }
    }
}
