/*
 * Entry class of the library: each CreateGFCreator call builds a new NovelGFCreator and returns it
 * as an INovelGeneralCreator, through which callers list and create the activity classes this
 * library supports.
 */
using NovelGeneralCreatorNS;

namespace NovelGeneralFactoryNS
{
    /// <summary>
    /// 这是一个DLL的导出主类，必须提供应以的方法，用于返回实现本动态库实现的功能
    /// 
    /// 用户需要自行修改此类，使其符合本项目的要求。
    /// 
    /// </summary>
    public class DllMain
    {


        /// <summary>用户需要重载此方法
        /// 
        /// 此方法返回一个对象，当系统卸载本Dll时，系统通过一定方法来调用此类
        /// 
        /// </summary>
        /// <returns></returns>
        public INovelGeneralCreator CreateGFCreator()
        {
            NovelQCDetSystemShieldLeakageActivityNS.NovelGFCreator gfCreator = new NovelQCDetSystemShieldLeakageActivityNS.NovelGFCreator();

            return gfCreator;
        }
    }
}
