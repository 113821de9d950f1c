/*
 * Checks that StringConverter.TryImportObject parses text into bools, numbers, enums, vectors,
 * quaternions and colors, and that it rejects malformed text. It also checks the fallback values
 * returned by GetInt and GetBool. Import asserts that parsing succeeds and returns the value;
 * Fails only reports whether parsing was refused. One test switches the current culture to German
 * to show that decimals written with a point still parse.
 */
using System;
using System.Globalization;
using eldalio.Tests;
using UnityEngine;
using NUnit.Framework;

using Zenvoro.Content;

namespace Zenvoro.Misc
{
    [QnDTestFixture]
    public class StringConverterTests {

        private static T Import<T>(string str) {
            T val;
            // The message names the text and the target type, so a failure points at the exact
            // case.
            Assert.True(StringConverter.TryImportObject<T>(str, out val), "reads '" + str + "' as " + typeof(T).Name);
            return val;
        }

        private static bool Fails<T>(string str) {
            T val;
            return !StringConverter.TryImportObject<T>(str, out val);
        }

        [QnDTest]
        public void TestReadsEachTypesTextForm() {
            Assert.AreEqual(true, Import<bool>("True"));
            Assert.AreEqual(true, Import<bool>("1"));
            Assert.AreEqual(false, Import<bool>("0"));
            Assert.AreEqual(-12, Import<int>("-12"));
            Assert.AreEqual(0.25f, Import<float>("0.25"));
            Assert.AreEqual(ContentPlatform.Android, Import<ContentPlatform>("android"));
            // A space after the comma is accepted.
            Assert.That(Import<Vector2>("1, 2"), Is.EqualTo(new Vector2(1, 2)));
            Assert.That(Import<Vector3>("1,2,3"), Is.EqualTo(new Vector3(1, 2, 3)));
            Assert.That(Import<Vector4>("1,2,3,4"), Is.EqualTo(new Vector4(1, 2, 3, 4)));
            // The count of numbers decides the meaning: three are Euler angles, and four are the
            // quaternion's components.
            Assert.That(Import<Quaternion>("0,90,0"), Is.EqualTo(Quaternion.Euler(0, 90, 0)), "three numbers: Euler angles");
            Assert.That(Import<Quaternion>("0,0,0,1"), Is.EqualTo(Quaternion.identity), "four numbers: x,y,z,w");
            // With three numbers, alpha defaults to 1.
            Assert.That(Import<Color>("1,0.5,0"), Is.EqualTo(new Color(1, 0.5f, 0, 1)), "three numbers: opaque");
            Assert.That(Import<Color>("1,0.5,0,0.5"), Is.EqualTo(new Color(1, 0.5f, 0, 0.5f)));
            Assert.AreEqual(7, StringConverter.GetInt("7", 3));
            Assert.AreEqual(false, StringConverter.GetBool("false", true));
        }

        [QnDTest]
        public void TestReadsNumbersWhateverTheCulture() {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try {
                // de-DE writes decimals with a comma; the finally block restores the original
                // culture so later tests are not affected.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.AreEqual(1.5f, Import<float>("1.5"));
                Assert.That(Import<Vector2>("0.5,1.5"), Is.EqualTo(new Vector2(0.5f, 1.5f)));
            } finally {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [QnDTest]
        public void TestRejectsBadValues() {
            Assert.True(Fails<bool>("maybe"), "bool");
            Assert.True(Fails<int>("1.5"), "int");
            Assert.True(Fails<float>(""), "empty");
            Assert.True(Fails<ContentPlatform>("Linux"), "enum name");
            // Numeric text for an enum is refused when the number is not a defined value.
            Assert.True(Fails<ContentPlatform>("7"), "enum number out of range");
            Assert.True(Fails<Vector3>("1,2"), "too few numbers");
            Assert.True(Fails<Vector2>("1,x"), "not a number");
            Assert.True(Fails<Color>("1,2"), "color of two numbers");
            // Unparsable text, or null on the next line, returns the default that was passed in.
            Assert.AreEqual(3, StringConverter.GetInt("three", 3));
            Assert.AreEqual(true, StringConverter.GetBool(null, true));

            ContentPlatform platform;
            Assert.False(StringConverter.TryImportEnum("osx", out platform), "case matters unless ignored");
            // The overload with true ignores case, so "osx" maps to OSX.
            Assert.True(StringConverter.TryImportEnum("osx", true, out platform) && platform == ContentPlatform.OSX);
        }
    }
}
