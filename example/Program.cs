// Example host: does the QC platform's part to start the plug-in. It builds the activity through
// the DLL's factory, hands it the DICOM files named on the command line (15 images of detector 1,
// then 15 of detector 2), runs its steps and shows its panel in a window.
using System;
using System.Collections.Generic;
using System.Windows;
using NovelGeneralActivity;
using NovelGeneralCreatorNS;
using NovelGeneralFactoryNS;
using NovelImageInterface;
using NovelImageObjectNS;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            INovelGeneralCreator creator = new DllMain().CreateGFCreator();
            NovelGeneralActivity.NovelGeneralActivity activity
                = creator.CreateObject(creator.GFClassList[0]) as NovelGeneralActivity.NovelGeneralActivity;
            activity.Init();

            List<NovelInstance> listInst = new List<NovelInstance>();
            foreach (string strFile in args)
            {
                NovelStudyTree.Instance().OpenDicomFile(strFile, ref listInst);
            }
            foreach (NovelInstance inst in listInst)
            {
                activity.Inputers.Add(new NovelDataInputer { DataSource = new NovelDataSource { DataBody = inst } });
            }

            activity.RestartStep(0, null);

            Window window = new Window();
            window.Title = activity.ActivityName;
            window.Content = activity.ActivityDisplayWidget;
            window.Closed += (sender, e) => activity.Uninit();
            new Application().Run(window);
        }
    }
}
