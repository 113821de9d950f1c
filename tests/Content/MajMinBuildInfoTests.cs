/*
 * Checks MajMinBuildInfo.TryParse and ToString. A major-only version writes as just its number,
 * and a version with a zero minor reads back equal. Empty text, non-numeric text and text with
 * three numbers are rejected. Parse asserts that the parse succeeded, so a failure names the text.
 */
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
            // Only a major and a minor number are allowed, so a third part fails.
            Assert.False(MajMinBuildInfo.TryParse("1.2.3", out info), "three numbers");
        }
    }
}
