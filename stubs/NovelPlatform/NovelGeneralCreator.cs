// Stand-in for the platform's NovelGeneralCreatorNS: the factory a plug-in DLL hands to the host.
using System;

namespace NovelGeneralCreatorNS
{
    public interface INovelGeneralCreator
    {
        string[] GFClassList { get; set; }

        Object CreateObject(string strClassName);
    }
}
