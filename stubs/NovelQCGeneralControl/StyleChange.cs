// Stand-in for the platform's ShareLibraryWPF text style helper.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ShareLibraryWPF
{
    public static class StyleChange
    {
        /// <summary>
        /// Gives all text under the element one font, through the inherited font property.
        /// </summary>
        public static void TextTextBlock(DependencyObject element)
        {
            element.SetValue(TextElement.FontFamilyProperty, new FontFamily("Microsoft YaHei"));
        }
    }
}
