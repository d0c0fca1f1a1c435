/*
 * These tests drive the shield leakage activity from outside. One test builds it through the
 * DllMain factory and checks that the activity is listed and is created only under its exact name.
 * The other test feeds a DsslProcessUnit with image instances and checks that Calculate refuses to
 * run when the count is not fifteen, leaving every result at zero.
 */
using System.Collections.Generic;
using NovelGeneralCreatorNS;
using NovelGeneralFactoryNS;
using NovelImageObjectNS;
using NovelProtocolInterface;
using NovelQCDetSystemShieldLeakageActivityNS;
using Xunit;

namespace NovelQCDetSystemShieldLeakage.Tests
{
    public class ShieldLeakageTests
    {
        private const string ActivityName = "NovelQCDetSystemShieldLeakageActivity_Static";

        [Fact]
        public void Factory_ListsAndBuildsTheActivityByNameOnly()
        {
            INovelGeneralCreator creator = new DllMain().CreateGFCreator();

            Assert.Contains(ActivityName, creator.GFClassList);
            INovelActivity activity = creator.CreateObject(ActivityName) as INovelActivity;
            Assert.NotNull(activity);
            Assert.Equal(ActivityName, activity.ActivityName);
            // An unknown activity name is expected to give null rather than throw.
            Assert.Null(creator.CreateObject("SomeOtherActivity"));
        }

        [Fact]
        public void ProcessUnit_CalculatesOnlyWithExactlyFifteenImages()
        {
            DsslProcessUnit unit = new DsslProcessUnit();
            List<NovelInstance> listInst = new List<NovelInstance>();
            for (int i = 0; i < 14; ++i)
            {
                listInst.Add(new NovelInstance());
            }
            // The null entry is expected to be dropped, so the unit holds 14 instances rather than
            // 15, as the count check after AddImageInst shows.
            listInst.Add(null);

            unit.AddImageInst(listInst);
            Assert.Equal(14, unit.m_inputData.ListOriImageInst.Count);
            Assert.True(unit.HaveData);
            Assert.False(unit.Calculate());

            // Whether this call appends (14 + 2 = 16) or replaces (2), the count is not fifteen,
            // so Calculate must still fail.
            unit.AddImageInst(new List<NovelInstance> { new NovelInstance(), new NovelInstance() });
            Assert.False(unit.Calculate());

            // After calculations that failed, every leakage result is expected to stay at its zero
            // default.
            DsslResultsParam results = unit.DsslResults;
            Assert.Equal(0.0f, results.fL);
            Assert.Equal(0.0f, results.fLF);
            Assert.Equal(0.0f, results.fLS);
            unit.Release();
        }
    }
}
