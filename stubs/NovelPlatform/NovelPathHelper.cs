// Stand-in for the platform's NovelPathHelper: where the algorithms' parameter templates lie.
namespace NovelPathHelper
{
    public static class AlgorithmHelper
    {
        /// <summary>
        /// The repository's Config folder, relative to the working directory one level up, as the
        /// detector panel names its own ..\Config files.
        /// </summary>
        public static string AlgorithmNEMA_TemplatesPath
        {
            get { return "..\\Config"; }
        }
    }
}
