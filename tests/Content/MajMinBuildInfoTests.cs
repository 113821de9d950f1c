using System;
using eldalio.Tests;
using NUnit.Framework;

namespace Zenvoro.Content
{
    [QnDTestFixture]
    public class MajMinBuildInfoTests {

        private static MajMinBuildInfo Parse(string str) {
            MajMinBuildInfo info;
            Assert.True(MajMinBuildInfo.TryParse(str, out info), "parses '" + str + "'");
            return info;
        }

        [QnDTest]
        public void TestParseAndToStringRoundTrip() {
            Assert.AreEqual("1", Parse("1").ToString());
            Assert.AreEqual(new MajMinBuildInfo(2, 0), Parse(new MajMinBuildInfo(2, 0).ToString()));
        }

        [QnDTest]
        public void TestRejectsBadText() {
            MajMinBuildInfo info;
            Assert.False(MajMinBuildInfo.TryParse("", out info), "empty");
            Assert.False(MajMinBuildInfo.TryParse("x", out info), "not a number");
            Assert.False(MajMinBuildInfo.TryParse("1.x", out info), "minor not a number");
            Assert.False(MajMinBuildInfo.TryParse("1.2.3", out info), "three numbers");
        }

        [QnDTest]
        public void TestValueEquality() {
            Assert.True(new MajMinBuildInfo(2, 0).Equals(new MajMinBuildInfo(2, 0)));
            Assert.AreEqual(new MajMinBuildInfo(2, 0).GetHashCode(), new MajMinBuildInfo(2, 0).GetHashCode());
            Assert.False(new MajMinBuildInfo(2).Equals(new MajMinBuildInfo(2, 0)), "no minor number is not minor 0");
            Assert.False(new MajMinBuildInfo(2, 1).Equals(new MajMinBuildInfo(3, 1)));
        }

        [QnDTest]
        public void TestCompareAndLooseCompare() {
            MajMinBuildInfo v2 = new MajMinBuildInfo(2);
            MajMinBuildInfo v2_0 = new MajMinBuildInfo(2, 0);
            MajMinBuildInfo v2_1 = new MajMinBuildInfo(2, 1);

            Assert.True(MajMinBuildInfo.Compare(v2, v2_0, ComparisonOperator.EqualTo), "a missing minor number counts as 0");
            Assert.True(MajMinBuildInfo.Compare(v2_1, v2, ComparisonOperator.GreaterThan));
            Assert.True(MajMinBuildInfo.LooseCompare(v2_1, v2, ComparisonOperator.EqualTo), "loose: major only when a minor is missing");
            Assert.False(MajMinBuildInfo.LooseCompare(v2_1, v2_0, ComparisonOperator.EqualTo), "loose: both minors, compared");
        }
    }
}
