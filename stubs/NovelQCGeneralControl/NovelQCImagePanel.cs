// Stand-in for the platform's NovelQCImagePanel: a titled view of one image.
using System.Windows;
using System.Windows.Controls;
using ImageViewer.ImageInteractionControl;

namespace NovelQCGeneralControl
{
    public class NovelQCImagePanel : UserControl
    {
        private TextBlock m_titleBlock = new TextBlock();

        public NovelQCImagePanel()
        {
            m_titleBlock.HorizontalAlignment = HorizontalAlignment.Center;
            ImageViewController = new ImageViewController();

            DockPanel root = new DockPanel();
            DockPanel.SetDock(m_titleBlock, Dock.Top);
            root.Children.Add(m_titleBlock);
            root.Children.Add(ImageViewController);
            Content = root;
        }

        public string ImageViewTitle
        {
            get { return m_titleBlock.Text; }
            set { m_titleBlock.Text = value; }
        }

        public ImageViewController ImageViewController { get; private set; }
    }
}
