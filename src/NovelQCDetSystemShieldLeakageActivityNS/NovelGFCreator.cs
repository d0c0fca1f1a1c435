/*
 * Factory handed out by DllMain. GFClassList reports the one activity class name it supports, and
 * CreateObject builds a new instance of that activity when given the same name.
 */
using System;
using NovelProtocolInterface;
using NovelGeneralCreatorNS;
using NovelGeneralActivity;

namespace NovelQCDetSystemShieldLeakageActivityNS
{
    public class NovelGFCreator : INovelGeneralCreator
    {      
        private string[] SupportClassNames = new string[]
        {   
            "NovelQCDetSystemShieldLeakageActivity_Static",
        };
        public string[] GFClassList
        {
            get
            {
                return SupportClassNames;
            }
            // The setter ignores its value, so the list of class names cannot be changed from
            // outside.
            set    //所在Dll的所有可以实现的类型
            {
            }
        }

        public Object CreateObject(string strClassName)  //供系统工厂调用的创建对象的方法
        {
            Object oRetObject = null;

            // Names are matched exactly and case-sensitively; any name other than the one listed
            // returns null.
            switch (strClassName)
            {
                case "NovelQCDetSystemShieldLeakageActivity_Static":   //系统探头屏蔽静态
                    {
                        NovelGeneralActivity.NovelGeneralActivity oNovelActivity = new NovelQCDetSystemShieldLeakageActivity_Static();
                        oRetObject = oNovelActivity;
                        break;
                    }
                default:
                    break;
            }

            return oRetObject;
        }   
    }
}
