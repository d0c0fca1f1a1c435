// Stand-in for the platform's NovelGeneralActivity: the activity base class, its processing
// steps and the inputs the host hands to it. A plain stand-in that lets the plug-in run.
using System.Collections.Generic;
using NovelProtocolInterface;

namespace NovelGeneralActivity
{
    public class ActivityProcessingStep
    {
        public ActivityProcessingStep(string strName)
        {
            Name = strName;
        }

        public string Name { get; private set; }
    }

    public class NovelDataSource
    {
        public object DataBody { get; set; }
    }

    public class NovelDataInputer
    {
        public NovelDataSource DataSource { get; set; }
    }

    public class NovelGeneralActivity : INovelActivity
    {
        protected List<ActivityProcessingStep> _activityProcessingStep = new List<ActivityProcessingStep>();
        protected int _currentProcessingStepIndex = 0;
        protected INovelActivityDisplayWidget _ActivityDisplayWidget = null;

        public virtual string ActivityName
        {
            get { return ""; }
        }

        public INovelActivityDisplayWidget ActivityDisplayWidget
        {
            get { return _ActivityDisplayWidget; }
        }

        public List<NovelDataInputer> Inputers { get; } = new List<NovelDataInputer>();

        public virtual int Init()
        {
            return 0;
        }

        public virtual void Uninit()
        {
        }

        protected virtual int DataProcessingStep()
        {
            return 0;
        }

        public virtual int OnCustomPanelCommand(string strCommandID, object value)
        {
            return 0;
        }

        /// <summary>
        /// Runs the given step and every later one in order, as the host does.
        /// </summary>
        public void RestartStep(int nStep, object param)
        {
            for (int i = nStep; i < _activityProcessingStep.Count; ++i)
            {
                _currentProcessingStepIndex = i;
                DataProcessingStep();
            }
        }
    }
}
