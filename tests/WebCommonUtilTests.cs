using Xunit;
using ZalbeNo.Common;

namespace ZalbeNo.Common.Tests
{
    public class WebCommonUtilTests
    {
        [Fact]
        public void OrgIdMapsDownAndBackUp()
        {
            Assert.Equal("a3a158f3ed6a463d92ef65aa58c67bfa", WebCommonUtil.GetOrgIdUpLevelToDownLevel(" 40A1E65991764D4DAC2D826BFBBFC849 "));
            Assert.Equal("40a1e65991764d4dac2d826bfbbfc849", WebCommonUtil.GetOrgIdDownLevelToUpLevel("a3a158f3ed6a463d92ef65aa58c67bfa"));
            Assert.Equal(" Unknown ", WebCommonUtil.GetOrgIdUpLevelToDownLevel(" Unknown "));
        }
    }
}
