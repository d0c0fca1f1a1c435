// Stand-in for the platform's image viewer (ImageViewer.ImageInteractionControl): a plain view that
// draws an instance's first frame in grayscale.
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NovelImageObjectNS;

namespace ImageViewer.ImageInteractionControl
{
    public class ImageViewController : Image
    {
        public ImageViewController()
        {
            Stretch = Stretch.Uniform;
        }

        public void ClearImageContainers()
        {
            Source = null;
        }

        /// <summary>
        /// Draws the first frame, scaled between its own lowest and highest pixel.
        /// </summary>
        public void AddImageContainer(NovelInstance inst)
        {
            if (inst == null || inst.Frames.Count == 0)
            {
                return;
            }

            ushort[] pusPixels = inst.Frames[0].GetPixelData<ushort>();
            int nWidth = inst.Width;
            int nHeight = inst.Height;
            if (pusPixels == null || nWidth == 0 || nHeight == 0)
            {
                return;
            }

            int nMin = ushort.MaxValue;
            int nMax = 0;
            foreach (ushort usPixel in pusPixels)
            {
                if (usPixel < nMin) nMin = usPixel;
                if (usPixel > nMax) nMax = usPixel;
            }

            byte[] pGray = new byte[nWidth * nHeight];
            int nRange = nMax > nMin ? nMax - nMin : 1;
            for (int i = 0; i < pGray.Length; ++i)
            {
                pGray[i] = (byte)((pusPixels[i] - nMin) * 255 / nRange);
            }

            Source = BitmapSource.Create(nWidth, nHeight, 96, 96, PixelFormats.Gray8, null, pGray, nWidth);
        }
    }
}
