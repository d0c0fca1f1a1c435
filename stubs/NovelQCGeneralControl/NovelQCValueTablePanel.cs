// Stand-in for the platform's NovelQCValueTablePanel: a titled table of QC values whose rows, a
// key and a display name each, come from an XML template file.
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace NovelQCGeneralControl
{
    /// <summary>
    /// In this stub, a bold title sits above rows built from the XML template, one per distinct
    /// key, with a value cell that SetValueData fills and HideValueData collapses; keys not in the
    /// template are ignored.
    /// </summary>
    public class NovelQCValueTablePanel : UserControl
    {
        private TextBlock m_titleBlock = new TextBlock();
        private StackPanel m_rowsPanel = new StackPanel();

        private Dictionary<string, Grid> m_dictRows = new Dictionary<string, Grid>();
        private Dictionary<string, TextBlock> m_dictValues = new Dictionary<string, TextBlock>();

        public NovelQCValueTablePanel()
        {
            m_titleBlock.FontWeight = FontWeights.Bold;
            m_titleBlock.Margin = new Thickness(5);

            StackPanel root = new StackPanel();
            root.Children.Add(m_titleBlock);
            root.Children.Add(m_rowsPanel);
            Content = root;
        }

        public string QCValueTableDisplayName
        {
            get { return m_titleBlock.Text; }
            set { m_titleBlock.Text = value; }
        }

        /// <summary>
        /// One row per element of the file that has a Key and a Name attribute, with an empty
        /// value; a missing file leaves the table empty.
        /// </summary>
        public void LoadTableDataTemplateFile(string strFilePath)
        {
            m_rowsPanel.Children.Clear();
            m_dictRows.Clear();
            m_dictValues.Clear();

            if (!File.Exists(strFilePath))
            {
                return;
            }

            foreach (XElement item in XDocument.Load(strFilePath).Root.Elements())
            {
                string strKey = (string)item.Attribute("Key");
                if (strKey == null || m_dictRows.ContainsKey(strKey))
                {
                    continue;
                }

                Grid row = new Grid();
                row.Margin = new Thickness(5, 1, 5, 1);
                row.ColumnDefinitions.Add(new ColumnDefinition());
                row.ColumnDefinitions.Add(new ColumnDefinition());

                TextBlock nameBlock = new TextBlock();
                nameBlock.Text = (string)item.Attribute("Name") ?? strKey;
                TextBlock valueBlock = new TextBlock();
                Grid.SetColumn(valueBlock, 1);
                row.Children.Add(nameBlock);
                row.Children.Add(valueBlock);

                m_rowsPanel.Children.Add(row);
                m_dictRows.Add(strKey, row);
                m_dictValues.Add(strKey, valueBlock);
            }
        }

        public void SetValueData(string strKey, string strValue)
        {
            TextBlock valueBlock;
            if (m_dictValues.TryGetValue(strKey, out valueBlock))
            {
                valueBlock.Text = strValue;
            }
        }

        public void HideValueData(string strKey, bool bHide)
        {
            Grid row;
            if (m_dictRows.TryGetValue(strKey, out row))
            {
                row.Visibility = bHide ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
