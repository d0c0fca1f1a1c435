/*
 * Hosts the two detector views and routes activity updates to them. Setting Activity passes it to
 * both views. When that activity is a NovelQCDetSystemShieldLeakageActivity_Static, each view also
 * gets its own detector's process unit. UpdatePanel maps command strings to an image or result
 * refresh on one view, and Show applies visibility on the UI thread.
 */
using NovelProtocolInterface;
using ShareLibraryWPF;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace NovelQCDetSystemShieldLeakageActivityNS
{
    /// <summary>
    /// NovelQCDSSLPanel.xaml 的交互逻辑
    /// </summary>
    public partial class NovelQCDSSLPanel : UserControl, INovelActivityDisplayWidget
    {
        private INovelActivity _activity = null;

        public NovelQCDSSLPanel()
        {
            InitializeComponent();
            QCDSSLDet1Panel.DetectorName = "探测器1";
            QCDSSLDet2Panel.DetectorName = "探测器2";
            StyleChange.TextTextBlock(this);
        }
        public INovelActivity Activity
        {
            get { return _activity; }
            // Both views receive the activity before the process units are attached. An activity
            // of another type leaves any previously assigned process units in place.
            set
            {
                _activity = value;
                QCDSSLDet1Panel.Activity = _activity;
                QCDSSLDet2Panel.Activity = _activity;
                UpdateProcessUnit();
            }
        }

        public string Title { get; set; }

        public void Show(bool bShow)
        {
            // From a non-UI thread the change is queued with BeginInvoke, so it takes effect later
            // and the caller does not wait. Hidden keeps the panel's layout space, unlike
            // Collapsed.
            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                if (bShow)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Visibility = Visibility.Visible;
                    }));
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Visibility = Visibility.Hidden;
                    }));
                }
            }
            else
            {
                if (bShow)
                {
                    Visibility = Visibility.Visible;
                }
                else
                {
                    Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// An empty or unrecognised command falls to the default branch and changes nothing.
        /// </summary>
        public void UpdatePanel(string updateContent = "")
        {
            switch (updateContent)
            {
                case NovelQCDetSystemShieldLeakageActivity_Static.ActivityCommandDefine.UpdateDet1Image:
                    if (!(QCDSSLDet1Panel is null))
                    {
                        QCDSSLDet1Panel.UpdateImage();
                    }
                    break;
                case NovelQCDetSystemShieldLeakageActivity_Static.ActivityCommandDefine.UpdateDet2Image:
                    if (!(QCDSSLDet2Panel is null))
                    {
                        QCDSSLDet2Panel.UpdateImage();
                    }
                    break;
                case NovelQCDetSystemShieldLeakageActivity_Static.ActivityCommandDefine.UpdateDet1QCResult:
                    if (!(QCDSSLDet1Panel is null))
                    {
                        QCDSSLDet1Panel.UpdateResultsWidget();
                    }
                    break;
                case NovelQCDetSystemShieldLeakageActivity_Static.ActivityCommandDefine.UpdateDet2QCResult:
                    if (!(QCDSSLDet2Panel is null))
                    {
                        QCDSSLDet2Panel.UpdateResultsWidget();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reports the first view's CalcDetector flag, which defaults to true.
        /// </summary>
        public bool IsFirstDetSelected()
        {
            return QCDSSLDet1Panel.CalcDetector;
        }

        public bool IsSecondDetSelected()
        {
            return QCDSSLDet2Panel.CalcDetector;
        }

        public void UpdateDet1CollType(string strCollType)
        {
            QCDSSLDet1Panel.UpdateCollType(strCollType);
        }

        public void UpdateDet2CollType(string strCollType)
        {
            QCDSSLDet2Panel.UpdateCollType(strCollType);
        }

        private void UpdateProcessUnit()
        {
            NovelQCDetSystemShieldLeakageActivity_Static dsslActivity = Activity as NovelQCDetSystemShieldLeakageActivity_Static;
            // Returning here keeps whatever process units the views already hold.
            if (dsslActivity is null)
            {
                return;
            }

            QCDSSLDet1Panel.CurrentProcessUnit = dsslActivity.Det1DsslProcessUnit;
            QCDSSLDet2Panel.CurrentProcessUnit = dsslActivity.Det2DsslProcessUnit;
        }
        /// <summary>
        /// The handler is empty, so loading the first view triggers no extra work.
        /// </summary>
        private void QCDSSLDet1Panel_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
